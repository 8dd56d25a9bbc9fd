/*
 * Declares six public handler delegates for subscribers. Each takes an object sender and an
 * argument type that belongs to that delegate alone.
 */
namespace AxXtremeSuiteControls
{
    public delegate void _DTaskDialogEvents_ButtonClickedEventHandler(object sender, _DTaskDialogEvents_ButtonClickedEvent e);

    public delegate void _DTaskDialogEvents_ExpandButtonClickedEventHandler(object sender, _DTaskDialogEvents_ExpandButtonClickedEvent e);

    public delegate void _DTaskDialogEvents_HyperlinkClickedEventHandler(object sender, _DTaskDialogEvents_HyperlinkClickedEvent e);

    public delegate void _DTaskDialogEvents_RadioButtonClickedEventHandler(object sender, _DTaskDialogEvents_RadioButtonClickedEvent e);

    /// <summary>
    /// Invoking the delegate runs its handlers synchronously on the calling thread, so a slow
    /// handler delays whatever raised the event.
    /// </summary>
    public delegate void _DTaskDialogEvents_TimerEventHandler(object sender, _DTaskDialogEvents_TimerEvent e);

    public delegate void _DTaskDialogEvents_VerificationClickedEventHandler(object sender, _DTaskDialogEvents_VerificationClickedEvent e);
}
