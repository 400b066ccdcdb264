/*
 * Shows one area's display items as a list over a backdrop set from app config, and turns taps
 * into scene changes and button action messages sent through the app's connection manager. A tap
 * on a button with an activate password that is not yet known first opens a sliding password
 * popup. Only one popup is open at a time, and the list is disabled until OK, Cancel or the back
 * button closes it. While the page is visible it handles current-scene updates from the connection
 * manager to keep the current scene's button at the top of the list and to show or hide the
 * Channels toolbar item; OnAppearing subscribes and OnDisappearing unsubscribes, so the two must
 * stay paired.
 */
using evbeRo.Comms;
using evbeRo.Items;
using evbeRo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace evbeRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Scenes : ContentPage
    {
        /// <summary>
        /// Set once by the constructor, which reads its Name at once, so a null area fails at
        /// construction.
        /// </summary>
        VirtualArea mArea;
        /// <summary>
        /// The popup now on screen, or null; DisplayPopup and RemovePopup use it as the guard that
        /// keeps popups to one at a time.
        /// </summary>
        PopupViewBase mCurrentPopup;
  
        public Page_Scenes(VirtualArea area)
        {
            InitializeComponent();
            mArea = area;
            // Example: area "Lounge" with number 3 and the display option active gives the title
            // "Lounge [A3]"; with the option off it is just "Lounge".
            Title = mArea.Name + (((App)Application.Current).Config.DisplayConfigData.ItemIsActive ? " [A" + mArea.Number + "]" : "");
            if (Device.RuntimePlatform == Device.iOS)
            {
                mDisplayItemsList.SeparatorVisibility = SeparatorVisibility.None;
                mDisplayItemsList.RowHeight = 70;
                mDisplayItemsList.BackgroundColor = Color.Transparent;
            }
            if (Device.RuntimePlatform == Device.Android)
                theImage.Source = ((App)Application.Current).Config.GetTheBackDropImageSource();
            else
            {
                ChannelsMenuItem.Icon = null;
                theImage.Source = ImageSource.FromFile(((App)Application.Current).Config.BackdropImageURI);
            }
            theWatermark.Source = "logo_privevo.png";
            theImage.RotateTo( ((App)Application.Current).Config.RotateImage.ItemIsActive ? 90 : 0);   
            // The spinner's current index is cast straight to Aspect, so the spinner's item order
            // must match the Aspect enum values.
            theImage.Aspect = (Aspect)((App)Application.Current).Config.BackdropImageAspect.CurrentSpinItem;
            theImage.Opacity = ((App)Application.Current).Config.BackdropOpacityValue;                  
            mDisplayItemsList.ItemsSource = mArea.DisplayItems;
            mDisplayItemsList.BindingContext = mArea;
            // Also called on appearing, on scene updates and after a selection, because edit
            // rights, the current scene and the channel count can change while the page exists.
            ShowChannelMenu();
        }

        void ShowChannelMenu()
        {
            if (mArea!= null && mArea.EditAllowed && mArea.CurrentScene != null && mArea.Channels.Count > 0)
            {
                // The item is added only when the toolbar is empty, so repeated calls never add it
                // twice.
                if (ToolbarItems.Count == 0)
                    ToolbarItems.Add(ChannelsMenuItem);
            }
            else ToolbarItems.Remove(ChannelsMenuItem);
        }

        protected override bool OnBackButtonPressed()
        {
            // Back closes an open popup instead of leaving the page; returning true marks the
            // press as handled.
            if (mCurrentPopup != null)
            {
                RemovePopup();
                return true;
            }
            else return base.OnBackButtonPressed();     // attempt to navigate to parent page
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ((App)Application.Current).ConnMgr.OnCurrentSceneUpdated += ConnMgr_OnCurrentSceneUpdated;
            // On Android with transitions on, the content slides down from -200 over 200 ms, then
            // the page grows from half size to full over 400 ms, one after the other.
            if (Device.RuntimePlatform == Device.Android && ((App)Application.Current).Config.PageTransitions.ItemIsActive)
            {
                ContentStack.TranslationY = -200;
                Scale = 0.5;
                await ContentStack.TranslateTo(0, 0, 200, Easing.CubicInOut);
                await this.ScaleTo(1, 400, Easing.CubicInOut);
            }
            // Animates the scroll only when page transitions are on.
            if (mArea.CurrentScene != null)
                mDisplayItemsList.ScrollTo(mArea.CurrentScene.ParentButton, ScrollToPosition.Start, ((App)Application.Current).Config.PageTransitions.ItemIsActive);
            ShowChannelMenu();
        }

        private void ConnMgr_OnCurrentSceneUpdated(uint area, byte scene)
        {
            // The event arrives for every area, so only this page's area is acted on; the scene
            // argument is unused and the position comes from mArea.CurrentScene.
            if (mArea != null && mArea.CurrentScene != null && mArea.Number == area)
                mDisplayItemsList.ScrollTo(mArea.CurrentScene.ParentButton, ScrollToPosition.Start, ((App)Application.Current).Config.PageTransitions.ItemIsActive);
            ShowChannelMenu();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ((App)Application.Current).ConnMgr.OnCurrentSceneUpdated -= ConnMgr_OnCurrentSceneUpdated;
        }

        void OnDisplayItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        async void DisplayPopup(DisplayItem item, PopupViewBase popup, ActionOnPopupOK OnOKAction, ActionOnPopupCancel OnCancelAction = null)
        {
            // A request while a popup is open is dropped, and its OK and Cancel actions never run.
            if (mCurrentPopup != null) return;       // can only ever be one currently popped up
            mCurrentPopup = popup;
            // Both handlers capture item, popup and the actions; each runs its action and then
            // RemovePopup, which clears mCurrentPopup.
            mCurrentPopup.Popup_CancelClicked += delegate
            {
                if (OnCancelAction != null) OnCancelAction(popup);
                RemovePopup();
            };
            mCurrentPopup.Popup_OKClicked += delegate
            {
                OnOKAction(item, popup);
                RemovePopup();
            };
            ((App)Application.Current).PlayClickSound();
            mDisplayItemsList.IsEnabled = false;
            mDisplayItemsList.Opacity = 0.5;
            PopupStack.Children.Add(mCurrentPopup);
            // Starts the stack one popup-height above its place and slides it to 0 over 300 ms;
            // OnShow runs only after the slide ends.
            PopupStack.TranslationY = -mCurrentPopup.HeightRequest;
            PopupStack.IsVisible = true;
            await PopupStack.TranslateTo(0, 0, 300, Easing.CubicInOut);

            mCurrentPopup.OnShow();
        }

        async void RemovePopup()
        {
            if (mCurrentPopup == null) return;       // can only ever be one currently popped up
            // mCurrentPopup stays set through this 200 ms slide, so DisplayPopup calls made during
            // it are ignored.
            await PopupStack.TranslateTo(0, -mCurrentPopup.HeightRequest, 200, Easing.CubicInOut);
            PopupStack.Children.Remove(mCurrentPopup);
            mDisplayItemsList.IsEnabled = true;
            mDisplayItemsList.Opacity = 1;
            PopupStack.IsVisible = false;
            mCurrentPopup = null;
        }

        void ProcessSelection(DisplayItem item)
        {
            ((App)Application.Current).ConnMgr.CurrentConfig.HideAllRaiseLower();

            // Only Button items get scrolling, a scene change and action messages; every type
            // still clears raise/lower and the selection.
            switch (item.DisplayType)
            {
                case DisplayItemType.Button:
                    DisplayButton button = (DisplayButton)item;
                    mDisplayItemsList.ScrollTo(button, ScrollToPosition.Start, ((App)Application.Current).Config.PageTransitions.ItemIsActive);
                    if (button.Scene != null)
                    {
                        // The scene is made current before ShowChannelMenu, which tests
                        // CurrentScene, and before the change is passed on to other areas; the
                        // area number is narrowed to ushort for that call.
                        button.Scene.MakeCurrentScene();
                        ShowChannelMenu();
                        ((App)Application.Current).ConnMgr.CurrentConfig.ReflectSceneChangeForNonLocalScenesInAreas((ushort)button.Scene.Area.Number, button.Scene.Number);
                    }
                    ((App)Application.Current).PlayClickSound();
                    ((App)Application.Current).ConnMgr.SendButtonActionMessages(button);
                    break;
            }

            // deselect view
            mDisplayItemsList.SelectedItem = null;
        }
            
        void OnDisplayItemTapped(object sender, ItemTappedEventArgs e)
        {
            DisplayItem item = (DisplayItem)e.Item;

            switch (item.DisplayType)
            {
                case DisplayItemType.Button:
                    DisplayButton button = (DisplayButton)item;
                    // The prompt appears only when the button has a password and it is not yet
                    // marked known; otherwise the selection goes ahead at once.
                    if (button.ActivatePassword != null && !button.ActivatePasswordKnown)
                        DisplayPopup(item, new PasswordEntryPopup(), ProcessButtonActivatePassword);
                    else ProcessSelection(item);
                    break;
                default:
                    ProcessSelection(item);
                    break;
            }
        }

        void ProcessButtonActivatePassword(DisplayItem item, PopupViewBase parent)
        {
            PasswordEntryPopup popup = (PasswordEntryPopup)parent;
            // On a match with SavePassword set, the password is stored in app config under the
            // site's key, added to the saved list and used to unlock items before selecting; a
            // mismatch shows an alert and selects nothing.
            if (((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.MatchPassword(((DisplayButton)item).ActivatePassword, popup.Password))
            {
                if (popup.SavePassword)
                {
                    ((App)Application.Current).Config.AddPasswordForConfig(((App)Application.Current).ConnMgr.CurrentSiteConfig.UniquePasswordKey, popup.Password);
                    ((App)Application.Current).ConnMgr.CurrentConfig.PasswordManager.SavedPasswordForSite.Add(popup.Password);
                    ((App)Application.Current).ConnMgr.CurrentConfig.MarkItemsUnlockedFromSavedPassword();
                }
                ProcessSelection(item);
            }
            else DisplayAlert("Warning", "Incorrect Password Entered", "OK");
        }   

        void ToolbarItem_ChannelsClicked(object sender, System.EventArgs e)
        {
            // The channel page is built from the current scene, so nothing happens without one.
            if (mArea.CurrentScene != null)
            {
                ((App)Application.Current).PlayClickSound();
                Navigation.PushAsync(new Page_ChannelProperties(mArea.CurrentScene), ((App)Application.Current).Config.PageTransitions.ItemIsActive);
            }
        }
    }
}
