/*
 * Declares nine public handler delegates. Each hands subscribers the raising object as sender plus
 * an argument object whose type is unique to that delegate.
 */
namespace AxXtremeSuiteControls
{
    /// <summary>
    /// When several handlers are attached, they all receive the same e per raise if its type is a
    /// class. A later handler can then see values that an earlier handler wrote into it.
    /// </summary>
    public delegate void _DTabControlEvents_BeforeItemClickEventHandler(object sender, _DTabControlEvents_BeforeItemClickEvent e);

    public delegate void _DTabControlEvents_ItemDblClickEventHandler(object sender, _DTabControlEvents_ItemDblClickEvent e);

    public delegate void _DTabControlEvents_ItemOrderChangedEventHandler(object sender, _DTabControlEvents_ItemOrderChangedEvent e);

    public delegate void _DTabControlEvents_MouseMoveEventHandler(object sender, _DTabControlEvents_MouseMoveEvent e);

    public delegate void _DTabControlEvents_MouseUpEventHandler(object sender, _DTabControlEvents_MouseUpEvent e);

    public delegate void _DTabControlEvents_NavigateButtonClickEventHandler(object sender, _DTabControlEvents_NavigateButtonClickEvent e);



    public delegate void _DTabControlEvents_OLEDragDropEventHandler(object sender, _DTabControlEvents_OLEDragDropEvent e);


    public delegate void _DTabControlEvents_OLEDragOverEventHandler(object sender, _DTabControlEvents_OLEDragOverEvent e);

    public delegate void _DTabControlEvents_SelectedChangedEventHandler(object sender, _DTabControlEvents_SelectedChangedEvent e);
}
