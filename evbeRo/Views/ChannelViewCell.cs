/*
 * Builds a channel row in code and keeps its controls and the bound SceneLevel in step both ways.
 * A bound level change reaches the slider and switch through OnSceneLevelChanged. User input goes
 * through OnUserLevel, which writes SceneLevel and runs Command only when the level really
 * differs; that guard also stops the control updates from echoing back as user input.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace evbeRo.Views
{
    /// <summary>
    /// Row of a channel list: the channel's name and its level control, a slider (0-255) for a
    /// dimmable channel and an on/off switch otherwise. A level the user sets is written back to
    /// SceneLevel and runs Command.
    /// </summary>
    public class ChannelViewCell : ViewCell
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(ChannelViewCell), "");
        public static readonly BindableProperty ItemIsSectionHeadingProperty = BindableProperty.Create("ItemIsSectionHeading", typeof(bool), typeof(ChannelViewCell), false, propertyChanged: OnLookChanged);
        public static readonly BindableProperty DimmableProperty = BindableProperty.Create("Dimmable", typeof(bool), typeof(ChannelViewCell), true, propertyChanged: OnLookChanged);
        public static readonly BindableProperty ChannelIsEnabledProperty = BindableProperty.Create("ChannelIsEnabled", typeof(bool), typeof(ChannelViewCell), true);
        /// <summary>
        /// TwoWay, so a level the user sets is pushed back to the bound source as well as into the
        /// controls.
        /// </summary>
        public static readonly BindableProperty SceneLevelProperty = BindableProperty.Create("SceneLevel", typeof(byte), typeof(ChannelViewCell), (byte)0, BindingMode.TwoWay, propertyChanged: OnSceneLevelChanged);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(ChannelViewCell), null);

        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public bool ItemIsSectionHeading { get { return (bool)GetValue(ItemIsSectionHeadingProperty); } set { SetValue(ItemIsSectionHeadingProperty, value); } }
        public bool Dimmable { get { return (bool)GetValue(DimmableProperty); } set { SetValue(DimmableProperty, value); } }
        public bool ChannelIsEnabled { get { return (bool)GetValue(ChannelIsEnabledProperty); } set { SetValue(ChannelIsEnabledProperty, value); } }
        public byte SceneLevel { get { return (byte)GetValue(SceneLevelProperty); } set { SetValue(SceneLevelProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }

        private Label mNameLabel;
        private Slider mLevelSlider;
        private Switch mOnOffSwitch;

        public ChannelViewCell()
        {
            mNameLabel = new Label { TextColor = Color.White, FontSize = 16, HorizontalOptions = LayoutOptions.StartAndExpand };
            mNameLabel.SetBinding(Label.TextProperty, new Binding("Name", source: this));
            mLevelSlider = new Slider { Minimum = 0, Maximum = 255, WidthRequest = 200 };
            mLevelSlider.SetBinding(VisualElement.IsEnabledProperty, new Binding("ChannelIsEnabled", source: this));
            // The slider spans 0-255, so the rounded value fits a byte; e.g. a drag to 200.4 gives
            // 200.
            mLevelSlider.ValueChanged += (s, e) => OnUserLevel((byte)Math.Round(e.NewValue));
            // Hidden at first to match the defaults (Dimmable true, not a heading), because
            // OnLookChanged runs only when one of those properties changes value.
            mOnOffSwitch = new Switch { IsVisible = false };
            mOnOffSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("ChannelIsEnabled", source: this));
            mOnOffSwitch.Toggled += (s, e) =>
            {
                // Toggles made by OnSceneLevelChanged already agree with SceneLevel and are
                // ignored. A user toggle sets 255 for on and 0 for off; e.g. level 40 toggled off
                // becomes 0.
                if (e.Value != (SceneLevel > 0))
                {
                    OnUserLevel(e.Value ? (byte)255 : (byte)0);
                }
            };
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 10, 5),
                Children = { mNameLabel, mLevelSlider, mOnOffSwitch }
            };
        }

        private void OnUserLevel(byte level)
        {
            // The level is stored before Command runs, so the cell already holds it when the
            // command executes. Storing it also snaps the slider to the whole number and fires
            // ValueChanged again, which this check then ignores.
            if (level != SceneLevel)
            {
                SceneLevel = level;
                Command?.Execute(null);
            }
        }

        private static void OnSceneLevelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChannelViewCell cell = (ChannelViewCell)bindable;
            // These assignments fire the controls' change events, which reach OnUserLevel with the
            // level just set and stop there.
            cell.mLevelSlider.Value = (byte)newValue;
            cell.mOnOffSwitch.IsToggled = (byte)newValue > 0;
        }

        private static void OnLookChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChannelViewCell cell = (ChannelViewCell)bindable;
            // Reads both current properties instead of newValue, so either change gives the same
            // look: a heading is bold with no control, otherwise a dimmable channel shows the
            // slider and any other the switch.
            cell.mNameLabel.FontAttributes = cell.ItemIsSectionHeading ? FontAttributes.Bold : FontAttributes.None;
            cell.mLevelSlider.IsVisible = cell.Dimmable && !cell.ItemIsSectionHeading;
            cell.mOnOffSwitch.IsVisible = !cell.Dimmable && !cell.ItemIsSectionHeading;
        }
    }
}
