/*
 * Builds a fixed 300 by 300 dark panel headed "Select Configuration". It derives directly from
 * StackLayout, so it has none of PopupViewBase's OK and Cancel events or click sound.
 */
using Xamarin.Forms;

namespace evbeRo.Views
{    
    public class SelectConfigFilePopup:StackLayout
    {
        public SelectConfigFilePopup():base()
        {
            const int PopupHeight = 300;
            const int PopupWidth = 300;
            Orientation = StackOrientation.Vertical;
            Padding = new Thickness(5, 5, 5, 5);
            BackgroundColor = Color.FromRgb(50,50,50);
            HeightRequest = PopupHeight;
            WidthRequest = PopupWidth;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;
            Label headerLabel = new Label
            {
                Text = "Select Configuration",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            Children.Add(headerLabel);
            // HasUnevenRows lets each row size to its own content, and Lv_ItemSelected is attached
            // to its ItemSelected event.
            ListView lv = new ListView { HasUnevenRows = true };
            
            lv.ItemSelected += Lv_ItemSelected;
        }

        private void Lv_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            
        }
    }
}
