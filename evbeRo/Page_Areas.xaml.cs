/*
 * Shows the current configuration's areas and buttons as a list over a configurable backdrop, and
 * turns taps into navigation or control messages sent through the app's connection manager. A tap
 * goes through OnDisplayItemTapped, which may first demand a password through a sliding popup;
 * once the password is matched, or when none is needed, ProcessSelection does the actual work.
 * Popup state lives in one field, mCurrentPopup, which DisplayPopup sets and RemovePopup clears,
 * and the list stays disabled while a popup is open.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using evbeRo.Views;
using evbeRo.Items;

namespace evbeRo
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class Page_Areas : ContentPage
	{
		/// <summary>
		/// Non-null exactly while a popup is shown; it lets the back button and DisplayPopup tell
		/// whether one is already open.
		/// </summary>
		private PopupViewBase mCurrentPopup;
		public Page_Areas ()
		{
			InitializeComponent ();

			// With the scene editor switched off, both its toolbar entries are dropped, so neither
			// can be used from this page.
			if (!((App)App.Current).Config.SceneEditorEnabled.ItemIsActive) {
				ToolbarItems.Remove (SceneEditorToolbar);
				ToolbarItems.Remove (HideSceneEditorToolbar);
			}

			if (Device.RuntimePlatform == Device.Android) {
				theImage.Source = ((App)App.Current).Config.GetTheBackDropImageSource();
			} else {
				theImage.Source = ImageSource.FromFile (((App)App.Current).Config.BackdropImageURI);
			}
			theImage.RotateTo (((App)App.Current).Config.RotateImage.ItemIsActive ? 90 : 0);
			// The spinner's current index is cast straight to an Aspect value.
			theImage.Aspect = (Aspect)((App)App.Current).Config.BackdropImageAspect.CurrentSpinItem;
			theImage.Opacity = ((App)App.Current).Config.BackdropOpacityValue;
			theWatermark.Source = "logo_ilumin.png";
			if (Device.RuntimePlatform == Device.iOS) {
				mDisplayItemsList.SeparatorVisibility = SeparatorVisibility.None;
				mDisplayItemsList.RowHeight = 70;
				mDisplayItemsList.BackgroundColor = Color.Transparent;
			}
			mDisplayItemsList.ItemsSource = ((App)App.Current).ConnMgr.CurrentConfig.Items;
		}

		protected override bool OnBackButtonPressed ()
		{
			// Returning true consumes the back press, so it closes an open popup instead of
			// leaving the page.
			if (mCurrentPopup != null) {
				RemovePopup ();
				return true;
			}
			return base.OnBackButtonPressed ();
		}

		protected async override void OnAppearing ()
		{
			base.OnAppearing ();
			// The awaits run the two animations one after the other, 400 ms each: the content
			// slides in from the right edge, then the page grows from half size to full, about 800
			// ms in all.
			if (Device.RuntimePlatform == Device.Android && ((App)App.Current).Config.PageTransitions.ItemIsActive) {
				ContentStack.TranslationX = this.Width;
				this.Scale = 0.5;
				await ContentStack.TranslateTo (0, 0, 400, Easing.CubicInOut);
				await this.ScaleTo (1, 400, Easing.CubicInOut);
			}
		}

		void OnDisplayItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
		}

		async void DisplayPopup(DisplayItem item, PopupViewBase popup, ActionOnPopupOK OnOKAction, ActionOnPopupCancel OnCancelAction = null) 
		{
			// Only one popup at a time; a request made while one is open is dropped without
			// calling any callback.
			if (mCurrentPopup != null) {
				return;
			}
			mCurrentPopup = popup;
			mCurrentPopup.Popup_CancelClicked += (object sender, EventArgs e) => {
				if (OnCancelAction != null) {
					OnCancelAction (popup);
				}
				RemovePopup ();
			};
			// OK runs the callback and then always closes the popup, whatever the callback
			// decided; a failed password still closes it after the alert.
			mCurrentPopup.Popup_OKClicked += (object sender, EventArgs e) => {
				OnOKAction (item, popup);
				RemovePopup ();
			};
			((App)App.Current).PlayClickSound ();
			// Disabling and dimming the list blocks further taps until RemovePopup restores it.
			mDisplayItemsList.IsEnabled = false;
			mDisplayItemsList.Opacity = 0.5;
			PopupStack.Children.Add (mCurrentPopup);
			// The stack starts one popup height above its place and slides down over 300 ms;
			// OnShow is called only after that slide finishes.
			PopupStack.TranslationY = -mCurrentPopup.HeightRequest;
			PopupStack.IsVisible = true;
			await PopupStack.TranslateTo (0, 0, 300, Easing.CubicInOut);
			mCurrentPopup.OnShow ();
		}

		async void RemovePopup() {
			if (mCurrentPopup == null) {
				return;
			}
			// The popup slides back up over 200 ms before it is detached; the field is cleared
			// last, so new popups stay blocked until then.
			await PopupStack.TranslateTo (0, -mCurrentPopup.HeightRequest, 200, Easing.CubicInOut);
			PopupStack.Children.Remove (mCurrentPopup);
			mDisplayItemsList.IsEnabled = true;
			mDisplayItemsList.Opacity = 1;
			PopupStack.IsVisible = false;
			mCurrentPopup = null;
		}

		async void ShowScenesPage(VirtualArea area) {
			await Navigation.PushAsync (new Page_Scenes (area), ((App)Xamarin.Forms.Application.Current).Config.PageTransitions.ItemIsActive);
		}

		void HighlightArea(VirtualArea area) {
			// Every item is cleared first, so after the call only the given area is selected.
			foreach (DisplayItem di in ((App)App.Current).ConnMgr.CurrentConfig.Items) {
				di.ItemIsSelected = false;
			}
			area.ItemIsSelected = true;
		}

		void ProcessSelection(DisplayItem item) {
			((App)App.Current).PlayClickSound ();
			((App)App.Current).ConnMgr.CurrentConfig.HideAllRaiseLower ();
			mDisplayItemsList.SelectedItem = null;
			// An area is scrolled into view, monitored, asked for its levels, highlighted and
			// opened on the scenes page. A button first updates its linked scene, if any, and then
			// sends its action messages. Other types get only the click sound and raise/lower
			// hiding.
			switch (item.DisplayType) {
			case (DisplayItemType.Area):
				mDisplayItemsList.ScrollTo ((VirtualArea)item, ScrollToPosition.MakeVisible, ((App)App.Current).Config.PageTransitions.ItemIsActive);
				((App)App.Current).ConnMgr.SendPacket_MonitorAreaChannels (((VirtualArea)item).Number);
				((App)App.Current).ConnMgr.RequestCurrentSceneAndChannelLevels ((VirtualArea)item);
				HighlightArea ((VirtualArea)item);
				ShowScenesPage ((VirtualArea)item);
				break;
			case (DisplayItemType.Button):
				DisplayButton db = (DisplayButton)item;
				mDisplayItemsList.ScrollTo (db, ScrollToPosition.MakeVisible, ((App)App.Current).Config.PageTransitions.ItemIsActive);
				if (db.Scene != null) {
					db.Scene.MakeCurrentScene ();
					db.Scene.Area.RefreshChannelLevelsFromCurrentScene ();
					((App)App.Current).ConnMgr.CurrentConfig.ReflectSceneChangeForNonLocalScenesInAreas ((ushort)(db.Scene.Area.Number), db.Scene.Number);
				}
				((App)App.Current).PlayClickSound ();
				((App)App.Current).ConnMgr.SendButtonActionMessages (db);
				break;
			}
			mDisplayItemsList.SelectedItem = null;
		}

		void OnDisplayItemTapped (object sender, ItemTappedEventArgs e) 
		{
			DisplayItem item = (DisplayItem)e.Item;
			switch (item.DisplayType) {
			case DisplayItemType.Area:
				VirtualArea va = (VirtualArea)item;
				// An area with no password, or one already unlocked, falls through to
				// ProcessSelection at once; otherwise selection waits for the popup's OK.
				if (va.AccessPassword != null && !va.AccessPasswordKnown) {
					DisplayPopup (item, new PasswordEntryPopup (), ProcessAreaAccessPassword);
					return;
				}
				break;
			case DisplayItemType.Button:
				DisplayButton db = (DisplayButton)item;
				if (db.ActivatePassword != null && !db.ActivatePasswordKnown) {
					DisplayPopup (item, new PasswordEntryPopup (), ProcessButtonActivatePassword);
					return;
				}
				break;
			}
			ProcessSelection (item);
		}

		/// <summary>
		/// When the password matches and saving is chosen, it is stored in the app config under the
		/// site's key and in the site's saved list, and items are marked unlocked before the
		/// selection goes ahead.
		/// </summary>
		void ProcessAreaAccessPassword(DisplayItem item, PopupViewBase parent) {
			PasswordEntryPopup pe = (PasswordEntryPopup)parent;
			if (((App)App.Current).ConnMgr.CurrentConfig.PasswordManager.MatchPassword (((VirtualArea)item).AccessPassword, pe.Password)) {
				if (pe.SavePassword) {
					((App)App.Current).Config.AddPasswordForConfig (((App)App.Current).ConnMgr.CurrentSiteConfig.UniquePasswordKey, pe.Password);
					((App)App.Current).ConnMgr.CurrentConfig.PasswordManager.SavedPasswordForSite.Add (pe.Password);
					((App)App.Current).ConnMgr.CurrentConfig.MarkItemsUnlockedFromSavedPassword ();
				}
				ProcessSelection(item);
			} else {
				DisplayAlert ("Warning", "Incorrect Password Entered", "OK");
			}
		}

		/// <summary>
		/// Same flow as ProcessAreaAccessPassword, but checked against the button's activation
		/// password.
		/// </summary>
		void ProcessButtonActivatePassword(DisplayItem item, PopupViewBase parent) {
			PasswordEntryPopup pe = (PasswordEntryPopup)parent;
			if (((App)App.Current).ConnMgr.CurrentConfig.PasswordManager.MatchPassword (((DisplayButton)item).ActivatePassword, pe.Password)) {
				if (pe.SavePassword) {
					((App)App.Current).Config.AddPasswordForConfig (((App)App.Current).ConnMgr.CurrentSiteConfig.UniquePasswordKey, pe.Password);
					((App)App.Current).ConnMgr.CurrentConfig.PasswordManager.SavedPasswordForSite.Add (pe.Password);
					((App)App.Current).ConnMgr.CurrentConfig.MarkItemsUnlockedFromSavedPassword ();
				}
				ProcessSelection(item);
			} else {
				DisplayAlert ("Warning", "Incorrect Password Entered", "OK");
			}
		}

		void ToolbarItem_SceneEditorClicked (object sender, EventArgs e)
		{
			Navigation.PushAsync (new Page_SceneEditor (), ((App)App.Current).Config.PageTransitions.ItemIsActive);
		}

		void ToolbarItem_HideSceneEditorClicked (object sender, EventArgs e)
		{
			// Setting the flag to false also makes the constructor remove these entries when the
			// page is built again.
			ToolbarItems.Remove (SceneEditorToolbar);
			ToolbarItems.Remove (HideSceneEditorToolbar);
			((App)App.Current).Config.SceneEditorEnabled.ItemIsActive = false;
		}
	}
}
