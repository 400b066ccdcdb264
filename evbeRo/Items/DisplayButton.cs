/*
 * Models a list button that holds up to two actions. It derives its icon, lock icon, summary text
 * and fade label from those actions and its password state. On phones the lock state is folded
 * into ImageName, while other idioms show it through LockImage. Raise and Lower commands act only
 * when Action1 holds a scene, and send a level step for that scene through the app's connection
 * manager.
 */
using Xamarin.Forms;

namespace evbeRo.Items
{
	public class DisplayButton : DisplayItem
	{
		private VirtualAction mAction1;
		private VirtualAction mAction2;
		private bool mSaveAllowed;
		private bool mActivatePasswordKnown;
		/// <summary>
		/// Defaults to true; VirtualArea copies it into RaiseLowerVisible for the selected scene's
		/// button.
		/// </summary>
		private bool mRaiseLowerAllowed = true;
		public DisplayButton():base(DisplayItemType.Button)
		{
			mImageName = "";
		}

		public VirtualAction Action1 
		{
			get{ return mAction1;}
			set{ mAction1 = value;}
		}

		public VirtualAction Action2
		{
			get{ return mAction2;}
			set{ mAction2 = value;}
		}

		public bool CanSave 
		{
			get { return mSaveAllowed; }
			set { mSaveAllowed = value; }
		}

		public bool CanRaiseLower 
		{
			get { return mRaiseLowerAllowed; }
			set { mRaiseLowerAllowed = value; }
		}

		public int Fade { get; set; }
		public string ActivatePassword { get; set; }

		/// <summary>
		/// Empty on phones and when no password is set; otherwise an open or closed padlock,
		/// depending on ActivatePasswordKnown.
		/// </summary>
		public override string LockImage 
		{
			get
			{
				if (Device.Idiom == TargetIdiom.Phone)
					return "";
				
				if (ActivatePassword != null)
				{
					if (mActivatePasswordKnown)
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


		/// <summary>
		/// A sequence in either action overrides the base image. On phones the password state picks
		/// between locked, unlocked and plain variants, and a phone button with no password and no
		/// sequence shows no image.
		/// </summary>
		public override string ImageName 
		{
			get
			{
				if(Device.Idiom == TargetIdiom.Phone)
				{
					if (ActivatePassword != null)
					{
						if (mActivatePasswordKnown)
						{
							if ((Action1 != null && Action1.Sequence != null) || (Action2 != null && Action2.Sequence != null))
								return "sequence_unlocked.png";
							else
								return "unlock.png";
						}
						else
						{
							if ((Action1 != null && Action1.Sequence != null) || (Action2 != null && Action2.Sequence != null))
								return "sequence_locked.png";
							else
								return "lock.png";
						}
					}
                    else if ((Action1 != null && Action1.Sequence != null) || (Action2 != null && Action2.Sequence != null))
                        return "sequence.png";
                    else
                        return "";
				}

				if ((Action1 != null && Action1.Sequence != null) || (Action2 != null && Action2.Sequence != null))
					return "sequence.png";
				
				return base.ImageName;
			}
		}

		public bool ActivatePasswordKnown 
		{
			get { return mActivatePasswordKnown; }
			set 
			{ 
				mActivatePasswordKnown = value;
				// Notifies only the property that the current idiom uses to show lock state.
				if(Device.Idiom == TargetIdiom.Phone)
					OnPropertyChanged ("ImageName");
				else
					OnPropertyChanged ("LockImage");
			}
		}

		/// <summary>
		/// When Action1 holds a scene the result is like "[A2, S5], Fade: 3.5 s", plus any Action2
		/// sequence. Otherwise it joins the sequences of both actions with a comma, or is empty if
		/// there are none.
		/// </summary>
		public override string InfoText 
		{
			get
			{
				if (Action1 != null)
				{
					if (Action1.Scene != null)
					{
						string res = "[A" + Action1.Scene.Area.Number.ToString () + ", S" + Action1.Scene.Number.ToString () + "], Fade: " + FadeString;

						if (Action2 != null && Action2.Sequence != null)
						{
							res += ", " + Action2.Sequence.ToString ();
						}
						return res;
					}
				}

				string seqRes = "";
				if (Action1 != null && Action1.Sequence != null)
				{
					seqRes += Action1.Sequence.ToString ();
				}
				if (Action2 != null && Action2.Sequence != null)
				{
					if (seqRes != "")
						seqRes += ", ";
					seqRes += Action2.Sequence.ToString ();
				}
				return seqRes;
			}
			set { base.InfoText = value; }
		}

		protected override void ProcessItemCommand (string p)
		{
			if (p == "Lower" || p == "Raise") 
			{
				if (Action1 != null && Action1.Scene != null)
				{
					((App)Application.Current).ConnMgr.SendMessage_IncrementLevel (Action1.Scene, p == "Raise");
					((App)Application.Current).PlayClickSound();
				}
			}
		}

		public VirtualScene Scene
		{
			get 
			{
				if (Action1 != null && Action1.Scene != null)
				{
					return Action1.Scene;
				}
				return null;
			}
		}


		/// <summary>
		/// Fade is decoded in four ranges: up to 49 in 20 ms steps, 50–139 in 0.1 s steps from 1 s,
		/// 140–189 in 1 s steps from 10 s, and above that in minutes from 1 min. For example, 75
		/// gives 3500 ms, shown as "3.5 s", and 192 gives 180000 ms, shown as "3 mn".
		/// </summary>
		public string FadeString 
		{
			get
			{
				string res = "";
				long fadeTime = 0;
				if (Fade <= 49)
				{
					fadeTime = 20 * (long)Fade;
				}
				else if (Fade <= 139)
				{
					fadeTime = 1000 + 100 * (long)(Fade - 50);
				}
				else if(Fade <= 189)
				{
					fadeTime = 10000 + 1000 * (long)(Fade - 140);
				}
				else
				{
					fadeTime = 60000 + 60000 * (long)(Fade - 190);
				}

				if (Fade <= 49)
				{
					res = string.Format ("{0} Ms", fadeTime);
				}
				else if (Fade <= 139)
				{
					res = string.Format ("{0}.{1} s", fadeTime / 1000, (fadeTime % 1000) / 100);
				}
				else if(Fade <= 189)
				{
					res = string.Format ("{0} s", fadeTime / 1000);
				}
				else
				{
					res = string.Format ("{0} mn", fadeTime / 60000);
				}
				return res;
			}
		}
	}
}
