/*
 * Declares one public handler delegate that pairs an object sender with its argument type.
 */
namespace AxXtremeSuiteControls
{
    public delegate void _DPopupControlEvents_ItemClickEventHandler(object sender, _DPopupControlEvents_ItemClickEvent e);
}
