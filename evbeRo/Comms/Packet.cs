/*
 * Read-only holder for one packet built by PacketManager.GetNextPacket: the header ID, the payload
 * length excluding the 16-byte header, and the payload bytes, already decrypted when the encrypted
 * flag was set.
 */
namespace evbeRo.Comms
{
    public class Packet
    {
        #region Private Members
        private uint mID;
        private uint mPacketLength;
        private byte[] mData;
        #endregion

        public Packet(uint id, uint packetLength, byte[] data)
        {
            mID = id;
            mPacketLength = packetLength;
            mData = data;
        }

        public uint ID
        {
            get
            {
                return mID;
            }
        }
        public uint PacketLength
        {
            get
            {
                return mPacketLength;
            }
        }
        public byte[] Data
        {
            get
            {
                return mData;
            }
        }
    }
}
