/*
 * Extends DisplayItem into a settings row model whose setters raise the notifications the settings
 * cell binds to. It surfaces two events: OnItemClicked when ItemIsActive really changes, and
 * OnSettingsEvent when the base command delivers "ButtonPressed".
 */
using System;
using evbeRo.Items;

namespace evbeRo.Views
{
    /// <summary>
    /// One row of the settings list: a toggle, a button or a spinner, bound to a SettingsViewCell.
    /// </summary>
    public class SettingsViewModel : DisplayItem
    {
        public enum SETTINGS_MODE
        {
            SETTINGS_MODE_TOGGLE,
            SETTINGS_MODE_BUTTON,
            SETTINGS_MODE_SPIN
        }

        public delegate void SettingsEvent(string description);

        public event SettingsEvent OnSettingsEvent;

        public event EventHandler OnItemClicked;

        private bool mItemIsActive;
        private int mCurrentSpinItem;
        private SETTINGS_MODE mSettingsMode = SETTINGS_MODE.SETTINGS_MODE_TOGGLE;
        private string[] mSpinItems;
        private string mButtonName = "";

        /// <summary>
        /// Registers as DisplayItemType.Button; name and info go straight into the base fields, so
        /// no change notification is raised.
        /// </summary>
        public SettingsViewModel(string name, string infoText) : base(DisplayItemType.Button)
        {
            mName = name;
            mInfoText = infoText;
        }

        public bool ItemIsActive
        {
            get { return mItemIsActive; }
            set
            {
                // Assigning the current value raises neither PropertyChanged nor OnItemClicked. On
                // a change, the notification is sent before the click event.
                if (mItemIsActive != value)
                {
                    mItemIsActive = value;
                    OnPropertyChanged("ItemIsActive");
                    OnItemClicked?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int CurrentSpinItem
        {
            get { return mCurrentSpinItem; }
            set
            {
                // Unlike ItemIsActive, this and the following setters notify on every assignment,
                // even an equal one.
                mCurrentSpinItem = value;
                OnPropertyChanged("CurrentSpinItem");
            }
        }

        public SETTINGS_MODE SettingsMode
        {
            get { return mSettingsMode; }
            set
            {
                mSettingsMode = value;
                OnPropertyChanged("SettingsMode");
            }
        }

        public string[] SpinItems
        {
            get { return mSpinItems; }
            set
            {
                mSpinItems = value;
                OnPropertyChanged("SpinItems");
            }
        }

        public string ButtonName
        {
            get { return mButtonName; }
            set
            {
                mButtonName = value;
                OnPropertyChanged("ButtonName");
            }
        }

        protected override void ProcessItemCommand(string p)
        {
            // Other parameters, including null, are ignored; the event receives the string
            // "ButtonPressed" itself.
            if (p == "ButtonPressed")
            {
                OnSettingsEvent?.Invoke(p);
            }
        }
    }
}
