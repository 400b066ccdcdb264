/*
 * Declares a StackLayout subclass with no members of its own, used as PopupViewBase's base.
 */
using Xamarin.Forms;

namespace evbeRo.Views
{
    public class StackLayoutRoundedCorners : StackLayout
    {
        public StackLayoutRoundedCorners() : base()
        { 
        }
    }
}
