/*
 * Declares nineteen public handler delegates. Each takes an object sender and an argument object
 * typed for that delegate, and returns void, so any reply from a handler travels through e.
 */
namespace AxXtremeSuiteControls
{
    /// <summary>
    /// Removing with -= a handler that was never attached does nothing and does not throw. Removing
    /// the last attached handler leaves the variable null again.
    /// </summary>
    public delegate void _DTreeViewEvents_AfterLabelEditEventHandler(object sender, _DTreeViewEvents_AfterLabelEditEvent e);

    public delegate void _DTreeViewEvents_BeforeLabelEditEventHandler(object sender, _DTreeViewEvents_BeforeLabelEditEvent e);

    public delegate void _DTreeViewEvents_CollapseEventHandler(object sender, _DTreeViewEvents_CollapseEvent e);

    public delegate void _DTreeViewEvents_ExpandEventHandler(object sender, _DTreeViewEvents_ExpandEvent e);

    /// <summary>
    /// A handler attached as a lambda can only be removed with -= through a stored reference to
    /// that same delegate instance. A fresh lambda with the same body does not compare equal.
    /// </summary>
    public delegate void _DTreeViewEvents_ExpandingEventHandler(object sender, _DTreeViewEvents_ExpandingEvent e);

    public delegate void _DTreeViewEvents_KeyDownEventHandler(object sender, _DTreeViewEvents_KeyDownEvent e);

    public delegate void _DTreeViewEvents_KeyPressEventHandler(object sender, _DTreeViewEvents_KeyPressEvent e);

    public delegate void _DTreeViewEvents_KeyUpEventHandler(object sender, _DTreeViewEvents_KeyUpEvent e);

    public delegate void _DTreeViewEvents_MouseDownEventHandler(object sender, _DTreeViewEvents_MouseDownEvent e);

    public delegate void _DTreeViewEvents_MouseMoveEventHandler(object sender, _DTreeViewEvents_MouseMoveEvent e);

    public delegate void _DTreeViewEvents_MouseUpEventHandler(object sender, _DTreeViewEvents_MouseUpEvent e);


    /// <summary>
    /// To keep calling the remaining handlers after one throws, a raiser can loop over
    /// GetInvocationList and invoke each entry inside its own try block.
    /// </summary>
    public delegate void _DTreeViewEvents_NodeCheckEventHandler(object sender, _DTreeViewEvents_NodeCheckEvent e);

    public delegate void _DTreeViewEvents_NodeClickEventHandler(object sender, _DTreeViewEvents_NodeClickEvent e);

    public delegate void _DTreeViewEvents_OLECompleteDragEventHandler(object sender, _DTreeViewEvents_OLECompleteDragEvent e);


    public delegate void _DTreeViewEvents_OLEDragDropEventHandler(object sender, _DTreeViewEvents_OLEDragDropEvent e);


    public delegate void _DTreeViewEvents_OLEDragOverEventHandler(object sender, _DTreeViewEvents_OLEDragOverEvent e);


    public delegate void _DTreeViewEvents_OLEGiveFeedbackEventHandler(object sender, _DTreeViewEvents_OLEGiveFeedbackEvent e);


    public delegate void _DTreeViewEvents_OLESetDataEventHandler(object sender, _DTreeViewEvents_OLESetDataEvent e);


    /// <summary>
    /// Two delegates of this type compare equal when they wrap the same method on the same target.
    /// </summary>
    public delegate void _DTreeViewEvents_OLEStartDragEventHandler(object sender, _DTreeViewEvents_OLEStartDragEvent e);
}
