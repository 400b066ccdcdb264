using System;
using Xamarin.Forms;

#if __IOS__
using UIKit;
using CoreGraphics;
using CoreAnimation;
#endif

namespace evbeRo.Views
{
    public class ConfirmationPopup : PopupViewBase

    {
        public ConfirmationPopup(string titleString)
        {
            Orientation = StackOrientation.Vertical;
            Padding = new Thickness(15, 15, 15, 15);
            BackgroundColor = Color.FromRgba(50, 50, 50, 150);
            HeightRequest = 80;
            WidthRequest = 260;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;
            var label = new Label { Text = titleString, TextColor = Color.White, FontSize = 17, HorizontalOptions = LayoutOptions.CenterAndExpand };
            Children.Add(label);

            var okButton = new Button
            {
                HeightRequest = 40,
                WidthRequest = 100,
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black,
                Text = "Yes"
            };
            okButton.Clicked += OkButton_Clicked;

            var cancelButton = new Button
            {
                HeightRequest = 40,
                WidthRequest = 100,
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black,
                Text = "No"
            };
            cancelButton.Clicked += CancelButton_Clicked;
            
            var horAsButtonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            horAsButtonLayout.Children.Add(okButton);
            horAsButtonLayout.Children.Add(cancelButton);
            Children.Add(horAsButtonLayout);
        }

        void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            HandleCancel(sender, e);
        }

        void OkButton_Clicked(object sender, System.EventArgs e)
        {
            HandleOK(sender,e);
        }
    }
}
