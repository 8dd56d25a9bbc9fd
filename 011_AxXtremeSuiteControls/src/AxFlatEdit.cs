/*
 * Declares three public handler delegate types, each taking the raising object as sender and an
 * argument type of its own.
 */
namespace AxXtremeSuiteControls
{

    public delegate void _DFlatEditEvents_OLEGiveFeedbackEventHandler(object sender, _DFlatEditEvents_OLEGiveFeedbackEvent e);


    public delegate void _DFlatEditEvents_OLESetDataEventHandler(object sender, _DFlatEditEvents_OLESetDataEvent e);


    public delegate void _DFlatEditEvents_OLEStartDragEventHandler(object sender, _DFlatEditEvents_OLEStartDragEvent e);

}
