/*
 * Declares four public handler delegates, each taking an object sender and its own argument type.
 */
namespace AxXtremeSuiteControls
{
    public delegate void _DResizerEvents_MouseDownEventHandler(object sender, _DResizerEvents_MouseDownEvent e);

    public delegate void _DResizerEvents_MouseMoveEventHandler(object sender, _DResizerEvents_MouseMoveEvent e);

    public delegate void _DResizerEvents_MouseUpEventHandler(object sender, _DResizerEvents_MouseUpEvent e);


    /// <summary>
    /// The delegate returns void, so results reach the raiser only through e.
    /// </summary>
    public delegate void _DResizerEvents_MouseWheelEventHandler(object sender, _DResizerEvents_MouseWheelEvent e);
}
