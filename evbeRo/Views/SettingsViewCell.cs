/*
 * Declares the bindable properties of a settings row and builds no view of its own; the values are
 * only stored on the cell for whatever renders it, with the selection and toggle state able to
 * flow back to the bound source.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace evbeRo.Views
{
    /// <summary>
    /// Row of the settings list. The platform's renderer draws it from these properties: a toggle
    /// bound to ItemState, a button or a spinner that run Command with "ButtonPressed".
    /// </summary>
    public class SettingsViewCell : ViewCell
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(SettingsViewCell), "");
        public static readonly BindableProperty InfoProperty = BindableProperty.Create("Info", typeof(string), typeof(SettingsViewCell), "");
        /// <summary>
        /// Defaults to the toggle mode, the same as SettingsViewModel's own default, so the cell
        /// and its model start in the same mode.
        /// </summary>
        public static readonly BindableProperty SettingsModeProperty = BindableProperty.Create("SettingsMode", typeof(SettingsViewModel.SETTINGS_MODE), typeof(SettingsViewCell), SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_TOGGLE);
        public static readonly BindableProperty ButtonNameProperty = BindableProperty.Create("ButtonName", typeof(string), typeof(SettingsViewCell), "");
        /// <summary>
        /// Null by default; anything reading it before a binding supplies an array must handle
        /// null.
        /// </summary>
        public static readonly BindableProperty SpinItemsProperty = BindableProperty.Create("SpinItems", typeof(string[]), typeof(SettingsViewCell), null);
        /// <summary>
        /// TwoWay, so a selection changed on the cell is written back to the bound source; a
        /// SettingsViewModel source then raises its CurrentSpinItem notification.
        /// </summary>
        public static readonly BindableProperty CurrentSpinItemProperty = BindableProperty.Create("CurrentSpinItem", typeof(int), typeof(SettingsViewCell), 0, BindingMode.TwoWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(SettingsViewCell), null);
        /// <summary>
        /// Also TwoWay, so toggling the cell updates the bound source as well as reading from it.
        /// </summary>
        public static readonly BindableProperty ItemStateProperty = BindableProperty.Create("ItemState", typeof(bool), typeof(SettingsViewCell), false, BindingMode.TwoWay);

        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public string Info { get { return (string)GetValue(InfoProperty); } set { SetValue(InfoProperty, value); } }
        public SettingsViewModel.SETTINGS_MODE SettingsMode { get { return (SettingsViewModel.SETTINGS_MODE)GetValue(SettingsModeProperty); } set { SetValue(SettingsModeProperty, value); } }
        public string ButtonName { get { return (string)GetValue(ButtonNameProperty); } set { SetValue(ButtonNameProperty, value); } }
        public string[] SpinItems { get { return (string[])GetValue(SpinItemsProperty); } set { SetValue(SpinItemsProperty, value); } }
        public int CurrentSpinItem { get { return (int)GetValue(CurrentSpinItemProperty); } set { SetValue(CurrentSpinItemProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public bool ItemState { get { return (bool)GetValue(ItemStateProperty); } set { SetValue(ItemStateProperty, value); } }
    }
}
