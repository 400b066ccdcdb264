/*
 * Callback signatures a popup invokes on cancel, and on OK with a DisplayItem.
 */
using Xamarin.Forms;
using evbeRo.Items;
using evbeRo.Util;

namespace evbeRo.Views
{
    internal delegate void ActionOnPopupCancel(PopupViewBase parent);
    internal delegate void ActionOnPopupOK(DisplayItem item, PopupViewBase parent);
}
