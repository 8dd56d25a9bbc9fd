/*
 * Declares five public handler delegates, each taking an object sender and a matching argument
 * type and returning void.
 */
namespace AxXtremeSuiteControls
{
    /// <summary>
    /// Delegate types with the same parameters still cannot be assigned to each other, so handlers
    /// are bound through method groups or lambdas.
    /// </summary>
    public delegate void _DMonthCalendarEvents_DateClickEventHandler(object sender, _DMonthCalendarEvents_DateClickEvent e);

    public delegate void _DMonthCalendarEvents_MouseDownEventHandler(object sender, _DMonthCalendarEvents_MouseDownEvent e);

    public delegate void _DMonthCalendarEvents_MouseMoveEventHandler(object sender, _DMonthCalendarEvents_MouseMoveEvent e);

    public delegate void _DMonthCalendarEvents_MouseUpEventHandler(object sender, _DMonthCalendarEvents_MouseUpEvent e);

    public delegate void _DMonthCalendarEvents_SelChangeEventHandler(object sender, _DMonthCalendarEvents_SelChangeEvent e);
}
