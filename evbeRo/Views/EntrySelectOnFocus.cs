/*
 * Subclasses the Xamarin.Forms Entry; its empty constructor adds no behaviour of its own.
 */
using Xamarin.Forms;


namespace evbeRo.Views
{
    public class EntrySelectOnFocus : Entry
    {
        public EntrySelectOnFocus()
        {

        }
    }
}
