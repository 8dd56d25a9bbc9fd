/*
 * Declares three public handler delegates, each pairing an object sender with its own argument
 * type.
 */
namespace AxXtremeSuiteControls
{
    public delegate void _DLabelEvents_MouseDownEventHandler(object sender, _DLabelEvents_MouseDownEvent e);

    public delegate void _DLabelEvents_MouseMoveEventHandler(object sender, _DLabelEvents_MouseMoveEvent e);

    public delegate void _DLabelEvents_MouseUpEventHandler(object sender, _DLabelEvents_MouseUpEvent e);
}
