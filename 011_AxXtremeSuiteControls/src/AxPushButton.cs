/*
 * Declares eight public handler delegates with one common shape: an object sender, an argument
 * type unique to each delegate, and a void result.
 */
namespace AxXtremeSuiteControls
{
    public delegate void _DPushButtonEvents_KeyDownEventHandler(object sender, _DPushButtonEvents_KeyDownEvent e);

    public delegate void _DPushButtonEvents_KeyPressEventHandler(object sender, _DPushButtonEvents_KeyPressEvent e);

    public delegate void _DPushButtonEvents_KeyUpEventHandler(object sender, _DPushButtonEvents_KeyUpEvent e);

    public delegate void _DPushButtonEvents_MouseDownEventHandler(object sender, _DPushButtonEvents_MouseDownEvent e);

    public delegate void _DPushButtonEvents_MouseMoveEventHandler(object sender, _DPushButtonEvents_MouseMoveEvent e);

    public delegate void _DPushButtonEvents_MouseUpEventHandler(object sender, _DPushButtonEvents_MouseUpEvent e);

    /// <summary>
    /// A variable of this type is null until a handler is attached. Invoking it while null throws
    /// NullReferenceException, so callers use ?.Invoke or check for null first.
    /// </summary>
    public delegate void _DPushButtonEvents_OLEDragDropEventHandler(object sender, _DPushButtonEvents_OLEDragDropEvent e);

    public delegate void _DPushButtonEvents_OLEDragOverEventHandler(object sender, _DPushButtonEvents_OLEDragOverEvent e);
}
