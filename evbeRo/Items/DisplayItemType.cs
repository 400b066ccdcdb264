/*
 * Kinds of display item, with explicit values zero to three.
 */
using Xamarin.Forms;

namespace evbeRo.Items
{
    public enum DisplayItemType
    {
        Section = 0,
        Area = 1,
        Button = 2,
        Channel = 3
    };
}
