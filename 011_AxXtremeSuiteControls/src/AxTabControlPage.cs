/*
 * Declares four public handler delegates, each taking an object sender and a delegate-specific
 * argument type and returning void.
 */
namespace AxXtremeSuiteControls
{
    /// <summary>
    /// A subscriber receives the sender only as object and must cast it before using it.
    /// </summary>
    public delegate void _DTabControlPageEvents_MouseDownEventHandler(object sender, _DTabControlPageEvents_MouseDownEvent e);

    public delegate void _DTabControlPageEvents_MouseUpEventHandler(object sender, _DTabControlPageEvents_MouseUpEvent e);

    public delegate void _DTabControlPageEvents_OLEDragDropEventHandler(object sender, _DTabControlPageEvents_OLEDragDropEvent e);

    public delegate void _DTabControlPageEvents_OLEDragOverEventHandler(object sender, _DTabControlPageEvents_OLEDragOverEvent e);
}
