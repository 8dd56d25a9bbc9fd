/*
 * Declares three public handler delegates, each taking an object sender and a delegate-specific
 * argument object and returning nothing.
 */
namespace AxXtremeSuiteControls
{
    public delegate void _DProgressBarEvents_MouseDownEventHandler(object sender, _DProgressBarEvents_MouseDownEvent e);

    public delegate void _DProgressBarEvents_MouseMoveEventHandler(object sender, _DProgressBarEvents_MouseMoveEvent e);

    public delegate void _DProgressBarEvents_MouseUpEventHandler(object sender, _DProgressBarEvents_MouseUpEvent e);
}
