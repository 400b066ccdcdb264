/*
 * An action carrying a CAN ID, a DLC value and a fixed eight-byte payload.
 */
namespace evbeRo.Items
{
	public class CANMessage:BaseActionType
	{
		public int ID { get; set; }
		private readonly byte[] mData = new byte[8];
		public byte[] Data { get { return mData; } }
		public int DLC { get; set; }

		public void AddDataByte(int byteNumber, byte data)
		{
			// Indices above 7 are silently ignored, so the buffer never grows.
			if(byteNumber > 7)
				return;
			mData [byteNumber] = data;
		}
	}
}
