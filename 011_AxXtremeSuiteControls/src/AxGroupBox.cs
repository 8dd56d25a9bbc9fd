/*
 * Declares six public handler delegates that share one shape: an object sender and an argument
 * type specific to each delegate, so every event needs its own handler signature.
 */
namespace AxXtremeSuiteControls
{
    /// <summary>
    /// The delegate returns void, so anything a handler reports back must travel through e.
    /// </summary>
    public delegate void _DGroupBoxEvents_KeyDownEventHandler(object sender, _DGroupBoxEvents_KeyDownEvent e);

    public delegate void _DGroupBoxEvents_KeyPressEventHandler(object sender, _DGroupBoxEvents_KeyPressEvent e);

    public delegate void _DGroupBoxEvents_KeyUpEventHandler(object sender, _DGroupBoxEvents_KeyUpEvent e);

    public delegate void _DGroupBoxEvents_MouseDownEventHandler(object sender, _DGroupBoxEvents_MouseDownEvent e);

    public delegate void _DGroupBoxEvents_MouseMoveEventHandler(object sender, _DGroupBoxEvents_MouseMoveEvent e);

    public delegate void _DGroupBoxEvents_MouseUpEventHandler(object sender, _DGroupBoxEvents_MouseUpEvent e);
}
