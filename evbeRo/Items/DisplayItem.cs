/*
 * Defines two bindable model types for list and scene data. DisplayItem holds a row's display
 * state and sends its command parameter to an overridable handler. Its virtual getters give
 * default image, colour and margin values. VirtualScene keeps a level for each channel, returns
 * zero for channels never set and raises a change notification on every write. A scene can also
 * make itself its area's current scene.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Windows.Input;
using System.ComponentModel;

namespace evbeRo.Items
{
    public class DisplayItem: INotifyPropertyChanged
    {

        #region << Properties >>

        public ICommand OnViewCommand { get; set; }
        protected string mImageName = "arrow_right.png";
        protected string mName = "";
        protected string mInfoText = "";

        public DisplayItemType DisplayType { get; set; }

        #endregion

        #region << Constructors >>

        protected DisplayItem(DisplayItemType type)
        {
            DisplayType = type;
            // The parameter is cast to string, so the binding must supply a string or null; any
            // other type throws InvalidCastException when the command runs.
            OnViewCommand = new Command(id =>
            {
                ProcessItemCommand((string)id);
            });

            // mItemIsActive already starts false, so this assignment changes nothing and raises no
            // event.
            ItemIsSelected = false;
        }

        #endregion



        #region << Methods >>

        /// <summary>
        /// The base version ignores the parameter; subclasses override it to react to the command.
        /// </summary>
        protected virtual void ProcessItemCommand(string p)
        {

        }

        public DisplayItem Parent { get; set; }

        public virtual string LockImage
        {
            get { return ""; }
        }

        private bool mItemIsActive;
        public bool ItemIsSelected
        {
            get
            {
                return mItemIsActive;
            }
            set
            {
                // The event fires only on a real change, whereas RaiseLowerVisible below fires on
                // every assignment, even an equal one.
                if (mItemIsActive != value)
                {
                    mItemIsActive = value;
                    OnPropertyChanged("ItemIsSelected");
                }
            }
        }

        public virtual bool InfoTextVisible
        {
            get
            {
                // The setting is read live from the app configuration, so Application.Current must
                // be an App or the cast throws. A change there raises no PropertyChanged for this
                // property.
                return ((App)Application.Current).Config.DisplayConfigData.ItemIsActive;
            }
        }


        public bool TransparentBackground { get; set; }

        public virtual bool ItemIsSectionHeading { get; set; }

        public virtual string ImageName
        {
            get
            {
                return this.mImageName;
            }
        }

        public virtual string CellColor
        {
            get
            {
                return "#3F3F3F";
            }
        }

        public virtual Thickness ItemCellMargin
        {
            get
            {
                return new Thickness(20, 0, 20, 3);
            }
        }

        #endregion

        #region << Events >>

        public event PropertyChangedEventHandler PropertyChanged;
        // Create the OnPropertyChanged method to raise the event
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region << Raise/Lower >>

        protected bool mRaiseLowerVisible = false;
        public bool RaiseLowerVisible
        {
            get { return mRaiseLowerVisible; }
            set
            {
                mRaiseLowerVisible = value;
                OnPropertyChanged("RaiseLowerVisible");
            }
        }

        #endregion
        #region << Properties >>

        /// <summary>
        /// The Name and InfoText setters raise no notification, so views bound to them do not
        /// refresh when they change.
        /// </summary>
        public virtual string Name
        {
            get { return this.mName; }
            set { this.mName = value; }
        }

        public virtual string InfoText
        {
            get { return this.mInfoText; }
            set { this.mInfoText = value; }
        }



        #endregion
    }

    public class VirtualScene : BaseActionType, INotifyPropertyChanged
    {
        private byte mNumber = 255;
        /// <summary>
        /// Holds only the channels that SetLevel has written, kept in channel order.
        /// </summary>
        private SortedDictionary<uint, byte> mLevels = new SortedDictionary<uint, byte>();

        public VirtualScene()
        {
        }

        public VirtualArea Area { get; set; }

        public void MakeCurrentScene()
        {
            // A NullReferenceException is thrown if Area has not been assigned.
            this.Area.CurrentScene = this;
        }

        public byte Number
        {
            get { return mNumber; }
            set { mNumber = value; }
        }
        public byte GetLevel(uint channel)
        {
            byte l;
            // A channel that was never set reads as 0, e.g. GetLevel(7) before any SetLevel(7, …)
            // returns 0.
            if (mLevels.TryGetValue(channel, out l))
            {
                return l;
            }
            return 0;
        }
        public void SetLevel(uint channel, byte level)
        {
            byte l;
            // The existing entry is overwritten or a new one is added. Either way
            // "CurrentSceneLevel" is raised, even when the level is unchanged.
            if (mLevels.TryGetValue(channel, out l))
            {
                mLevels[channel] = level;
            }
            else
            {
                mLevels.Add(channel, level);
            }
            this.OnPropertyChanged("CurrentSceneLevel");
        }

        #region << Events >>

        /// <summary>
        /// Because VirtualScene lists INotifyPropertyChanged itself, handlers attached through that
        /// interface or a VirtualScene reference receive this event rather than any inherited one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        // Create the OnPropertyChanged method to raise the event
        public new void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
