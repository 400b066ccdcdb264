/*
 * Shows the connection manager's list of site config files over a backdrop styled from the app
 * config, and sends a config request for the row the user selects. A selection goes from
 * OnConfigSelected to ProcessItemTapped. If the file needs a password and has none, a sliding
 * password popup comes first, and its OK handler stores the entry on the file before making the
 * request. mPasswordEntry is non-null exactly while that popup is open, and the back button relies
 * on this.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using evbeRo.Util;
using evbeRo.Views;

namespace evbeRo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_ConfigSelection : ContentPage
	{
		/// <summary>
		/// Set by ShowPasswordPopup and set back to null only at the end of RemovePopup, after the
		/// slide-out animation.
		/// </summary>
		PasswordEntryPopup mPasswordEntry = null;
		SiteConfigFile mCurrentSCF = null;
		
		public Page_ConfigSelection()
		{
			InitializeComponent();

			if (Device.RuntimePlatform == Device.Android)
					theImage.Source = ((App)Application.Current).Config.GetTheBackDropImageSource();
			else
					theImage.Source = ImageSource.FromFile(((App)Application.Current).Config.BackdropImageURI);

			theImage.RotateTo(((App)Application.Current).Config.RotateImage.ItemIsActive ? 90 : 0, 250);
			theImage.Aspect = (Aspect)((App)Application.Current).Config.BackdropImageAspect.CurrentSpinItem;
			theImage.Opacity = ((App)Application.Current).Config.BackdropOpacityValue;

			theWatermark.Source = "logo_privevo.png";

			if (Device.RuntimePlatform == Device.iOS)
			{
				ConfigList.SeparatorVisibility = SeparatorVisibility.None;
				ConfigList.RowHeight = 70;
				ConfigList.BackgroundColor = Color.Transparent;
			}

			ConfigList.ItemsSource = ((App)Application.Current).ConnMgr.ConfigFiles;
		}
		
		void HandlePasswordOK(SiteConfigFile item, bool savePassword, string enteredPassword)
		{
			// This reads the values from the popup instead of the parameters. It works because the
			// OK lambda calls this before RemovePopup clears mPasswordEntry.
			mCurrentSCF.Password = mPasswordEntry.Password;
			mCurrentSCF.SavePasswordOnSuccess = mPasswordEntry.SavePassword;

			((App)Application.Current).ConnMgr.ConfigRequest(mCurrentSCF);
		}

		async void ShowPasswordPopup(SiteConfigFile item, ProcessPasswordSuccessAction action)
		{
			mPasswordEntry = new PasswordEntryPopup();
			mPasswordEntry.Popup_OKClicked += (s, e) => { action(item, mPasswordEntry.SavePassword, mPasswordEntry.Password); RemovePopup(); };
			mPasswordEntry.Popup_CancelClicked += (s, e) => { RemovePopup(); };

			if (mPasswordEntry == null)
				return;

			// The list is disabled and dimmed so no other config can be picked while the popup is
			// showing.
			ConfigList.IsEnabled = false;
			ConfigList.Opacity = 0.5;

			PopupStack.Children.Add(mPasswordEntry);

			// The stack starts one popup height above its resting place, so the 300 ms translation
			// slides it down into view.
			PopupStack.TranslationY = -mPasswordEntry.HeightRequest;
			PopupStack.IsVisible = true;
			await PopupStack.TranslateTo(0, 0, 300, Easing.CubicInOut);

			mPasswordEntry.OnShow();
		}

		async void RemovePopup()
		{			
			if (mPasswordEntry == null)
				return;
			
			await PopupStack.TranslateTo(0, -mPasswordEntry.HeightRequest, 300, Easing.CubicInOut);
			
			PopupStack.Children.Remove(mPasswordEntry);

			ConfigList.IsEnabled = true;
			ConfigList.Opacity = 1;

			PopupStack.IsVisible = false;
			mPasswordEntry = null;

			// Clearing the selection raises SelectedItemChanged with null, which OnConfigSelected
			// ignores. This lets the same row be selected again.
			ConfigList.SelectedItem = null;
		}

		void OnConfigTapped(object sender, ItemTappedEventArgs e)
		{
		}

		async void ProcessItemTapped(SiteConfigFile scf)
		{
			((App)Application.Current).PlayClickSound();
			
			mCurrentSCF = scf;
			
			// Only a null password triggers the popup, so an empty string counts as already
			// entered.
			if (mCurrentSCF.PasswordRequired && mCurrentSCF.Password == null)
			{
				ShowPasswordPopup(mCurrentSCF, HandlePasswordOK);
			}
			else
			{
				await Task.Delay(300);
				((App)Application.Current).ConnMgr.ConfigRequest(mCurrentSCF);
			}
		}
		
		void OnConfigSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null)
				return;
			
			ProcessItemTapped((SiteConfigFile)e.SelectedItem);
		}
		
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Coming back to this page resets the selection and drops the connection manager's
			// current config.
			ConfigList.SelectedItem = null;
			((App)Application.Current).ConnMgr.ClearCurrentConfig();
			
			// Page transitions
			if (Device.RuntimePlatform == Device.Android && ((App)Application.Current).Config.PageTransitions.ItemIsActive)
			{
				ConfigStack.TranslationY = -400;
				Scale = 0.5;
				
				await ConfigStack.TranslateTo(0, 0, 300, Easing.CubicInOut);
				await this.ScaleTo(1.0, 400, Easing.CubicInOut);
			}
		}
		
		protected override bool OnBackButtonPressed()
		{			
			// While the popup is open, Back closes it instead of leaving the page, and returning
			// true consumes the press.
			if (mPasswordEntry != null)
			{
				RemovePopup();
				return true;
			}
			
			return base.OnBackButtonPressed();
		}

		delegate void ProcessPasswordSuccessAction(SiteConfigFile item, bool savePassword, string enteredPassword);
	}
}
