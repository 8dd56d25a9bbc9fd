/*
 * Declares thirteen public handler delegates that share one namespace. Each takes an object sender
 * and an argument specific to that delegate, and returns void.
 */
namespace AxXtremeSuiteControls
{
    /// <summary>
    /// sender is typed object, so a handler must cast it to reach the raising control's members. A
    /// direct cast to the wrong type throws InvalidCastException, while the as operator yields null
    /// instead.
    /// </summary>
    public delegate void _DListBoxEvents_ItemCheckEventHandler(object sender, _DListBoxEvents_ItemCheckEvent e);

    public delegate void _DListBoxEvents_KeyDownEventHandler(object sender, _DListBoxEvents_KeyDownEvent e);

    public delegate void _DListBoxEvents_KeyPressEventHandler(object sender, _DListBoxEvents_KeyPressEvent e);

    public delegate void _DListBoxEvents_KeyUpEventHandler(object sender, _DListBoxEvents_KeyUpEvent e);

    /// <summary>
    /// The MouseDown name also appears under other prefixes in this namespace. C# forbids two types
    /// with the same name in one namespace, so the prefix keeps these declarations distinct.
    /// </summary>
    public delegate void _DListBoxEvents_MouseDownEventHandler(object sender, _DListBoxEvents_MouseDownEvent e);

    public delegate void _DListBoxEvents_MouseMoveEventHandler(object sender, _DListBoxEvents_MouseMoveEvent e);

    public delegate void _DListBoxEvents_MouseUpEventHandler(object sender, _DListBoxEvents_MouseUpEvent e);


    public delegate void _DListBoxEvents_OLECompleteDragEventHandler(object sender, _DListBoxEvents_OLECompleteDragEvent e);


    public delegate void _DListBoxEvents_OLEDragDropEventHandler(object sender, _DListBoxEvents_OLEDragDropEvent e);


    public delegate void _DListBoxEvents_OLEDragOverEventHandler(object sender, _DListBoxEvents_OLEDragOverEvent e);


    public delegate void _DListBoxEvents_OLEGiveFeedbackEventHandler(object sender, _DListBoxEvents_OLEGiveFeedbackEvent e);


    public delegate void _DListBoxEvents_OLESetDataEventHandler(object sender, _DListBoxEvents_OLESetDataEvent e);


    public delegate void _DListBoxEvents_OLEStartDragEventHandler(object sender, _DListBoxEvents_OLEStartDragEvent e);
}
