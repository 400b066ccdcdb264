/*
 * Builds a scene-editor page that lists every Area item of the connection manager's current
 * configuration and shows the chosen area's scenes and channels. The area to show is restored from
 * the items' ItemIsSelected flags, falling back to the first area. Tapping an area or a scene
 * button goes through ProcessSelection, which rebinds the lists, updates local levels and sends
 * the matching requests over the connection. The CurrentArea setter keeps the selection flags
 * shared with the configuration in step.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;

using evbeRo.Items;
using evbeRo.Views;

namespace evbeRo
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class Page_SceneEditor : ContentPage
	{
        /// <summary>
        /// Written only through the CurrentArea setter, so the selection flags on the configuration
        /// items match it.
        /// </summary>
        VirtualArea mCurrentArea = null;

        public Page_SceneEditor()
		{
			InitializeComponent ();

            ObservableCollection<DisplayItem> areaList = new ObservableCollection<DisplayItem>();
            DisplayItem selArea = null;

            foreach (DisplayItem spot in ((App)App.Current).ConnMgr.CurrentConfig.Items)
            {
                if (spot.DisplayType == DisplayItemType.Area)
                {
                    // The CurrentArea setter writes this flag on the configuration items, so the
                    // area chosen on an earlier visit comes back selected here.
                    if (spot.ItemIsSelected)
                    {
                        selArea = spot;
                    }

                    areaList.Add(spot);
                }
            }

            AreaList.ItemsSource = areaList;

            if (selArea == null)
            {
                selArea = areaList.FirstOrDefault();
            }

            if (selArea != null)
            {
                ProcessSelection(selArea);
            }

            AreaList.ScrollTo(selArea, ScrollToPosition.MakeVisible, false);

            theImage.Source = ImageSource.FromFile(((App)App.Current).Config.BackdropImageURI);
            theImage.Aspect = (Aspect)((App)App.Current).Config.BackdropImageAspect.CurrentSpinItem;
            theImage.Opacity = ((App)App.Current).Config.BackdropOpacityValue;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Runs only on Android with page transitions on: slides the content in from the right
            // edge, then grows the page from half to full size, one animation after the other.
            if (Device.RuntimePlatform == "Android" && ((App)App.Current).Config.PageTransitions.ItemIsActive)
            {
                ContentGrid.TranslationX = this.Width;
                this.Scale = 0.5;

                await ContentGrid.TranslateTo(0, 0, 400, Easing.CubicInOut);
                await this.ScaleTo(1, 400, Easing.CubicInOut);
            }
        }

        void OnAreaItemTapped(System.Object sender, ItemTappedEventArgs e)
        {
            ProcessSelection((DisplayItem)e.Item);
            // Clears the row highlight; the chosen area is tracked through ItemIsSelected instead.
            AreaList.SelectedItem = null;
        }

        void OnAreaItemSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
        }

        void OnSceneItemTapped(System.Object sender, ItemTappedEventArgs e)
        {
            ProcessSelection((DisplayItem)e.Item);
            SceneList.SelectedItem = null;
        }

        void OnSceneItemSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
        }

        VirtualArea CurrentArea
        {
            get
            {
                return mCurrentArea;
            }

            set
            {
                mCurrentArea = value;

                // Clears the flag on every item, buttons included, so at most the new area stays
                // marked; a null value leaves none marked.
                foreach (DisplayItem spot in ((App)App.Current).ConnMgr.CurrentConfig.Items)
                {
                    spot.ItemIsSelected = false;
                }

                if (mCurrentArea != null)
                {
                    mCurrentArea.ItemIsSelected = true;
                }
            }
        }

        void ProcessSelection(DisplayItem item)
        {
            ((App)App.Current).PlayClickSound();
            switch (item.DisplayType)
            {
                case DisplayItemType.Area:
                    CurrentArea = (VirtualArea)item;
                    SceneList.ItemsSource = CurrentArea.DisplayItems;
                    ChannelList.ItemsSource = CurrentArea.Channels;
                    // Shows levels from the locally known current scene first, then asks the
                    // connection to monitor the area and report its current scene and levels.
                    CurrentArea.RefreshChannelLevelsFromCurrentScene();
                    ((App)App.Current).ConnMgr.SendPacket_MonitorAreaChannels(CurrentArea.Number);
                    ((App)App.Current).ConnMgr.RequestCurrentSceneAndChannelLevels(CurrentArea);
                    break;

                case DisplayItemType.Button:
                    DisplayButton button = (DisplayButton)item;
                    // A button without a scene still sends its action messages below.
                    if (button.Scene != null)
                    {
                        button.Scene.MakeCurrentScene();
                        button.Scene.Area.RefreshChannelLevelsFromCurrentScene();
                    }
                    ((App)App.Current).ConnMgr.SendButtonActionMessages(button);
                    break;
            }
        }

        /// <summary>
        /// Saves the channel levels of the area currently shown.
        /// </summary>
        void OnChannelSaveClicked(System.Object sender, EventArgs e)
        {
            ((App)App.Current).ConnMgr.SendPacket_SaveChannelLevels(CurrentArea);
            ((App)App.Current).PlayClickSound();
        }
    }
}
