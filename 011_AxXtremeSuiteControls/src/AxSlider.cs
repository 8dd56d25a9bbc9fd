/*
 * Declares three public handler delegates, each pairing an object sender with a delegate-specific
 * argument and returning void.
 */
namespace AxXtremeSuiteControls
{
    public delegate void _DSliderEvents_MouseDownEventHandler(object sender, _DSliderEvents_MouseDownEvent e);

    public delegate void _DSliderEvents_MouseMoveEventHandler(object sender, _DSliderEvents_MouseMoveEvent e);

    public delegate void _DSliderEvents_MouseUpEventHandler(object sender, _DSliderEvents_MouseUpEvent e);
}
