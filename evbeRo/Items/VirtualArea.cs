/*
 * Models an area that holds display items, channels and its access, edit and save password state.
 * Scenes are found through the buttons in DisplayItems. A button's scene counts as local only when
 * its area number equals this area's Number, and the non-local queries return the rest. Setting
 * CurrentScene selects the matching local button, refreshes every channel's scene-level binding,
 * and asks the loaded configuration to highlight the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace evbeRo.Items
{
	public class VirtualArea:DisplayItem
	{
		/// <summary>
		/// Starts at 65535 until a number is assigned.
		/// </summary>
		private uint mNumber = UInt16.MaxValue;
		private bool mEditAllowed = true;
		private readonly ObservableCollection<DisplayItem> mDisplayItems = new ObservableCollection<DisplayItem>();
		private readonly ObservableCollection<DisplayItem> mChannels = new ObservableCollection<DisplayItem>();
		private VirtualScene mCurrentScene;
		private bool mAccessPasswordKnown;
		private bool mEditPasswordKnown;
		private bool mSavePasswordKnown;

		public VirtualArea():base(DisplayItemType.Area)
		{
		}

		public uint Number
		{
			get{ return mNumber;}
			set{ mNumber = value;}
		}

		public override string InfoText 
		{
			get
			{
				return "[A" + mNumber.ToString () + "]";
			}
		}

		/// <summary>
		/// Copies each channel's stored level for the current scene into its live level through
		/// SetChannelLevel, which notifies without sending a packet. Non-channel entries are
		/// skipped.
		/// </summary>
		public void RefreshChannelLevelsFromCurrentScene()
		{
			foreach(var ch in Channels)
			{
				if(ch.DisplayType == DisplayItemType.Channel)
				{
					var chan = (VirtualChannel)ch;
					chan.SetChannelLevel (chan.CurrentSceneLevel);
				}
			}
		}




		public bool EditAllowed
		{
			get { return mEditAllowed; }
			set { mEditAllowed = value; }
		}

		public ObservableCollection<DisplayItem> DisplayItems { get { return mDisplayItems; } }

		/// <summary>
		/// Scenes reached from this area's buttons that belong to another area; the query is
		/// re-evaluated on each enumeration.
		/// </summary>
		public IEnumerable<VirtualScene> AllNonLocalScenes{get{return DisplayItems.Where(a=>a is DisplayButton && ((DisplayButton)a).Scene != null && ((DisplayButton)a).Scene.Area.Number != Number).Select(a=>((DisplayButton)a).Scene);}}

		/// <summary>
		/// Same filter narrowed to area c_Area; passing this area's own Number yields nothing.
		/// </summary>
		public IEnumerable<VirtualScene> GetAllNonLocalScenesForArea(ushort c_Area)
		{
			return DisplayItems.Where(a=>a is DisplayButton && ((DisplayButton)a).Scene != null && ((DisplayButton)a).Scene.Area.Number != Number && ((DisplayButton)a).Scene.Area.Number == c_Area).Select(a=>((DisplayButton)a).Scene);
		}

		public VirtualScene CurrentScene
		{
			get{ return mCurrentScene;}
			// A null value leaves button selection unchanged but still raises the notifications
			// below.
			set
			{
				mCurrentScene = value;
				if (mCurrentScene != null)
				{
					foreach (var b in DisplayItems)
					{
						if (b.DisplayType == DisplayItemType.Button)
						{
							var button = (DisplayButton)b;
							// Buttons whose scene belongs to another area are left untouched.
							if (button.Scene != null && button.Scene.Area.Number == Number)
							{
								if (button.Scene.Number == mCurrentScene.Number)
								{
									b.RaiseLowerVisible = button.CanRaiseLower;
									b.ItemIsSelected = true;
								}
								else
								{									
									b.RaiseLowerVisible = false;
									b.ItemIsSelected = false;
								}
							}
						}
					}
				}
				OnPropertyChanged ("CurrentScene");
				OnPropertyChanged ("IsSelected");
                foreach (var ch in Channels)
                {
                    if (ch.DisplayType == DisplayItemType.Channel)
                    {
                        ch.OnPropertyChanged("CurrentSceneLevel");
                    }
                }
                // Runs only when both a configuration is loaded and a scene is set.
                if(((App)Application.Current).ConnMgr.CurrentConfig != null && mCurrentScene != null)
                    ((App)Application.Current).ConnMgr.CurrentConfig.HighlightCurrentSceneInMainTier(mCurrentScene);
			}
		}

		/// <summary>
		/// Returns the first local button scene with this number, or null.
		/// </summary>
		public VirtualScene FindScene(byte c_Scene)
		{
			foreach (var b in DisplayItems)
			{
				if (b.DisplayType == DisplayItemType.Button)
				{
					var button = (DisplayButton)b;
					if (button.Scene != null && button.Scene.Number == c_Scene && button.Scene.Area.Number == Number)
					{
						return button.Scene;
					}
				}
			}
			return null;
		}

		public ObservableCollection<DisplayItem> Channels { get { return mChannels; } }
		/// <summary>
		/// Returns null when no channel entry has that number.
		/// </summary>
		public VirtualChannel FindChannel(UInt32 number)
		{
			return Channels.Where (d => d.DisplayType == DisplayItemType.Channel && ((VirtualChannel)d).Number == number).FirstOrDefault () as VirtualChannel;
		}

		public string AccessPassword { get; set;}
		public bool AccessPasswordKnown { 
			get { return mAccessPasswordKnown; } 
			set 
			{ 
				mAccessPasswordKnown = value;
				if(Device.Idiom == TargetIdiom.Phone)
					OnPropertyChanged ("ImageName");
				else
					OnPropertyChanged ("LockImage");
			}
		}

		/// <summary>
		/// Non-phone idioms show the arrow; on phones an access password replaces it with a
		/// padlock.
		/// </summary>
		public override string ImageName
		{
			get
			{
				if(Device.Idiom == TargetIdiom.Phone)
				{
					if (AccessPassword != null)
					{
						if (AccessPasswordKnown)
						{
							return "unlock.png";
						}
						else
						{
							return "lock.png";
						}
					}
					return "arrow_right.png";
				}
				return "arrow_right.png";
			}
		}
		public string EditPassword { get; set;}
		public bool EditPasswordKnown { get { return mEditPasswordKnown; } set { mEditPasswordKnown = value; } }
		public string SavePassword { get; set;}
		public bool SavePasswordKnown { get { return mSavePasswordKnown; } set { mSavePasswordKnown = value; } }

		public override string LockImage 
		{
			get
			{
				if (Device.Idiom == TargetIdiom.Phone)
					return "";

				if (AccessPassword != null)
				{
					if (mAccessPasswordKnown)
						return "unlock.png";
					else
						return "lock.png";
				}
				else
				{
					return "";
				}
			}
		}
	}
}
