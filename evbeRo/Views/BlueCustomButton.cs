/*
 * Subclasses the Xamarin.Forms Button, adding no members or behaviour of its own.
 */
using Xamarin.Forms;


namespace evbeRo.Views
{
    public class BlueCustomButton : Button
    {
        public BlueCustomButton()
        {
        }
    }
}
