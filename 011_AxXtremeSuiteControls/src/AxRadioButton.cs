/*
 * Declares eight public handler delegates. Each gives subscribers the raising object as sender
 * plus a typed argument object, and returns void.
 */
namespace AxXtremeSuiteControls
{
    /// <summary>
    /// Through parameter contravariance, one method can serve both this delegate and a same-named
    /// delegate under another prefix. This works if the method's second parameter is object or a
    /// base type that both argument types share.
    /// </summary>
    public delegate void _DRadioButtonEvents_KeyDownEventHandler(object sender, _DRadioButtonEvents_KeyDownEvent e);

    public delegate void _DRadioButtonEvents_KeyPressEventHandler(object sender, _DRadioButtonEvents_KeyPressEvent e);

    public delegate void _DRadioButtonEvents_KeyUpEventHandler(object sender, _DRadioButtonEvents_KeyUpEvent e);

    public delegate void _DRadioButtonEvents_MouseDownEventHandler(object sender, _DRadioButtonEvents_MouseDownEvent e);

    public delegate void _DRadioButtonEvents_MouseMoveEventHandler(object sender, _DRadioButtonEvents_MouseMoveEvent e);

    public delegate void _DRadioButtonEvents_MouseUpEventHandler(object sender, _DRadioButtonEvents_MouseUpEvent e);

    public delegate void _DRadioButtonEvents_OLEDragDropEventHandler(object sender, _DRadioButtonEvents_OLEDragDropEvent e);

    public delegate void _DRadioButtonEvents_OLEDragOverEventHandler(object sender, _DRadioButtonEvents_OLEDragOverEvent e);
}
