/*
 * Provides the native Android row for a SettingsViewCell. It inflates a layout holding a heading,
 * an info line, a toggle, a button and a spinner, and shows just one of the three controls
 * according to SettingsMode. User input flows back into the Forms cell: the toggle sets ItemState,
 * and the button or a spinner choice runs the cell's Command with "ButtonPressed". UpdateCell
 * rebinds the row to another Forms cell when the renderer reuses it.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using evbeRo.Views;
using System;

namespace evbeRo.Droid.Renderer
{
    class SettingsAndroidViewCell : LinearLayout, Xamarin.Forms.INativeElementView
    {
        /// <summary>
        /// Replaced by UpdateCell, and read by the handlers only when an event fires.
        /// </summary>
        public SettingsViewCell NativeCell { get; private set; }
        /// <summary>
        /// Lets Xamarin.Forms map this native view back to its Forms cell.
        /// </summary>
        public Xamarin.Forms.Element Element { get { return NativeCell; } }


        public TextView HeadingTextView { get; set; }
        public TextView IndicatorTextView { get; set; }
        public ToggleButton OnOffButton { get; set; }
        public Button TheButton { get; set; }
        public Spinner TheSpinner {get; set;}

        public SettingsAndroidViewCell(Context context, SettingsViewCell cell) : base(context)
        {
            NativeCell = cell;

            // The context must be an Activity to reach its LayoutInflater. The view is inflated
            // without a parent and attached by AddView below.
            View v = (context as Android.App.Activity).LayoutInflater.Inflate(Resource.Layout.SettingsViewCell, null);
            HeadingTextView = v.FindViewById<TextView>(Resource.Id.NameText);
            IndicatorTextView = v.FindViewById<TextView>(Resource.Id.InfoText);
            OnOffButton = v.FindViewById<ToggleButton>(Resource.Id.OnOffButton);
            TheButton = v.FindViewById<Button>(Resource.Id.BUTTON);
            TheSpinner = v.FindViewById<Spinner>(Resource.Id.SPINNER);
            // Handlers are attached once here, so a recycled row keeps them and acts on the
            // NativeCell it shows now.
            TheSpinner.ItemSelected += TheSpinner_ItemSelected;
            TheButton.Click += TheButton_Click;
            OnOffButton.Click += OnOffButton_Click;
            Click += SettingsAndroidViewCell_Click;
            // Fills in the controls before the inflated view is attached.
            UpdateCell(NativeCell);
            AddView(v);
        }

        private void TheSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            
            // With an ArrayAdapter, the item id equals the position, so the position is stored as
            // the current item.
            NativeCell.CurrentSpinItem = (int)e.Id;
            NativeCell.Command.Execute("ButtonPressed");
        }

        private void TheButton_Click(object sender, EventArgs e)
        {
            NativeCell.Command.Execute("ButtonPressed");
        }
        /// <summary>
        /// Tapping anywhere on the row flips the toggle and stores the new state, the same effect
        /// as tapping the toggle itself.
        /// </summary>
        private void SettingsAndroidViewCell_Click(object sender, EventArgs e)
        {
            OnOffButton.Checked = !OnOffButton.Checked;
            NativeCell.ItemState = OnOffButton.Checked;
        }
        private void OnOffButton_Click(object sender, EventArgs e)
        {
            // By the time Click fires, the ToggleButton has already flipped Checked, so the new
            // state is what gets stored.
            NativeCell.ItemState = OnOffButton.Checked;
        }
        public void UpdateCell(SettingsViewCell cell)
        {
            NativeCell = cell;
            HeadingTextView.Text = cell.Name;
            IndicatorTextView.Text = cell.Info;
            OnOffButton.Checked = cell.ItemState;
            TheButton.Text = cell.ButtonName;

            // When SpinItems is null, the spinner keeps whatever adapter and selection it already
            // had, which on a reused row belong to the previous cell.
            if (cell.SpinItems != null)
            {
                UpdateSpinItems(cell.SpinItems);
                UpdateCurrentSpinItem(cell.CurrentSpinItem);
            }
            UpdateState(cell.SettingsMode);
        }
        public void UpdateSpinItems(string[] items)
        {
            if(items != null)
            {
                try
                {
                    // Tries the app's own spinner item layout first; if building the adapter
                    // throws, it falls back to the platform's simple spinner item.
                    ArrayAdapter<string> adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.SPINNER_TEXTVIEWS, items);
                    TheSpinner.Adapter = adapter;
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    ArrayAdapter<string> adapter = new ArrayAdapter<string>(this.Context, Android.Resource.Layout.SimpleSpinnerItem, items);
                    TheSpinner.Adapter = adapter;
                }
  
            }
        }
        public void UpdateCurrentSpinItem(int current)
        {
            try
            {
                // Selection is skipped until an adapter is set; an exception from SetSelection is
                // logged.
                if(TheSpinner.Adapter != null)
                {
                    TheSpinner.SetSelection(current);
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.ToString());
            }
            
        }
        /// <summary>
        /// A mode other than these three leaves the controls' visibility as it was.
        /// </summary>
        public void UpdateState(SettingsViewModel.SETTINGS_MODE mode)
        {
            switch(mode)
            {
                case SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_TOGGLE:
                    OnOffButton.Visibility = ViewStates.Visible;
                    TheButton.Visibility = ViewStates.Gone;
                    TheSpinner.Visibility = ViewStates.Gone;
                    break;
                case SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_BUTTON:
                    OnOffButton.Visibility = ViewStates.Gone;
                    TheButton.Visibility = ViewStates.Visible;
                    TheSpinner.Visibility = ViewStates.Gone;
                    break;
                case SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_SPIN:
                    OnOffButton.Visibility = ViewStates.Gone;
                    TheButton.Visibility = ViewStates.Gone;
                    TheSpinner.Visibility = ViewStates.Visible;
                    break;
            }
        }
    }
}
