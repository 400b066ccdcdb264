/*
 * Lists the channels of one scene's area, with each row bound two-way to that channel's level, and
 * lets the user save the levels back to the controller. The constructor sets the title, backdrop
 * and toolbar from the app config and from the area's edit and save passwords. It enables channel
 * rows only when there is no edit password or the password is already known. While the page is
 * visible, the connection manager is asked to monitor the area's channels. Toolbar clicks go
 * through DisplayPopup, which slides in one password or confirmation popup, runs the matching
 * Process handler on OK, and leaves RemovePopup to slide it out again.
 */
using System;
using evbeRo.Items;
using evbeRo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace evbeRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_ChannelProperties : ContentPage
    {
        /// <summary>
        /// The scene whose Area supplies the list rows, the title, both passwords and the area sent
        /// when saving.
        /// </summary>
        private VirtualScene mScene;
        /// <summary>
        /// The popup now shown, or null. It keeps a second popup from opening and tells the back
        /// button what to close.
        /// </summary>
        private PopupViewBase mCurrentPopup;

        public Page_ChannelProperties(VirtualScene scene)
        {
            InitializeComponent();
            mScene = scene;

            // For example, area "Hall" number 3 with scene 2 gives "Hall [A3, S2]" when the
            // display option is active, and just "Hall" otherwise.
            Title = mScene.Area.Name + (((App)Application.Current).Config.DisplayConfigData.ItemIsActive
                ? " [A" + mScene.Area.Number.ToString() + ", S" + mScene.Number.ToString() + "]"
                : "");

            if (Device.RuntimePlatform == Device.Android)
            {
                theImage.Source = ((App)Application.Current).Config.GetTheBackDropImageSource();
            }
            else
            {
                theImage.Source = ImageSource.FromFile(((App)Application.Current).Config.BackdropImageURI);
            }
            // The rotation is started but not awaited, so it animates over 250 ms after the
            // constructor returns.
            theImage.RotateTo(((App)Application.Current).Config.RotateImage.ItemIsActive ? 90 : 0, 250);
            // The config spinner's current item is used directly as the Aspect enum value.
            theImage.Aspect = (Aspect)((App)Application.Current).Config.BackdropImageAspect.CurrentSpinItem;
            theImage.Opacity = ((App)Application.Current).Config.BackdropOpacityValue;
            theWatermark.Source = "logo_privevo.png";

            if (Device.RuntimePlatform == Device.iOS)
            {
                mDisplayItemsList.SeparatorVisibility = SeparatorVisibility.None;
                mDisplayItemsList.RowHeight = 70;
                mDisplayItemsList.BackgroundColor = Color.Transparent;
            }

            // The list shows every display item of the area, so section headings sit between the
            // channel rows and share the same template.
            mDisplayItemsList.ItemsSource = mScene.Area.Channels;

            foreach (DisplayItem d in mScene.Area.Channels)
            {
                if (d.DisplayType == DisplayItemType.Channel)
                {
                    VirtualChannel channel = (VirtualChannel)d;
                    channel.SetChannelLevel(channel.CurrentSceneLevel);
                }
            }

            // Each channel gets its level from its scene level. Rows stay disabled while an edit
            // password exists and is not yet known.
            foreach (DisplayItem d in mScene.Area.Channels)
            {
                if (d.DisplayType == DisplayItemType.Channel)
                {
                    VirtualChannel channel = (VirtualChannel)d;
                    channel.SetChannelLevel(channel.CurrentSceneLevel);
                    channel.ChannelIsEnabled = channel.Area.EditPassword == null || channel.Area.EditPasswordKnown;
                }
            }

            // Scene number 0, or a parent button that cannot save, removes Save entirely.
            // Otherwise a save password shows its locked or unlocked state as an icon on Android
            // and as text elsewhere.
            if (mScene.Number == 0 || !mScene.ParentButton.CanSave)
            {
                ToolbarItems.Remove(SaveToolbarItem);
            }
            else if (mScene.Area.SavePassword != null)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    SaveToolbarItem.Icon = mScene.Area.SavePasswordKnown ? "save_unlocked.png" : "save_locked.png";
                }
                else
                {
                    SaveToolbarItem.Text = mScene.Area.SavePasswordKnown ? "Save" : "Save (Locked)";
                }
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                SaveToolbarItem.Icon = "save.png";
            }
            else
            {
                SaveToolbarItem.Text = "Save";
            }

            // The early return keeps the unlock item only when the area has an edit password.
            if (mScene.Area.EditPassword != null)
            {
                EditUnlockToolbarItem.Icon = mScene.Area.EditPasswordKnown ? "unlock.png" : "lock.png";
                return;
            }
            ToolbarItems.Remove(EditUnlockToolbarItem);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // With transitions on Android, the list starts 200 units up at half page scale, slides
            // in over 200 ms, then grows over 400 ms. The monitor request is sent only after both
            // animations finish.
            if (Device.RuntimePlatform == Device.Android && ((App)Application.Current).Config.PageTransitions.ItemIsActive)
            {
                mDisplayItemsList.TranslationY = -200;
                Scale = 0.5;
                await mDisplayItemsList.TranslateTo(0, 0, 200, Easing.CubicInOut);
                await this.ScaleTo(1, 400, Easing.CubicInOut);
            }
            ((App)Application.Current).ConnMgr.SendPacket_MonitorAreaChannels(mScene.Area.Number);
        }

        /// <summary>
        /// Stops the channel monitoring that OnAppearing started.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((App)Application.Current).ConnMgr.ClearMonitorAreaChannels();
        }

        private void ToolbarItem_SaveClicked(object sender, EventArgs e)
        {
            // An unknown save password goes through the password popup. Otherwise the user goes
            // straight to the confirmation popup.
            if (mScene.Area.SavePassword != null && !mScene.Area.SavePasswordKnown)
            {
                DisplayPopup(mScene.Area, new PasswordEntryPopup(), ProcessSaveButtonPassword, null);
                return;
            }
            HandleSave();
        }

        private void HandleSave()
        {
            DisplayPopup(mScene.Area, new ConfirmationPopup("Save Channel Level Changes?"), ProcessSaveButtonOK, null);
        }

        private void OnDisplayItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps rows from staying highlighted. The null selection this
            // raises simply sets null again.
            mDisplayItemsList.SelectedItem = null;
        }

        private void OnDisplayItemTapped(object sender, ItemTappedEventArgs e)
        {
        }

        /// <summary>
        /// Once the edit password is known, the click does nothing, because the rows were enabled
        /// in the constructor.
        /// </summary>
        private void ToolbarItem_UnlockEditClicked(object sender, EventArgs e)
        {
            if (!mScene.Area.EditPasswordKnown)
            {
                DisplayPopup(mScene.Area, new PasswordEntryPopup(), ProcessEditLockButtonPassword, null);
            }
        }

        /// <summary>
        /// The item is the area that HandleSave passed to DisplayPopup.
        /// </summary>
        private void ProcessSaveButtonOK(DisplayItem item, PopupViewBase parent)
        {
            ((App)Application.Current).ConnMgr.SendPacket_SaveChannelLevels((VirtualArea)item);
            ((App)Application.Current).PlayClickSound();
        }

        private void ProcessSaveButtonPassword(DisplayItem item, PopupViewBase parent)
        {
            PasswordEntryPopup passwordPopup = (PasswordEntryPopup)parent;
            VirtualArea area = (VirtualArea)item;
            // On a match, the levels are sent at once, with no confirmation popup. The password is
            // stored and SavePasswordKnown is set only when the popup's remember option is ticked,
            // so otherwise the next Save asks again.
            if (((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.MatchPassword(area.SavePassword, passwordPopup.Password))
            {
                if (passwordPopup.SavePassword)
                {
                    ((App)Application.Current).Config.AddPasswordForConfig(((App)Application.Current).ConnMgr.CurrentSiteConfig.UniquePasswordKey, passwordPopup.Password);
                    area.SavePasswordKnown = true;
                    SaveToolbarItem.Icon = mScene.Area.SavePasswordKnown ? "save_unlocked.png" : "save_locked.png";
                }
                ((App)Application.Current).ConnMgr.SendPacket_SaveChannelLevels(area);
                ((App)Application.Current).PlayClickSound();
                return;
            }
            DisplayAlert("Warning", "Incorrect Password Entered", "OK");
        }

        private void ProcessEditLockButtonPassword(DisplayItem item, PopupViewBase parent)
        {
            PasswordEntryPopup passwordPopup = (PasswordEntryPopup)parent;
            VirtualArea area = (VirtualArea)item;
            // A match enables every channel row for this visit. EditPasswordKnown and the icon
            // change only when the password is remembered, so otherwise the page opens locked next
            // time.
            if (((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.MatchPassword(area.EditPassword, passwordPopup.Password))
            {
                if (passwordPopup.SavePassword)
                {
                    ((App)Application.Current).Config.AddPasswordForConfig(((App)Application.Current).ConnMgr.CurrentSiteConfig.UniquePasswordKey, passwordPopup.Password);
                    area.EditPasswordKnown = true;
                    EditUnlockToolbarItem.Icon = "unlock.png";
                }
                foreach (DisplayItem c in mScene.Area.Channels)
                {
                    if (c.DisplayType == DisplayItemType.Channel)
                    {
                        ((VirtualChannel)c).ChannelIsEnabled = true;
                    }
                }
            }
            else
            {
                DisplayAlert("Warning", "Incorrect Password Entered", "OK");
            }
        }

        /// <summary>
        /// Returns at once while a popup is open, so a second tap is ignored rather than queued.
        /// The OK and Cancel handlers capture item and popup, run their action first, then call
        /// RemovePopup. The list stays disabled and dimmed until the popup is removed.
        /// </summary>
        private async void DisplayPopup(DisplayItem item, PopupViewBase popup, ActionOnPopupOK OnOKAction, ActionOnPopupCancel OnCancelAction = null)
        {
            if (mCurrentPopup != null)
            {
                return;
            }
            mCurrentPopup = popup;
            mCurrentPopup.Popup_OKClicked += (s, e) =>
            {
                OnOKAction(item, popup);
                RemovePopup();
            };
            mCurrentPopup.Popup_CancelClicked += (s, e) =>
            {
                if (OnCancelAction != null)
                {
                    OnCancelAction(popup);
                }
                RemovePopup();
            };
            mDisplayItemsList.IsEnabled = false;
            mDisplayItemsList.Opacity = 0.5;
            PopupStack.Children.Add(mCurrentPopup);
            // The popup stack starts its own requested height above its place and slides down over
            // 300 ms. OnShow runs only after it settles.
            PopupStack.TranslationY = -mCurrentPopup.HeightRequest;
            PopupStack.IsVisible = true;
            await PopupStack.TranslateTo(0, 0, 300, Easing.CubicInOut);
            mCurrentPopup.OnShow();
        }

        private async void RemovePopup()
        {
            if (mCurrentPopup == null)
            {
                return;
            }
            // mCurrentPopup stays set until the 200 ms slide-out ends, so DisplayPopup refuses new
            // popups during the animation.
            await PopupStack.TranslateTo(0, -mCurrentPopup.HeightRequest, 200, Easing.CubicInOut);
            PopupStack.Children.Remove(mCurrentPopup);
            mDisplayItemsList.IsEnabled = true;
            mDisplayItemsList.Opacity = 1;
            PopupStack.IsVisible = false;
            mCurrentPopup = null;
        }

        /// <summary>
        /// While a popup is open, back closes the popup instead of leaving the page, and returning
        /// true marks the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (mCurrentPopup != null)
            {
                RemovePopup();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
