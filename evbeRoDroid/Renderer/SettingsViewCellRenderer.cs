/*
 * Renders every SettingsViewCell as a SettingsAndroidViewCell, reusing Android's convertView when
 * it is already one. The renderer subscribes to PropertyChanged on each Forms cell it renders and
 * copies each changed bindable property onto the matching native control. The field cell refers to
 * the row most recently handed out.
 */
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using evbeRo.Droid.Renderer;
using evbeRo.Views;
using System;
using static Android.Views.View;
using System.ComponentModel;
using Xamarin.Forms.Internals;
using Android.Graphics;

[assembly: ExportRenderer(typeof(SettingsViewCell), typeof(SettingsViewCellRenderer))]




namespace evbeRo.Droid.Renderer
{
    public class SettingsViewCellRenderer : ViewCellRenderer
    {
        /// <summary>
        /// The last row handed out; a property change below updates it only while it still shows
        /// the cell that sent the change.
        /// </summary>
        SettingsAndroidViewCell cell;
        /// <summary>
        /// On reuse, the handler is taken off the Forms cell the row showed before, then the row is
        /// rebound with UpdateCell.
        /// </summary>
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Android.Content.Context context)
        {
            var formsCell = (SettingsViewCell)item;
            // A convertView of any other type, or null, gives null here, so a new row is built.
            cell = convertView as SettingsAndroidViewCell;

            if (cell == null)
            {
                //new cell
                cell = new SettingsAndroidViewCell(context, formsCell);
            }
            else
            {
                //reused cell
                cell.NativeCell.PropertyChanged -= NativeCell_PropertyChanged;
            }
            // The handler is removed first, so a Forms cell rendered again never holds it twice.
            formsCell.PropertyChanged -= NativeCell_PropertyChanged;
            formsCell.PropertyChanged += NativeCell_PropertyChanged;
            cell.UpdateCell(formsCell);
            return cell;
        }
        /// <summary>
        /// For example, row A shows cell X, then a later call hands out row B for cell Y. A change
        /// from X then finds cell.NativeCell is Y and returns. Properties not listed below are
        /// ignored, and any exception is swallowed.
        /// </summary>
        private void NativeCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var settingsCell = (SettingsViewCell)sender;
                if (cell.NativeCell != settingsCell)
                {
                    return;
                }
                // Matches on the bindable properties' names, so each change updates just the one
                // control it affects.
                if (e.PropertyName == evbeRo.Views.SettingsViewCell.NameProperty.PropertyName)
                {
                    cell.HeadingTextView.Text = settingsCell.Name;
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.InfoProperty.PropertyName)
                {
                    cell.IndicatorTextView.Text = settingsCell.Info;
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.SettingsModeProperty.PropertyName)
                {
                    cell.UpdateState(settingsCell.SettingsMode);
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.ButtonNameProperty.PropertyName)
                {
                    cell.TheButton.Text = settingsCell.ButtonName;
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.ItemStateProperty.PropertyName)
                {
                    cell.OnOffButton.Checked = settingsCell.ItemState;
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.SpinItemsProperty.PropertyName)
                {
                    cell.UpdateSpinItems(settingsCell.SpinItems);
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.CurrentSpinItemProperty.PropertyName)
                {
                    cell.UpdateCurrentSpinItem(settingsCell.CurrentSpinItem);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
