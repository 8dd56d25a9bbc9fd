/*
 * Declares seventeen public handler delegates. Each takes an object sender and an argument object
 * of its own type, so subscribers are bound to that exact pairing.
 */
namespace AxXtremeSuiteControls
{
    /// <summary>
    /// Adding the same method twice with += makes it run twice per raise. The -= operator then
    /// removes only the most recently added matching entry.
    /// </summary>
    public delegate void _DListViewEvents_AfterLabelEditEventHandler(object sender, _DListViewEvents_AfterLabelEditEvent e);

    /// <summary>
    /// When several handlers are attached, invoking the delegate calls them in the order they were
    /// added. If one throws, the handlers after it do not run.
    /// </summary>
    public delegate void _DListViewEvents_BeforeLabelEditEventHandler(object sender, _DListViewEvents_BeforeLabelEditEvent e);

    public delegate void _DListViewEvents_ColumnClickEventHandler(object sender, _DListViewEvents_ColumnClickEvent e);

    public delegate void _DListViewEvents_ItemCheckEventHandler(object sender, _DListViewEvents_ItemCheckEvent e);

    public delegate void _DListViewEvents_ItemClickEventHandler(object sender, _DListViewEvents_ItemClickEvent e);

    public delegate void _DListViewEvents_KeyDownEventHandler(object sender, _DListViewEvents_KeyDownEvent e);

    public delegate void _DListViewEvents_KeyPressEventHandler(object sender, _DListViewEvents_KeyPressEvent e);

    public delegate void _DListViewEvents_KeyUpEventHandler(object sender, _DListViewEvents_KeyUpEvent e);

    public delegate void _DListViewEvents_MouseDownEventHandler(object sender, _DListViewEvents_MouseDownEvent e);

    public delegate void _DListViewEvents_MouseMoveEventHandler(object sender, _DListViewEvents_MouseMoveEvent e);

    public delegate void _DListViewEvents_MouseUpEventHandler(object sender, _DListViewEvents_MouseUpEvent e);


    public delegate void _DListViewEvents_OLECompleteDragEventHandler(object sender, _DListViewEvents_OLECompleteDragEvent e);


    public delegate void _DListViewEvents_OLEDragDropEventHandler(object sender, _DListViewEvents_OLEDragDropEvent e);


    public delegate void _DListViewEvents_OLEDragOverEventHandler(object sender, _DListViewEvents_OLEDragOverEvent e);


    public delegate void _DListViewEvents_OLEGiveFeedbackEventHandler(object sender, _DListViewEvents_OLEGiveFeedbackEvent e);


    public delegate void _DListViewEvents_OLESetDataEventHandler(object sender, _DListViewEvents_OLESetDataEvent e);


    /// <summary>
    /// Delegate.Combine throws ArgumentException when asked to join this type with any other
    /// delegate type, even one with an identical parameter list.
    /// </summary>
    public delegate void _DListViewEvents_OLEStartDragEventHandler(object sender, _DListViewEvents_OLEStartDragEvent e);

}
