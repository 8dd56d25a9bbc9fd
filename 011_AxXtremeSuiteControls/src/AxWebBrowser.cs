/*
 * Declares seventeen public handler delegates. Each pairs an object sender with an argument type
 * unique to that delegate and returns void, so subscribers are tied to one exact signature per
 * event.
 */
namespace AxXtremeSuiteControls
{
    /// <summary>
    /// A delegate bound to an instance method holds a reference to its target. That subscriber
    /// cannot be garbage-collected while the delegate remains reachable.
    /// </summary>
    public delegate void _DWebBrowserEvents_BeforeNavigate2EventHandler(object sender, _DWebBrowserEvents_BeforeNavigate2Event e);

    public delegate void _DWebBrowserEvents_CommandStateChangeEventHandler(object sender, _DWebBrowserEvents_CommandStateChangeEvent e);

    /// <summary>
    /// Delegate instances are immutable, and += or -= produces a new instance. A copy taken just
    /// before raising is therefore unaffected by handlers added or removed during the raise.
    /// </summary>
    public delegate void _DWebBrowserEvents_DocumentCompleteEventHandler(object sender, _DWebBrowserEvents_DocumentCompleteEvent e);

    public delegate void _DWebBrowserEvents_NavigateComplete2EventHandler(object sender, _DWebBrowserEvents_NavigateComplete2Event e);

    /// <summary>
    /// A lambda used as a handler captures the variables it closes over by reference. It sees their
    /// values at the time it runs, not at the time it was attached.
    /// </summary>
    public delegate void _DWebBrowserEvents_NavigateErrorEventHandler(object sender, _DWebBrowserEvents_NavigateErrorEvent e);


    public delegate void _DWebBrowserEvents_NewWindow2EventHandler(object sender, _DWebBrowserEvents_NewWindow2Event e);

    public delegate void _DWebBrowserEvents_ProgressChangeEventHandler(object sender, _DWebBrowserEvents_ProgressChangeEvent e);

    public delegate void _DWebBrowserEvents_PropertyChangeEventHandler(object sender, _DWebBrowserEvents_PropertyChangeEvent e);

    public delegate void _DWebBrowserEvents_SetSecureLockIconEventHandler(object sender, _DWebBrowserEvents_SetSecureLockIconEvent e);

    public delegate void _DWebBrowserEvents_StatusTextChangeEventHandler(object sender, _DWebBrowserEvents_StatusTextChangeEvent e);

    public delegate void _DWebBrowserEvents_TitleChangeEventHandler(object sender, _DWebBrowserEvents_TitleChangeEvent e);

    /// <summary>
    /// The delegate returns void, so a handler can only influence the raiser through values it
    /// places in e.
    /// </summary>
    public delegate void _DWebBrowserEvents_WindowClosingEventHandler(object sender, _DWebBrowserEvents_WindowClosingEvent e);

    public delegate void _DWebBrowserEvents_WindowSetHeightEventHandler(object sender, _DWebBrowserEvents_WindowSetHeightEvent e);

    public delegate void _DWebBrowserEvents_WindowSetLeftEventHandler(object sender, _DWebBrowserEvents_WindowSetLeftEvent e);

    public delegate void _DWebBrowserEvents_WindowSetResizableEventHandler(object sender, _DWebBrowserEvents_WindowSetResizableEvent e);

    public delegate void _DWebBrowserEvents_WindowSetTopEventHandler(object sender, _DWebBrowserEvents_WindowSetTopEvent e);

    /// <summary>
    /// Handlers of this type run one after another on the invoking thread. An exception from any
    /// handler propagates to the raiser and skips the rest.
    /// </summary>
    public delegate void _DWebBrowserEvents_WindowSetWidthEventHandler(object sender, _DWebBrowserEvents_WindowSetWidthEvent e);
}
