/*
 * Builds a centred, semi-transparent popup with a masked password field, a "Save Password" switch
 * and OK and Cancel buttons. The buttons forward to PopupViewBase, which plays a click sound and
 * raises its OK or Cancel event. Subscribers can then read the entry text and switch state through
 * Password and SavePassword. Tapping the label flips the switch, and every toggle plays a click
 * and returns focus to the password field.
 */
using System;
using Xamarin.Forms;
namespace evbeRo.Views
{
    public class PasswordEntryPopup : PopupViewBase
    {
        /// <summary>
        /// These fields back the Password and SavePassword properties.
        /// </summary>
        private Entry mPasswordEntry;
        private Switch mSavePasswordSwitch;
        public PasswordEntryPopup() : base()
        {
            const int PopupHeight = 160;
            Orientation = StackOrientation.Vertical;
            Padding = new Thickness(15, 15, 15, 15);
            // Alpha 150 of 255 lets the content behind show through.
            BackgroundColor = Color.FromRgba(50, 50, 50, 150);
            HeightRequest = PopupHeight;
            WidthRequest = 260;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;
            Label headerLabel = new Label
            {
                Text = "Password",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            Children.Add(headerLabel);
            mPasswordEntry = new Entry()
            {
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Fill,
                IsPassword = true,
                Keyboard = Keyboard.Default,                
            };
            Children.Add(mPasswordEntry);
            Label savePasswordLabel = new Label
            {
                Text = "Save Password",
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            // The lambda reads the mSavePasswordSwitch field at tap time, so assigning the switch
            // after this line still works.
            savePasswordLabel.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        mSavePasswordSwitch.IsToggled = !mSavePasswordSwitch.IsToggled;
                    })
                });
            mSavePasswordSwitch = new Switch()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100,                
            };
            // Fires for label taps as well as direct toggles, so both paths click and refocus.
            mSavePasswordSwitch.Toggled += (s, e) =>
            {
                ((App)Application.Current).PlayClickSound();
                mPasswordEntry.Focus();
            };
            StackLayout stackLayoutSaveSwitch = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = { savePasswordLabel, mSavePasswordSwitch }
            };
            Children.Add(stackLayoutSaveSwitch);
            Button okButton = new Button
            {
                Text = "OK",
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black,
                HeightRequest = 40,
                WidthRequest = 100,
            };
            // In the raised events, subscribers can read Password and SavePassword.
            okButton.Clicked += OkButton_Clicked;
            Button cancelButton = new Button
            {
                Text = "Cancel",
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black,
                HeightRequest = 40,
                WidthRequest = 100,
            };
            cancelButton.Clicked += CancelButton_Clicked;
            StackLayout horizontaLayoutActionButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { okButton,cancelButton }
            };
            Children.Add(horizontaLayoutActionButtons);
            // Focus requested during construction can come before the entry is on screen, and
            // OnShow repeats the request.
            mPasswordEntry.Focus();
        }

        /// <summary>
        /// Builds a label-and-switch row with blue bold text. The switch is not stored, so its
        /// state is reachable only through the returned layout's children.
        /// </summary>
        private StackLayout CreateCheckOption(string title)
        {
            Switch sw = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100,
            };

            Label label = new Label
            {
                Text = title,
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromRgb(2, 149, 227),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            StackLayout sl = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = { label, sw }
            };

            return sl;
        }

        /// <summary>
        /// Both read the live controls, so they return whatever is shown when read.
        /// </summary>
        public string Password { get { return mPasswordEntry.Text; } }
        public bool SavePassword { get { return mSavePasswordSwitch.IsToggled; } }
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            base.HandleCancel(sender, e);
        }

        private void OkButton_Clicked(object sender, EventArgs e)
        {
            base.HandleOK(sender, e);
        }

        /// <summary>
        /// Overrides the base hook to put the cursor back in the password field.
        /// </summary>
        public override void OnShow()
        {
            mPasswordEntry.Focus();        
        }

    }
}
