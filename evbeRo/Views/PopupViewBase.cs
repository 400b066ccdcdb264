/*
 * Base for popups: its two handlers play a click sound, then raise the OK or Cancel event. OnShow
 * is an empty hook for subclasses.
 */
using System;
using Xamarin.Forms;
namespace evbeRo.Views
{
    public class PopupViewBase : StackLayoutRoundedCorners
    {
        public event EventHandler Popup_OKClicked;

        public event EventHandler Popup_CancelClicked;

        protected void HandleOK(object sender, EventArgs e)
        {
            ((App)Application.Current).PlayClickSound();
            // With no subscribers, only the sound plays.
            if (Popup_OKClicked != null)
            {
                Popup_OKClicked(sender, e);
            }
        }

        protected void HandleCancel(object sender, EventArgs e)
        {
            ((App)Application.Current).PlayClickSound();
            if (Popup_CancelClicked != null)
            {
                Popup_CancelClicked(sender, e);
            }
        }


        public virtual void OnShow()
        {
        }
    }
}
