/*
 * Declares two public handler delegates, each pairing an object sender with its own argument type.
 */
namespace AxXtremeSuiteControls
{
    public delegate void _DTrayIconEvents_MouseDownEventHandler(object sender, _DTrayIconEvents_MouseDownEvent e);

    public delegate void _DTrayIconEvents_MouseUpEventHandler(object sender, _DTrayIconEvents_MouseUpEvent e);
}
