/*
 * Shows the app-wide EG2 device list and drives a connection from a chosen device through to the
 * area pages. The constructor hooks the app's ConnMgr events to handlers here. Selecting a row
 * calls Connect; a received config list either opens the selection page or goes to
 * ConfigRequestOrPassword, and ConfigRequest then raises ProcessConfigFinished, which pushes an
 * area page. Only one popup exists at a time: mCurrentPopup is set by DisplayPopup, cleared by
 * RemovePopup, and blocks the toolbar pages and the add button meanwhile. Each appearance clears
 * config and disconnects, and only the first may auto-reconnect to the last device.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using evbeRo.Comms;
using System.Collections.ObjectModel;
using System.Linq;
using evbeRo.Views;
using evbeRo.Util;
using evbeRo.Items;

namespace evbeRo
{
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Config for the pending connection, set from a single received config or copied from
		/// LastSiteConfig on auto connect, then given the password typed in the popup.
		/// </summary>
		private SiteConfigFile mCurrentSCF;
		/// <summary>
		/// Popup now in PopupStack; while it is non-null, other popups, toolbar pages and the add
		/// button are ignored, and the back button cancels it.
		/// </summary>
		private PopupViewBase mCurrentPopup;
		/// <summary>
		/// Kept so the hardware back button runs the same cancel handler as the popup's own Cancel
		/// button.
		/// </summary>
		private ActionOnPopupCancel mCurrentPopupCancelAction;
		/// <summary>
		/// Cleared on the first OnAppearing, so auto reconnect is tried once and not every time
		/// pages pop back here.
		/// </summary>
		private Boolean mInitialStart = true;
		private delegate void ActionOnPopupCancel( PopupViewBase parent );
		private delegate void ActionOnPopupOK( PopupViewBase parent );

        public MainPage()
		{
			InitializeComponent();

            EG2List.BackgroundColor = Color.Transparent;
            // The list binds straight to the shared EG2Collection, so manual add and delete below
            // show up by changing that collection.
            EG2List.ItemsSource = ((App)Application.Current).EG2Collection;
            EG2List.RowHeight = 70;
            EG2List.SeparatorVisibility = SeparatorVisibility.None;

            zenraToImage.Source = "logo.png";
            theWatermark.Source = "logo_ilumin.png";
            Title = "CLS Remote";
			((App)Application.Current).ShowDemoConfig(); 

			((App)Application.Current).ConnMgr.OnDisconnected += (string reason) => ConnMgr_OnDisconnected(reason);
			 ((App)Application.Current).ConnMgr.OnConfigListReceived += (ObservableCollection<SiteConfigFile> configs) => ConnMgr_OnConfigListReceived(configs);
			((App)Application.Current).ConnMgr.OnHelloClientReceived_AutoConnect += () => ConnMgr_OnHelloClientReceived_AutoConnect();
			 ((App)Application.Current).ConnMgr.ConnectionManager_ProcessConfigFinished += (bool success) => ConnMgr_ConnectionManager_ProcessConfigFinished(success);
			((App)Application.Current).ConnMgr.OnSocketError += (string error) => ConnMgr_OnSocketError(error); 
        }

        /// <summary>
        /// Takes over only when the AutoReconnect setting is on and the current EG2 has AutoStart,
        /// which OnAppearing sets before its first Connect. It copies ID, file name and password
        /// fields from LastSiteConfig into a new config and goes on to the password check; true
        /// means the auto path was taken.
        /// </summary>
        private Boolean ConnMgr_OnHelloClientReceived_AutoConnect() {

            if ((((App)Application.Current).Config.AutoReconnect.ItemIsActive) && (((App)Application.Current).ConnMgr.CurrentEG2.AutoStart)) {
                 mCurrentSCF = new SiteConfigFile { ID = ((App)Application.Current).LastSiteConfig.ID, FileName = ((App)Application.Current).LastSiteConfig.FileName, PasswordRequired = ((App)Application.Current).LastSiteConfig.PasswordRequired, Password = ((App)Application.Current).LastSiteConfig.Password };

                if (mCurrentSCF != null) {
                    ConfigRequestOrPassword();
                    return true;
                }
            }
            return false;
        }

        private void ConnMgr_OnInfo(string info)
        {
            this.DisplayAlert("Info", info, "OK"); 
        }

        private void ConnMgr_OnSocketError(string error)
        {
            this.DisplayAlert("Warning - Disconnected!", error, "OK");
        }

        protected override async void OnAppearing()
		{
			base.OnAppearing();
            EG2List.SelectedItem = null;

             ((App)Application.Current).ConnMgr.ClearConfigAndDisconnect();
            // Android gets the backdrop through the config helper; other platforms load
            // BackdropImageURI as a file.
            if (Device.RuntimePlatform == "Android") {
                theImage.Source = ((App)Application.Current).Config.GetTheBackDropImageSource();
            } else {
                theImage.Source = ImageSource.FromFile(((App)Application.Current).Config.BackdropImageURI);
            }

            // 90 degrees when RotateImage is on, 0 otherwise, animated over 250 ms.
            theImage.RotateTo(((App)Application.Current).Config.RotateImage.ItemIsActive? 90 : 0, 250);
            // The spinner value is cast directly to Aspect, so it must be a valid Aspect value.
            theImage.Aspect = (Aspect)((App)Application.Current).Config.BackdropImageAspect.CurrentSpinItem;
            theImage.Opacity = ((App)Application.Current).Config.BackdropOpacityValue;

            // Visible only with at least one discovered device and DisplayConfigData on; the
            // DiscoveredEG2Changed message re-applies the same rule.
            DiscoveredLabel.IsVisible = (((App)Application.Current).NumDiscovered() > 0) && ((App)Application.Current).Config.DisplayConfigData.ItemIsActive;

            // The content starts 200 units up at half scale, slides down in 200 ms, then grows to
            // full size in 300 ms; both are awaited before subscribing below.
            if ((Device.RuntimePlatform == "Android") && ((App)Application.Current).Config.PageTransitions.ItemIsActive) {
			    ContentStack.TranslationY = -200.0;
			    Scale = 0.5;
			    await ContentStack.TranslateTo(0, 0, 200, Easing.CubicInOut);
			    await this.ScaleTo(1.0, 300, Easing.CubicInOut);
            }
            
			// Subscribed on every appearance and removed in OnDisappearing, so menu AddEG2
			// messages open the popup only while this page is showing.
			MessagingCenter.Subscribe<EG2>(this, "AddEG2", sender => {
                AddEG2Button_Clicked();
			});

            MessagingCenter.Subscribe<App>(this, "DiscoveredEG2Changed", sender => {
                DiscoveredLabel.IsVisible = (((App)Application.Current).NumDiscovered() > 0) && ((App)Application.Current).Config.DisplayConfigData.ItemIsActive;
            });

            if (mInitialStart) {
                mInitialStart = false;

                // Reconnects only with the setting on, a known last device and config, and neither
                // of them demo; AutoStart lets the hello handler choose the auto path.
                if (((App)Application.Current).Config.AutoReconnect.ItemIsActive && (((App)Application.Current).LastEG2 != null) && (((App)Application.Current).LastSiteConfig != null) && !((App)Application.Current).LastSiteConfig.Demo && (((App)Application.Current).LastEG2.IP != "Demo")) {
                    ((App)Application.Current).LastEG2.AutoStart = true;
                    ((App)Application.Current).ConnMgr.Connect( ((App)Application.Current).LastEG2);
                }
            }
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<EG2>(this, "AddEG2");
            MessagingCenter.Unsubscribe<App>(this, "DiscoveredEG2Changed");
       }

		/// <summary>
		/// Pops to the root on the UI thread, shows the reason, and clears the selection so the
		/// same row can be tapped again.
		/// </summary>
		private void ConnMgr_OnDisconnected(string reason)
		{
			Device.BeginInvokeOnMainThread( async () => {
				await this.Navigation.PopToRootAsync();
			});
			DisplayAlert("Warning - Disconnected!", reason, "OK");
            EG2List.SelectedItem = null;
        }

		/// <summary>
		/// Success pushes the tablet area page when ForceTableModeOnPhone is on, otherwise the
		/// phone one; failure alerts and clears the selection.
		/// </summary>
		private void ConnMgr_ConnectionManager_ProcessConfigFinished(bool success)
		{
			if(success)
			{
				if( ((App)Application.Current).Config.ForceTableModeOnPhone.ItemIsActive ) {
					this.Navigation.PushAsync( new Page_Area_TabletVersion(),  ((App)Application.Current).Config.PageTransitions.ItemIsActive);
				} else {
					this.Navigation.PushAsync( new Page_Areas(), ((App)Application.Current).Config.PageTransitions.ItemIsActive);
				}
			}
			else 
			{
				DisplayAlert("Warning", "Failed", "OK");
				EG2List.SelectedItem = null;
			}
		}

		/// <summary>
		/// Stored passwords are looked up by each config's UniquePasswordKey before choosing. Two
		/// or more configs open the selection page; one goes straight on, and zero gives a null
		/// config and the error alert.
		/// </summary>
		private void ConnMgr_OnConfigListReceived(ObservableCollection<SiteConfigFile> configs)
		{
            foreach (SiteConfigFile scf in configs) {
                scf.Password = ((App)Application.Current).Config.GetStoredPasswordForSite(scf.UniquePasswordKey);
            }

            if (configs.Count > 1) {
                this.Navigation.PushAsync(new Page_ConfigSelection(), ((App)Application.Current).Config.PageTransitions.ItemIsActive);
            } else {

                mCurrentSCF = configs.FirstOrDefault();

                ConfigRequestOrPassword();
            }
		}

		// Either asks for the password or sends the config request
        private async void ConfigRequestOrPassword()
		{
			if (mCurrentSCF == null) {
				await DisplayAlert("Error", "SCF == null!", "OK");
			} else {
                // The popup shows only when the site needs a password and none was stored; a
                // stored one sends the request directly.
                if(mCurrentSCF.PasswordRequired && (mCurrentSCF.Password == null)) { 
				    DisplayPopup(new PasswordEntryPopup(), ProcessPasswordEntry_OnOK, ProcessPasswordEntry_OnCancel );
                } else {
                
                    ((App)Application.Current).ConnMgr.ConfigRequest(mCurrentSCF);
               }
            }
		}

		// Toolbar button stuff
		private void ToolbarItem_AboutClicked(object sender, EventArgs e)
		{
			if (mCurrentPopup != null) { return; }
			((App)Application.Current).PlayClickSound();
            this.Navigation.PushAsync(new Page_About(), ((App)Application.Current).Config.PageTransitions.ItemIsActive);
		}

		private void ToolbarItem_SettingsClicked(object sender, EventArgs e)
		{
			if (mCurrentPopup != null) { return; }
			((App)Application.Current).PlayClickSound();
			this.Navigation.PushAsync(new Page_Settings(), ((App)Application.Current).Config.PageTransitions.ItemIsActive);
		}

        // cross function called by Menu item
        public void AddEG2Button_Clicked()
		{
			if( mCurrentPopup == null) {
				((App)Application.Current).PlayClickSound();
				DisplayPopup(new ManualAddPopup(), ProcessAddManualEG2Action);
			}
		}

		// Password entry 
		private void ProcessPasswordEntry_OnOK(PopupViewBase v) {
			// The password and the save choice are written into mCurrentSCF before the request
			// that the popup was waiting on is sent.
			PasswordEntryPopup pep = (PasswordEntryPopup)v;
            mCurrentSCF.Password = pep.Password;
            mCurrentSCF.SavePasswordOnSuccess = pep.SavePassword;
			((App)Application.Current).ConnMgr.ConfigRequest(mCurrentSCF);
		}
			
		/// <summary>
		/// Cancelling the password aborts the connection instead of leaving it waiting for a config
		/// request.
		/// </summary>
		private void ProcessPasswordEntry_OnCancel(PopupViewBase v) {
			((App)Application.Current).ConnMgr.Abort();
		}

		// This guy is called when user hits OK after entering the info for adding an EG2
		private void ProcessAddManualEG2Action(PopupViewBase v)
		{
			// Only adds when the popup was opened without an EG2 to edit; an IP already among the
			// manual entries is refused with a warning.
			if( ((ManualAddPopup)v).EG2ForEditing == null ) {
				if (((App)Application.Current).FindEG2MatchingIPInManual(((ManualAddPopup)v).IPString) == null) {
					((App)Application.Current).EG2Collection.Add(new EG2(((ManualAddPopup)v).IPString, ((ManualAddPopup)v).NameString, ((ManualAddPopup)v).PasswordString, ((ManualAddPopup)v).Port, false));
				} else {
					DisplayAlert("Warning", "This IP address already exists!", "OK");
				}
			} 
		}
		// Popup stuff
		private async void DisplayPopup(PopupViewBase popup, ActionOnPopupOK OnOKAction, ActionOnPopupCancel OnCancelAction = null)
		{
			// A second popup is dropped unshown, with no handlers attached.
			if (mCurrentPopup != null) { return; }
			mCurrentPopup = popup;
			mCurrentPopupCancelAction = OnCancelAction;

            // Each button runs its action first and then RemovePopup, so the action still reads
            // the popup's fields.
            mCurrentPopup.Popup_CancelClicked += (sender, e) =>
				{
                    OnCancelAction?.Invoke(popup); 
					RemovePopup();
				};

            mCurrentPopup.Popup_OKClicked += (sender, e) =>
				{
					OnOKAction(popup);
					RemovePopup();
				};

			// Disabled and dimmed so no row can be selected while the popup is open.
			EG2List.IsEnabled = false;
			EG2List.Opacity = 0.5;

			PopupStack.Children.Add(mCurrentPopup);
			// The popup starts its own HeightRequest above, at half scale, slides in over 300 ms,
			// then scales up in 200 ms.
			PopupStack.TranslationY = -mCurrentPopup.HeightRequest;
			PopupStack.IsVisible = true;
			PopupStack.Scale = 0.5;

			await PopupStack.TranslateTo(0, 0, 300, Easing.CubicInOut);
			await PopupStack.ScaleTo(1.0, 200, Easing.CubicInOut);
		}

		private async void RemovePopup()
		{
			if (mCurrentPopup == null) { return; }
			// mCurrentPopup is cleared only after this 200 ms slide-out, so new popups stay
			// blocked until it ends.
			await PopupStack.TranslateTo(0, -mCurrentPopup.HeightRequest, 200, Easing.CubicInOut);
			EG2List.IsEnabled = true;
			EG2List.Opacity = 1.0;
			PopupStack.Children.Remove(mCurrentPopup);
			PopupStack.IsVisible = false;
			mCurrentPopup = null;
            EG2List.SelectedItem = null;
		}

        private void OnDiscoveredEG2Selected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing SelectedItem elsewhere raises this again with null, which returns here.
			if (e.SelectedItem == null) { return; }
			// Separator rows cannot connect and are just deselected.
			if( !((EG2)e.SelectedItem).IsManualAddSeperator ){
				((App)Application.Current).PlayClickSound();
				OnSelectEG2((EG2)e.SelectedItem); 
			} else {
				EG2List.SelectedItem = null;           
            }
		}

		// Allow hardware back button to cancel the popup first
		protected override bool OnBackButtonPressed()
		{
			// Runs the cancel action as the Cancel button would and returns true, so the back
			// press does not leave the page.
			if (mCurrentPopup != null) {
				mCurrentPopupCancelAction?.Invoke(mCurrentPopup);
				RemovePopup(); return true;
			} else {
				return base.OnBackButtonPressed();
			}
		}

		private void OnDiscoveredEG2Tapped(object sender, ItemTappedEventArgs e)
		{
		}
		/// <summary>
		/// LastEG2 is saved before connecting, which the next start's auto reconnect uses.
		/// </summary>
		private void OnSelectEG2(EG2 eg2)
		{
            ((App)Application.Current).LastEG2 = eg2;
            // With a socket already open, the connection is aborted instead and the row
            // deselected, so the user must pick again.
            if (((App)Application.Current).ConnMgr.IsSocketConnected()) {
                DisplayAlert("Warning", "Already connected", "OK");
                ((App)Application.Current).ConnMgr.Abort();
                EG2List.SelectedItem = null;
            } else {
                ((App)Application.Current).ConnMgr.Connect(eg2);
            }
        }

		// On edit selection in COntext menu
		public void OnEdit(object sender, EventArgs e)
		{
			((App)Application.Current).PlayClickSound();
			// The menu's CommandParameter carries the row's EG2; discovered devices are read-only.
			var origeg2 = (EG2)(((MenuItem)sender).CommandParameter);
			if (origeg2.Discovered) {
				DisplayAlert("Warning", "Discovered items cannot be modified", "OK");
			} else {
				DisplayPopup(new ManualAddPopup(origeg2), ProcessAddManualEG2Action);
			}
		}

		// On delete selection in context menu
		void OnDelete(object sender, EventArgs e)
		{
			((App)Application.Current).PlayClickSound();
			var mi = ((MenuItem)sender);
			var eg2 = (EG2)mi.CommandParameter;
			// Only manually added devices can be removed from the shared collection.
			if (eg2.Discovered) {
				DisplayAlert("Warning", "Discovered items cannot be deleted", "OK");
			} else {
				((App)Application.Current).EG2Collection.Remove(eg2);
			}
		}

		void OnEG2BindingContextChanged(object sender, EventArgs e)
		{
			var x = (EG2ViewCell)sender;
			// Demo and separator rows lose their context actions, so edit and delete never appear
			// for them.
			if (x.Name == "Demo" || x.IsManualAddSeperator) { x.ContextActions.Clear(); }
		}
	}
}
