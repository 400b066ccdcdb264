/*
 * Builds a settings list from option items held in the shared app config and shows a backdrop
 * image whose source, aspect, opacity and rotation follow those options. The constructor fills the
 * list once, in display order, and applies the current image settings. OnAppearing subscribes page
 * handlers to the shared config items, and OnDisappearing removes the same handlers before
 * committing the config and refreshing app state. Because the config items outlive the page, each
 * subscription must stay paired with its removal. The image buttons change the stored image path
 * and then reapply the display settings.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using evbeRo.Items;
using evbeRo.Views;
using evbeRo.Interface;




namespace evbeRo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_Settings : ContentPage
	{

		/// <summary>
		/// Row order in the list is the order items are added here, because this collection is
		/// bound directly as the list's ItemsSource.
		/// </summary>
		private ObservableCollection<SettingsViewModel> mSettings =  new ObservableCollection<SettingsViewModel>();




		public Page_Settings ()
		{
			InitializeComponent ();


			SetImageSource();

			// Active rotation turns the image 90 degrees over 250 ms, and inactive returns it to
			// 0. The same choice is repeated wherever the image is refreshed.
			if(((App)Application.Current).Config.RotateImage.ItemIsActive)
			{
				theImage.RotateTo(90.0, 250);
			}
			else
			{
				theImage.RotateTo(0.0, 250);
			}

			// The spinner's current index is cast straight to the Aspect enum, so the spinner's
			// entries must follow the enum's order.
			theImage.Aspect = (Aspect)((App)Application.Current).Config.BackdropImageAspect.CurrentSpinItem;
			theImage.Opacity = ((App)Application.Current).Config.BackdropOpacityValue;
			mSettings.Add (((App)Application.Current).Config.BackdropImageAspect);
			mSettings.Add (((App)Application.Current).Config.BackdropImageOpacity);
			mSettings.Add (((App)Application.Current).Config.RotateImage);


			// This button row exists only in the page, not in the config. Its handler is an inline
			// delegate on a local instance, so nothing unsubscribes it.
			SettingsViewModel clearPasswordsModel = new SettingsViewModel ("Password Management", "Clear all saved passwords");
			clearPasswordsModel.ButtonName = "Clear";
			clearPasswordsModel.SettingsMode = SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_BUTTON;
			clearPasswordsModel.OnSettingsEvent += delegate(string e) {
				((App)Application.Current).PlayClickSound();
				((App)Application.Current).Config.ClearStoredPasswords();
			};


			theWatermark.Source = "logo_privevo.png";

			mSettings.Add (clearPasswordsModel);
			mSettings.Add (((App)Application.Current).Config.DisplayConfigData);
			mSettings.Add (((App)Application.Current).Config.ShowDemoSite);
			mSettings.Add (((App)Application.Current).Config.AutoReconnect);
			mSettings.Add (((App)Application.Current).Config.AudioFeedback);
			// Haptic rows appear only when the device reports haptic support, and the intensity
			// row appears only on Android. OnAppearing still subscribes HapticFeedback and
			// HapticInstensity even when their rows are not listed.
			if(((App)Application.Current).HapticsAndSound.HapticsSupported())
			{
				mSettings.Add (((App)Application.Current).Config.HapticFeedback);
				if(Device.RuntimePlatform == Device.Android)
				{
					mSettings.Add (((App)Application.Current).Config.HapticInstensity);
				}
			}
			mSettings.Add (((App)Application.Current).Config.PageTransitions);
			mSettings.Add(((App)Application.Current).Config.ForceTableModeOnPhone);


			if(Device.RuntimePlatform == Device.iOS)
			{
				// On iOS the row height is fixed at 70 and the list is made transparent.
				ItemsList.RowHeight = 70;
				ItemsList.BackgroundColor = Color.Transparent;
			}

			ItemsList.ItemsSource = mSettings;





		}


		protected override async void OnAppearing ()
		{
			base.OnAppearing ();


			((App)Application.Current).Config.BackdropImageAspect.OnSettingsEvent += BackdropImageAspect_OnSettingsEvent;
			((App)Application.Current).Config.BackdropImageOpacity.OnSettingsEvent += BackdropImageOpacity_OnSettingsEvent;


			((App)Application.Current).Config.HapticInstensity.OnSettingsEvent += HapticInstensity_OnSettingsEvent;

			((App)Application.Current).Config.DisplayConfigData.OnItemClicked += Settings_OnItemClicked;
			((App)Application.Current).Config.ShowDemoSite.OnItemClicked += Settings_OnItemClicked;
			((App)Application.Current).Config.AutoReconnect.OnItemClicked += Settings_OnItemClicked;
			((App)Application.Current).Config.AudioFeedback.OnItemClicked += Settings_OnItemClicked;
			((App)Application.Current).Config.HapticFeedback.OnItemClicked += Settings_OnItemClicked;
			((App)Application.Current).Config.PageTransitions.OnItemClicked += Settings_OnItemClicked;
			((App)Application.Current).Config.ForceTableModeOnPhone.OnItemClicked += Settings_OnItemClicked;
			((App)Application.Current).Config.RotateImage.OnItemClicked +=RotateImage_OnItemClicked;



			// The Android entrance animation starts the list 200 units higher and the page at half
			// size. Because the calls are awaited in turn, the list slides for 300 ms and then the
			// page grows for 300 ms.
			if (Device.RuntimePlatform == Device.Android && ((App)Application.Current).Config.PageTransitions.ItemIsActive == true) 
			{
				ItemsList.TranslationY = -200;
				Scale = 0.5;
				await ItemsList.TranslateTo (0, 0, 300, Easing.CubicInOut);
				await this.ScaleTo (1, 300, Easing.CubicInOut);
			}
		}



		void Settings_OnItemClicked (object sender, EventArgs e)
		{
			((App)Application.Current).PlayClickSound();
		}


		/// <summary>
		/// The source is set again before rotating, so a changed image picks up the current
		/// orientation.
		/// </summary>
		void RotateImage_OnItemClicked (object sender, EventArgs e)
		{
			((App)Application.Current).PlayClickSound();

			SetImageSource();

			if(((App)Application.Current).Config.RotateImage.ItemIsActive)
			{
				theImage.RotateTo(90.0, 250);
			}
			else
			{
				theImage.RotateTo(0.0, 250);
			}
		}


		void SetImageSource()
		{
			// Android takes a ready-made ImageSource from the config, and other platforms load the
			// stored path as a file.
			if (Device.RuntimePlatform == Device.Android) {
				theImage.Source = ((App)Application.Current).Config.GetTheBackDropImageSource ();
			} 
			else 
			{
				theImage.Source = ImageSource.FromFile (((App)Application.Current).Config.BackdropImageURI);
			}
		}





		void HapticInstensity_OnSettingsEvent (string description)
		{
			((App)Application.Current).PlayClickSound();
		}




		void BackdropImageOpacity_OnSettingsEvent (string description)
		{
			// This runs when the opacity setting raises its event and copies the new value onto
			// the image.
			theImage.Opacity = ((App)Application.Current).Config.BackdropOpacityValue;
		}



		void BackdropImageAspect_OnSettingsEvent (string description)
		{
			theImage.Aspect = (Aspect)((App)Application.Current).Config.BackdropImageAspect.CurrentSpinItem;
		}




		/// <summary>
		/// Without these removals, each visit would add another set of handlers to the long-lived
		/// config items, so clicks would play repeated sounds. The config is committed only after
		/// the handlers are detached.
		/// </summary>
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();


			((App)Application.Current).Config.BackdropImageAspect.OnSettingsEvent -= BackdropImageAspect_OnSettingsEvent;
			((App)Application.Current).Config.BackdropImageOpacity.OnSettingsEvent -= BackdropImageOpacity_OnSettingsEvent;


			((App)Application.Current).Config.HapticInstensity.OnSettingsEvent -= HapticInstensity_OnSettingsEvent;

			((App)Application.Current).Config.DisplayConfigData.OnItemClicked -= Settings_OnItemClicked;
			((App)Application.Current).Config.ShowDemoSite.OnItemClicked -= Settings_OnItemClicked;
			((App)Application.Current).Config.AutoReconnect.OnItemClicked -= Settings_OnItemClicked;
			((App)Application.Current).Config.AudioFeedback.OnItemClicked -= Settings_OnItemClicked;
			((App)Application.Current).Config.HapticFeedback.OnItemClicked -= Settings_OnItemClicked;
			((App)Application.Current).Config.PageTransitions.OnItemClicked -= Settings_OnItemClicked;
			((App)Application.Current).Config.ForceTableModeOnPhone.OnItemClicked -= Settings_OnItemClicked;
			((App)Application.Current).Config.RotateImage.OnItemClicked -=RotateImage_OnItemClicked;


			((App)Application.Current).Config.Commit ();
			((App)Application.Current).UpdateEG2ListsConfigVisible ();
			((App)Application.Current).ShowDemoConfig ();

		}




		/// <summary>
		/// Whatever the album picker returns is stored as the backdrop path before the source,
		/// aspect, opacity and rotation are reapplied. The click sound plays only after the
		/// rotation finishes.
		/// </summary>
		async void OnOpenImageClicked(object sender, EventArgs e)
		{
			AppSettings config = ((App)Application.Current).Config;

			string uri = await DependencyService.Get<IAccessAlbum> ().GetImageURIAsync ();
			config.BackdropImageURI = uri;


			SetImageSource();
			theImage.Aspect = (Aspect)((App)Application.Current).Config.BackdropImageAspect.CurrentSpinItem;
			theImage.Opacity = ((App)Application.Current).Config.BackdropOpacityValue;

			if(((App)Application.Current).Config.RotateImage.ItemIsActive)
			{
				await theImage.RotateTo(90.0, 250);
			}
			else
			{
				await theImage.RotateTo(0.0, 250);
			}

			((App)Application.Current).PlayClickSound();

		}



		void OnClearImageClicked(object sender, EventArgs e)
		{
			((App)Application.Current).Config.BackdropImageURI = "";
			// The stored path is emptied and the source is set to null, so the image disappears at
			// once rather than on the next refresh.
			theImage.Source = null;
			((App)Application.Current).PlayClickSound();
		}




		//Reset the network state and disconnect from a config
		void NetworkResetClicked (object sender, EventArgs e)
		{
			((App)Application.Current).ReapplyUDPSocketEventHandlers(true);
			((App)Application.Current).ReapplyUDPSocketEventHandlers(false);
			((App)Application.Current).ConnMgr.ClearConfigAndDisconnect();
		}


	}

}
