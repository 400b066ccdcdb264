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
    /// <summary>
    /// Bridges SettingsViewCell to SettingsAndroidViewCell and keeps the native row in step with
    /// property changes.
    /// </summary>
    public class SettingsViewCellRenderer : ViewCellRenderer
    {
        /// <summary>
        /// Only the last row handed out is kept, so every property change below updates that row
        /// whatever cell sent it.
        /// </summary>
        SettingsAndroidViewCell cell;
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Android.Content.Context context)
        {
            var formsCell = (SettingsViewCell)item;
            // A recycled native row arrives as convertView; any other view type gives null and a
            // fresh row.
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
            // On reuse the old cell's handler was removed first, so one Forms cell never adds a
            // second handler through the same row.
            formsCell.PropertyChanged += NativeCell_PropertyChanged;
            cell.UpdateCell(formsCell);
            return cell;
        }
        /// <summary>
        /// Maps each bindable property to one control update; unrecognised property names do
        /// nothing.
        /// </summary>
        private void NativeCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Exceptions from the update are swallowed, so a failed update leaves the control
            // showing its old value.
            try
            {
                var ProperTie = (SettingsViewCell)sender;
                if (e.PropertyName == evbeRo.Views.SettingsViewCell.NameProperty.PropertyName)
                {
                    cell.HeadingTextView.Text = ProperTie.Name;
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.InfoProperty.PropertyName)
                {
                    cell.IndicatorTextView.Text = ProperTie.Info;
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.SettingsModeProperty.PropertyName)
                {
                    cell.UpdateState(((SettingsViewCell)sender).SettingsMode);
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.ButtonNameProperty.PropertyName)
                {
                    cell.TheButton.Text = ProperTie.ButtonName;
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.ItemStateProperty.PropertyName)
                {
                    cell.OnOffButton.Checked = ProperTie.ItemState;
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.SpinItemsProperty.PropertyName)
                {
                    cell.UpdateSpinItems(ProperTie.SpinItems);
                }
                else if (e.PropertyName == evbeRo.Views.SettingsViewCell.CurrentSpinItemProperty.PropertyName)
                {
                    cell.UpdateCurrentSpinItem(ProperTie.CurrentSpinItem);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
