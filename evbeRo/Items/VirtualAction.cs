/*
 * Wraps one action payload (a sequence, scene or CAN message), chosen by the constructor that
 * runs. The same object is exposed as CurrentAction, and the other two accessors return null.
 */
namespace evbeRo.Items
{
	public class VirtualAction
	{
		/// <summary>
		/// Starts at 70 until set.
		/// </summary>
		private int mFade = 70;

		public VirtualAction(Sequence val)
		{
			mSequence = val;
			CurrentAction = mSequence;
		}

		public VirtualAction(VirtualScene val)
		{
			mScene = val;
			CurrentAction = mScene;
		}

		public VirtualAction(CANMessage val)
		{
			mMessage = val;
			CurrentAction = mMessage;
		}

		public int Fade
		{
			get{ return mFade;}
			set{ mFade = value;}
		}

		private readonly Sequence mSequence;
		public Sequence Sequence {get{ return mSequence; }}

		private readonly VirtualScene mScene;
		public VirtualScene Scene { get { return mScene; } }

		private readonly CANMessage mMessage;
		public CANMessage Message { get { return mMessage; } }

		/// <summary>
		/// Lets callers handle the payload as BaseActionType without checking which of the three
		/// accessors is set.
		/// </summary>
		public BaseActionType CurrentAction { get; private set; }
	}
}
