/*
 * Models one channel of an area with two levels: the level stored in the area's current scene, and
 * the live level that is displayed and sent through the connection manager.
 */
using System;
using Xamarin.Forms;

namespace evbeRo.Items
{
	public class VirtualChannel:DisplayItem
	{
		/// <summary>
		/// Starts at 65535 until assigned.
		/// </summary>
		private int mNumber = UInt16.MaxValue;
		private byte mCurrentChannelLevel;
		private bool mDimmable = true;
		private bool mEnabled = true;

		public VirtualChannel()
			:base(DisplayItemType.Channel)
		{
		}

		protected override void ProcessItemCommand (string p)
		{
			((App)Application.Current).PlayClickSound ();
			base.ProcessItemCommand (p);
		}

		public VirtualArea Area { get; set; }
		public int Number 
		{ 
			get {return mNumber;}
			set{ mNumber = value;}
		}

		public bool Dimmable
		{
			get { return mDimmable; }
			set { mDimmable = value; }
		}

		public bool ChannelIsEnabled
		{
			get { return mEnabled; }
			set
			{
				mEnabled = value; 
				OnPropertyChanged ("ChannelIsEnabled");
			}
		}
		/// <summary>
		/// Requires Area to be set. With no current scene the getter returns 0 and the setter does
		/// nothing, and an unchanged value raises no notification.
		/// </summary>
		public byte CurrentSceneLevel
		{
			get
			{
				if (Area.CurrentScene == null)
					return 0;
				return Area.CurrentScene.GetLevel((uint)Number);
			}
			set
			{
				if(Area.CurrentScene != null)
				{
					if (Area.CurrentScene.GetLevel ((uint)Number) != value)
					{
						Area.CurrentScene.SetLevel ((uint)Number, value);
						OnPropertyChanged ("CurrentSceneLevel");
					}
				}
			}
		}

		/// <summary>
		/// Updates the live level and notifies bindings without sending a packet, unlike the
		/// CurrentChannelLevel setter.
		/// </summary>
		public void SetChannelLevel(byte value)
		{
			mCurrentChannelLevel = value;
			OnPropertyChanged ("CurrentChannelLevel");
		}

		public byte CurrentChannelLevel 
		{
			get
			{
				return mCurrentChannelLevel;
			}
			// Sends a packet only on change and raises no change notice itself.
			set
			{
				if (mCurrentChannelLevel != value) 
				{
					mCurrentChannelLevel = value;
					((App)Application.Current).ConnMgr.SendPacket_SetChannelLevel (Area.Number, (UInt32)Number, value);
				}
				
			}
		}
	}
}
