using Xamarin.Forms;
using evbeRo.Items;

#if __IOS__
using UIKit;
using CoreGraphics;
using CoreAnimation;
#endif

namespace evbeRo.Views
{
    public class EG2TimeClockSettings : PopupViewBase
    {


        public EG2TimeClockSettings(EG2 eg2)
        {
            Create();

        }

        private void Create()
        {

        }
    }
}
