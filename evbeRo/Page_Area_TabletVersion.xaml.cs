/*
 * Runs a tablet page with three lists: every configured item in AreaList, the chosen area's scenes
 * and buttons in SceneList, and its channels in ChannelList. A tap goes through ProcessItemTapped,
 * which may first show a password popup; the OK callback checks the password and then calls
 * ProcessSelection, which either makes an area current or triggers a button's scene and sends its
 * messages. Setting CurrentArea rebinds the scene and channel lists and asks the connection
 * manager to monitor that area. Only one popup can be shown at a time, tracked in mCurrentPopup,
 * and the lists are disabled while it is up. ShowSaveChannelButton runs after each state change to
 * keep the Save toolbar item and the edit lock button in step with the current area.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace evbeRo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Area_TabletVersion : ContentPage
    {
        /// <summary>
        /// Area whose scenes and channels are on screen; null until the first area is selected.
        /// Write it through CurrentArea rather than directly so the lists are rebound.
        /// </summary>
        private Items.VirtualArea mCurrentArea;
        /// <summary>
        /// Popup currently shown, or null. While it is set, DisplayPopup refuses new popups and the
        /// back button closes this popup instead of leaving the page.
        /// </summary>
        private Views.PopupViewBase mCurrentPopup;

        public Page_Area_TabletVersion()
        {
            InitializeComponent();
            // On Android the backdrop comes from a Config helper; other platforms load it from the
            // stored file path.
            if (Device.RuntimePlatform == Device.Android)
			    theImage.Source = ((App)Application.Current).Config.GetTheBackDropImageSource();
            else
                theImage.Source = ImageSource.FromFile(((App)Application.Current).Config.BackdropImageURI);
			theImage.RotateTo(((App)Application.Current).Config.RotateImage.ItemIsActive ? 90 : 0);
			// The spinner's current value is cast directly to Aspect, so it is used as the enum
			// value itself.
			theImage.Aspect = (Aspect)((App)Application.Current).Config.BackdropImageAspect.CurrentSpinItem;
			theImage.Opacity = ((App)Application.Current).Config.BackdropOpacityValue;
			// AreaList holds the whole item collection, so its rows can be areas or top-level
			// buttons; ProcessItemTapped and ProcessSelection handle both kinds.
			AreaList.ItemsSource = ((App)Application.Current).ConnMgr.CurrentConfig.Items;
			theWatermark.Source = "logo_privevo.png";

            // On iOS all three lists drop their separators, get a fixed row height of 70 and a
            // transparent background.
            if (Device.RuntimePlatform == Device.iOS)
            {
                AreaList.SeparatorVisibility = SeparatorVisibility.None;
                AreaList.RowHeight = 70;
                SceneList.SeparatorVisibility = SeparatorVisibility.None;
                SceneList.RowHeight = 70;
                ChannelList.SeparatorVisibility = SeparatorVisibility.None;
                ChannelList.RowHeight = 70;
                AreaList.BackgroundColor = Color.Transparent;
                SceneList.BackgroundColor = Color.Transparent;
                ChannelList.BackgroundColor = Color.Transparent;
            }

            // No area is current yet, so this removes the Save item and hides the edit lock
            // button.
            ShowSaveChannelButton();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            
            ((App)Application.Current).ConnMgr.OnCurrentSceneUpdated += new Comms.ConnectionManager.CurrentSceneUpdated(ConnMgr_OnCurrentSceneUpdated);

            if (Device.RuntimePlatform == Device.Android && ((App)Application.Current).Config.PageTransitions.ItemIsActive)
            {
                // The content starts shifted right by the page width with the page at half scale.
                // Each step is awaited, so it slides in for 400 ms and then grows to full size for
                // another 400 ms.
                ContentGrid.TranslationX = this.Width;
                Scale = 0.5;
                await ContentGrid.TranslateTo(0, 0, 400, Easing.CubicInOut);
                await this.ScaleTo(1, 400, Easing.CubicInOut);
            }
        }

        void ConnMgr_OnCurrentSceneUpdated(uint area, byte scene)
        {
            // Reacts only when the update is for the area on screen and that area has a current
            // scene. It then scrolls that scene's button into view and refreshes the Save item,
            // which depends on whether the scene's button can save.
            if (CurrentArea != null && CurrentArea.CurrentScene != null && CurrentArea.Number == area)
            {
                SceneList.ScrollTo(CurrentArea.CurrentScene.ParentButton, ScrollToPosition.MakeVisible, ((App)Application.Current).Config.PageTransitions.ItemIsActive);
                ShowSaveChannelButton();
            }
        }

        /// <summary>
        /// A channel is enabled only when the area has no edit password or that password is already
        /// known. Entries that are not channels are left alone. A null area is a no-op.
        /// </summary>
        void RefreshChannelLevelEnabled()
        {
            if(mCurrentArea == null)
            {
                return;
            }
            foreach(Items.DisplayItem item in mCurrentArea.Channels)
            {
                if(item.DisplayType == Items.DisplayItemType.Channel)
                {
                    ((Items.VirtualChannel)item).ChannelIsEnabled = mCurrentArea.EditPassword == null || mCurrentArea.EditPasswordKnown;
                }
            }
        }

        /// <summary>
        /// The setter is the single point that switches areas. It clears the old selection flags,
        /// rebinds the lists, starts channel monitoring and requests fresh scene and level data.
        /// </summary>
        Items.VirtualArea CurrentArea
        {
            get
            {
                return mCurrentArea;
            }
            set
            {
                mCurrentArea = value;
                // Deselects every non-button item so only the new area shows as selected. Buttons
                // keep their own selected state.
                foreach (Items.DisplayItem item in ((App)Application.Current).ConnMgr.CurrentConfig.Items)
                {
                    if (item.DisplayType != Items.DisplayItemType.Button)
                        item.ItemIsSelected = false;
                }
                RefreshChannelLevelEnabled();
                if (mCurrentArea != null)
                    mCurrentArea.ItemIsSelected = true;
                // SceneList also gets the area as its BindingContext so row templates can bind to
                // area properties.
                SceneList.ItemsSource = mCurrentArea.DisplayItems;
                SceneList.BindingContext = mCurrentArea;
                ChannelList.ItemsSource = mCurrentArea.Channels;
                // The channel panel is shown only when the area allows editing.
                ChannelsStack.IsVisible = mCurrentArea.EditAllowed;
                if (mCurrentArea.CurrentScene != null)
                    SceneList.ScrollTo(mCurrentArea.CurrentScene.ParentButton, ScrollToPosition.MakeVisible, ((App)Application.Current).Config.PageTransitions.ItemIsActive);
                ((App)Application.Current).ConnMgr.SendPacket_MonitorAreaChannels(mCurrentArea.Number);
                ((App)Application.Current).ConnMgr.RequestCurrentSceneAndChannelLevels(mCurrentArea);
                ShowSaveChannelButton();
            }
        }

        /// <summary>
        /// Gates taps behind passwords. An area with an unknown access password, or a button with
        /// an unknown activate password, opens a password popup whose OK callback does the
        /// selection. Every other case, including items of other types, goes straight to
        /// ProcessSelection.
        /// </summary>
        private void ProcessItemTapped(Items.DisplayItem item)
        {
            switch (item.DisplayType)
            {
                case Items.DisplayItemType.Area:
                    Items.VirtualArea area = (Items.VirtualArea)item;
                    if (area.AccessPassword != null && !area.AccessPasswordKnown)
                    {
                        DisplayPopup(item, new Views.PasswordEntryPopup(), new Views.ActionOnPopupOK(ProcessAreaAccessPassword));
                        return;
                    }
                    break;
                case Items.DisplayItemType.Button:
                    Items.DisplayButton button = (Items.DisplayButton)item;
                    if (button.ActivatePassword != null && !button.ActivatePasswordKnown)
                    {
                        DisplayPopup(item, new Views.PasswordEntryPopup(), new Views.ActionOnPopupOK(ProcessButtonActivatePassword));
                        return;
                    }
                    break;
            }
            ProcessSelection(item);
        }

        /// <summary>
        /// Checks the entered password against the area's access password. When the user asked to
        /// save it, the password is stored in Config under the site's unique key and added to the
        /// site's saved list, and items are unlocked from saved passwords. Selection goes ahead
        /// whether or not it was saved. A mismatch only shows a warning.
        /// </summary>
        private void ProcessAreaAccessPassword(Items.DisplayItem item, Views.PopupViewBase parent)
        {
            Views.PasswordEntryPopup popup = (Views.PasswordEntryPopup)parent;
            if (((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.MatchPassword(((Items.VirtualArea)item).AccessPassword, popup.Password))
            {
                if (popup.SavePassword)
                {
                    ((App)Application.Current).Config.AddPasswordForConfig(((App)Application.Current).ConnMgr.CurrentSiteConfig.UniquePasswordKey, popup.Password);
                    ((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.SavedPasswordForSite.Add(popup.Password);
                    ((App)Application.Current).ConnMgr.CurrentConfig.MarkItemsUnlockedFromSavedPassword();
                }
                ProcessSelection(item);
            }
            else
            {
                DisplayAlert("Warning", "Incorrect Password Entered", "OK");
            }
        }

        /// <summary>
        /// Same check as for areas, using the button's activate password. Saving also marks this
        /// button's password as known. Channel enablement is recomputed before the button's scene
        /// is triggered.
        /// </summary>
        void ProcessButtonActivatePassword(Items.DisplayItem item, Views.PopupViewBase parent)
        {
            Views.PasswordEntryPopup popup = (Views.PasswordEntryPopup)parent;
            if (((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.MatchPassword(((Items.DisplayButton)item).ActivatePassword, popup.Password))
            {
                if (popup.SavePassword)
                {
                    ((App)Application.Current).Config.AddPasswordForConfig(((App)Application.Current).ConnMgr.CurrentSiteConfig.UniquePasswordKey, popup.Password);
                    ((Items.DisplayButton)item).ActivatePasswordKnown = true;
                    ((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.SavedPasswordForSite.Add(popup.Password);
                    ((App)Application.Current).ConnMgr.CurrentConfig.MarkItemsUnlockedFromSavedPassword();
                }
                RefreshChannelLevelEnabled();
                ProcessSelection(item);
            }
            else
            {
                DisplayAlert("Warning", "Incorrect Password Entered", "OK");
            }
        }

        /// <summary>
        /// Sends the save only after the entered password matches the area's save password. Saving
        /// it marks the password known, and ShowSaveChannelButton then switches the Save item to
        /// its unlocked look.
        /// </summary>
        void ProcessSaveButtonPassword(Items.DisplayItem item, Views.PopupViewBase parent)
        {
            Views.PasswordEntryPopup popup = (Views.PasswordEntryPopup)parent;
            if (((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.MatchPassword(((Items.VirtualArea)item).SavePassword, popup.Password))
            {
                if (popup.SavePassword)
                {
                    ((App)Application.Current).Config.AddPasswordForConfig(((App)Application.Current).ConnMgr.CurrentSiteConfig.UniquePasswordKey, popup.Password);
                    ((Items.VirtualArea)item).SavePasswordKnown = true;
                    ShowSaveChannelButton();
                }
                ((App)Application.Current).ConnMgr.SendPacket_SaveChannelLevels((Items.VirtualArea)item);
                ((App)Application.Current).PlayClickSound();
            }
            else
            {
                DisplayAlert("Warning", "Incorrect Password Entered", "OK");
            }
        }

        /// <summary>
        /// A matching edit password enables every channel of the current area. If it is not saved,
        /// EditPasswordKnown stays false, so the next RefreshChannelLevelEnabled call (on an area
        /// change or a button password) disables the channels again.
        /// </summary>
        void ProcessEditLockButtonPassword(Items.DisplayItem item, Views.PopupViewBase parent)
        {
            Views.PasswordEntryPopup popup = (Views.PasswordEntryPopup)parent;
            if (((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.MatchPassword(((Items.VirtualArea)item).EditPassword, popup.Password))
            {
                if (popup.SavePassword)
                {
                    ((App)Application.Current).Config.AddPasswordForConfig(((App)Application.Current).ConnMgr.CurrentSiteConfig.UniquePasswordKey, popup.Password);
                    ((Items.VirtualArea)item).EditPasswordKnown = true;
                    ShowSaveChannelButton();
                }
                foreach (Items.DisplayItem channel in mCurrentArea.Channels)
                {
                    if (channel.DisplayType == Items.DisplayItemType.Channel)
                    {
                        ((Items.VirtualChannel)channel).ChannelIsEnabled = true;
                    }
                }
            }
            else
            {
                DisplayAlert("Warning", "Incorrect Password Entered", "OK");
            }
        }

        /// <summary>
        /// Runs from the confirmation popup, whose item is null, so it saves the levels of
        /// CurrentArea rather than using the item argument.
        /// </summary>
        void ProcessChannelSaveOK(Items.DisplayItem item, Views.PopupViewBase parent)
        {
            ((App)Application.Current).ConnMgr.SendPacket_SaveChannelLevels(CurrentArea);
            ((App)Application.Current).PlayClickSound();
        }

        /// <summary>
        /// Shows one popup at a time; if one is already up, the new one is dropped without notice.
        /// OK runs the given action and then closes the popup. Cancel runs the optional cancel
        /// action and then closes it. The three lists are dimmed to half opacity and disabled until
        /// RemovePopup restores them.
        /// </summary>
        private async void DisplayPopup(Items.DisplayItem item, Views.PopupViewBase popup, Views.ActionOnPopupOK OnOKAction, Views.ActionOnPopupCancel OnCancelAction = null)
        {
            if (mCurrentPopup != null)
            {
                return;
            }
            mCurrentPopup = popup;
            mCurrentPopup.Popup_CancelClicked += (object sender, EventArgs e) =>
            {
                if (OnCancelAction != null)
                {
                    OnCancelAction(popup);
                }
                RemovePopup();
            };
            mCurrentPopup.Popup_OKClicked += (object sender, EventArgs e) =>
            {
                OnOKAction(item, popup);
                RemovePopup();
            };
            ((App)Application.Current).PlayClickSound();
            AreaList.IsEnabled = false;
            AreaList.Opacity = 0.5;
            SceneList.IsEnabled = false;
            SceneList.Opacity = 0.5;
            ChannelList.IsEnabled = false;
            ChannelList.Opacity = 0.5;
            PopupStack.Children.Add(mCurrentPopup);
            // Starts the popup shifted up by its requested height, so the 300 ms translation to
            // zero slides it down into view.
            PopupStack.TranslationY = -mCurrentPopup.HeightRequest;
            PopupStack.IsVisible = true;
            // Brings the popup layer in front of the lists.
            ContentLayout.RaiseChild(PopupStack);
            await PopupStack.TranslateTo(0, 0, 300, Easing.CubicInOut);
            // OnShow is called only after the slide-in animation finishes.
            mCurrentPopup.OnShow();
        }

        /// <summary>
        /// Slides the popup back up over 200 ms, then removes it and restores the lists.
        /// mCurrentPopup is cleared only at the end, so DisplayPopup keeps refusing new popups
        /// until the animation is done.
        /// </summary>
        private async void RemovePopup()
        {
            if (mCurrentPopup == null)
            {
                return;
            }
            await PopupStack.TranslateTo(0, -mCurrentPopup.HeightRequest, 200, Easing.CubicInOut);
            PopupStack.Children.Remove(mCurrentPopup);
            AreaList.IsEnabled = true;
            AreaList.Opacity = 1.0;
            SceneList.IsEnabled = true;
            SceneList.Opacity = 1.0;
            ChannelList.IsEnabled = true;
            ChannelList.Opacity = 1.0;
            PopupStack.IsVisible = false;
            mCurrentPopup = null;
        }

        private void ShowSaveChannelButton()
        {
            // Save is offered only when the current area has a current scene whose button can save
            // and the area allows editing.
            bool saveButtonVisible = mCurrentArea != null && mCurrentArea.CurrentScene != null && mCurrentArea.CurrentScene.ParentButton.CanSave && mCurrentArea.EditAllowed;
            // The item is always removed first and re-added only when visible, so it never appears
            // twice in ToolbarItems.
            ToolbarItems.Remove(SaveToolbarItem);
            if (saveButtonVisible)
                ToolbarItems.Add(SaveToolbarItem);
            // Three looks: locked when a save password exists but is unknown, unlocked when it is
            // known, plain when there is none. iOS shows them as text and other platforms as
            // icons.
            if (saveButtonVisible && mCurrentArea != null)
            {
                if (mCurrentArea.SavePassword != null)
                {
                    if (mCurrentArea.SavePasswordKnown)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                            SaveToolbarItem.Text = "Save (unlocked)";
                        else
                            SaveToolbarItem.Icon = "save_unlocked.png";
                    }
                    else
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                            SaveToolbarItem.Text = "Save (locked)";
                        else
                            SaveToolbarItem.Icon = "save_locked.png";
                    }
                }
                else
                {
                    if (Device.RuntimePlatform == Device.iOS)
                        SaveToolbarItem.Text = "Save";
                    else
                        SaveToolbarItem.Icon = "save.png";
                }
            }
            // The lock button appears only for areas with an edit password, showing the unlocked
            // image once that password is known.
            if (mCurrentArea != null && mCurrentArea.EditPassword != null)
            {
                EditLockButton.IsVisible = true;
                if (mCurrentArea.EditPasswordKnown)
                {
                    EditLockButton.Image = "unlock.png";
                }
                else
                {
                    EditLockButton.Image = "lock.png";
                }
            }
            else
            {
                EditLockButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Runs after any password check has passed. All raise/lower controls are hidden first.
        /// </summary>
        async void ProcessSelection(Items.DisplayItem item)
        {
            ((App)Application.Current).ConnMgr.CurrentConfig.HideAllRaiseLower();
            switch (item.DisplayType)
            {
                case Items.DisplayItemType.Area:
                    ((App)Application.Current).PlayClickSound();
                    // Going through the CurrentArea setter rebinds the lists before the levels are
                    // refreshed from the current scene.
                    CurrentArea = (Items.VirtualArea)item;
                    CurrentArea.RefreshChannelLevelsFromCurrentScene();
                    if (((App)Application.Current).Config.PageTransitions.ItemIsActive)
                    {
                        // ScaleTo is not awaited but TranslateTo is, so the scene list grow and
                        // the channel list slide run together for 300 ms before the area list
                        // scrolls.
                        SceneList.Scale = 0.5;
                        ChannelList.TranslationX = ChannelList.Width;
                        SceneList.ScaleTo(1, 300, Easing.CubicInOut);
                        await ChannelList.TranslateTo(0, 0, 300, Easing.CubicInOut);
                    }
                    AreaList.ScrollTo(CurrentArea, ScrollToPosition.MakeVisible, ((App)Application.Current).Config.PageTransitions.ItemIsActive);
                    ShowSaveChannelButton();
                    break;

                case Items.DisplayItemType.Button:
                    Items.DisplayButton button = (Items.DisplayButton)item;
                    // A button with a scene makes that scene current and refreshes the owning
                    // area's channel levels. The area number is narrowed to ushort for
                    // ReflectSceneChangeForNonLocalScenesInAreas. Buttons without a scene skip
                    // this and still send their action messages.
                    if (button.Scene != null)
                    {
                        button.Scene.MakeCurrentScene();
                        ShowSaveChannelButton();
                        button.Scene.Area.RefreshChannelLevelsFromCurrentScene();
                        ((App)Application.Current).ConnMgr.CurrentConfig.ReflectSceneChangeForNonLocalScenesInAreas((ushort)button.Scene.Area.Number, button.Scene.Number);
                    }
                    // A button with no Parent sits in AreaList; any other button is in SceneList.
                    if (button.Parent == null)
                        AreaList.ScrollTo(button, ScrollToPosition.MakeVisible, ((App)Application.Current).Config.PageTransitions.ItemIsActive);
                    else
                        SceneList.ScrollTo(button, ScrollToPosition.MakeVisible, ((App)Application.Current).Config.PageTransitions.ItemIsActive);
                    ((App)Application.Current).PlayClickSound();
                    ((App)Application.Current).ConnMgr.SendButtonActionMessages(button);
                    break;
            }
        }

        /// <summary>
        /// Undoes the OnAppearing subscription and stops channel monitoring for the area that was
        /// shown.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((App)Application.Current).ConnMgr.OnCurrentSceneUpdated -= new Comms.ConnectionManager.CurrentSceneUpdated(ConnMgr_OnCurrentSceneUpdated);
            ((App)Application.Current).ConnMgr.ClearMonitorAreaChannels();
        }

        /// <summary>
        /// If a popup is open, back closes it and the press is consumed; otherwise normal
        /// navigation happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (mCurrentPopup != null)
            {
                RemovePopup();
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// Clears the selection at once so channel rows never stay highlighted.
        /// </summary>
        void OnChannelSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ChannelList.SelectedItem = null;
        }

        /// <summary>
        /// Opens the edit password popup only when the area's edit password is not yet known. Once
        /// it is known, the lock button does nothing.
        /// </summary>
        void OnChannelsEditLock(object sender, EventArgs e)
        {
            if (CurrentArea != null && !CurrentArea.EditPasswordKnown)
            {
                DisplayPopup(mCurrentArea, new Views.PasswordEntryPopup(), new Views.ActionOnPopupOK(ProcessEditLockButtonPassword));
            }
        }

        void ToolbarItem_DiagnosticsClicked(object sender, EventArgs e)
        {
            // Page animation follows the PageTransitions setting, as the scrolls on this page do.
            Navigation.PushAsync(new Page_DiagnosticsView(), ((App)Application.Current).Config.PageTransitions.ItemIsActive);
        }

        void OnSceneItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        void OnAreaItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        /// <summary>
        /// The tap is handled first and the selection is then cleared, so the row does not stay
        /// highlighted.
        /// </summary>
        void OnSceneItemTapped(object sender, ItemTappedEventArgs e)
        {
            ProcessItemTapped((Items.DisplayItem)e.Item);
            SceneList.SelectedItem = null;
        }

        void OnAreaItemTapped(object sender, ItemTappedEventArgs e)
        {
            ProcessItemTapped((Items.DisplayItem)e.Item);
            AreaList.SelectedItem = null;
        }

        /// <summary>
        /// With an unknown save password, a correct entry saves at once, without the confirmation
        /// popup. Otherwise the user confirms before the levels are saved. Nothing happens when no
        /// area is current.
        /// </summary>
        void ToolbarItem_SaveClicked(object sender, EventArgs e)
        {
            if (mCurrentArea != null)
            {
                if (mCurrentArea.SavePassword != null && !mCurrentArea.SavePasswordKnown)
                {
                    DisplayPopup(mCurrentArea, new Views.PasswordEntryPopup(), new Views.ActionOnPopupOK(ProcessSaveButtonPassword));
                }
                else
                {
                    DisplayPopup(null, new Views.ConfirmationPopup("Save Channel Level Changes?"), new Views.ActionOnPopupOK(ProcessChannelSaveOK));
                }
            }
        }

        async void OnDebugStatusClicked(object sender, EventArgs e)
        {
			// Shows the connection manager's running status text in an alert.
			await DisplayAlert("Status", ((App)Application.Current).ConnMgr.RunningStatus, "OK");
        }
    }
}
