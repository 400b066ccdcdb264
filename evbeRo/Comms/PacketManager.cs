/*
 * Collects raw stream bytes and splits them into packets, each a 16-byte big-endian header of ID,
 * payload length, flags and checksum followed by the payload. Callers append with AddFromStream,
 * then call GetNextPacket until it returns false with a null packet, since one read may hold
 * several packets or only part of one. Encrypted payloads are Blowfish-decrypted before
 * ChecksumData runs over them and the result is compared with the header checksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using evbeRo.Util;

using Xamarin.Forms;


namespace evbeRo.Comms
{
    public class PacketManager
    {
        #region Addresses
        /// <summary>
        /// Unconsumed bytes in arrival order; index 0 is read as the start of the next header, and
        /// GetNextPacket removes exactly header plus payload.
        /// </summary>
        private List<byte> mBuffStore = new List<byte>();
        #endregion;

        #region Constructors
        public PacketManager()
        {

        }
        #endregion

        #region public methods
        public void AddFromStream(List<byte> buffer)
        {
            mBuffStore.AddRange(buffer);
        }
        public void AddFromStream(byte[] buffer)
        {
            mBuffStore.AddRange(buffer);
        }

        /// <summary>
        /// Rotates the running value left one bit and adds each byte, wrapping on overflow.
        /// Example: the seed 0x78234953 has its top bit clear, so a first byte 0x01 gives
        /// 0xF04692A6 + 1 = 0xF04692A7.
        /// </summary>
        public static uint ChecksumData(byte[] Data, int Offset, int Length)
        {
            uint Checksum = 0x78234953;

            for (int i = Offset; i < (Offset + Length); i++)
            {
                if ((Checksum & 0x80000000) != 0)
                {
                    Checksum <<= 1;
                    Checksum |= 1;
                    Checksum += (uint)Data[i];
                }
                else
                {
                    Checksum <<= 1;
                    Checksum += (uint)Data[i];
                }
            }

            return Checksum;
        }

        /// <summary>
        /// Returns false without consuming anything while the header or the full payload is not yet
        /// buffered. Once complete, the packet is removed and assigned even when the checksum
        /// fails, so false with a non-null packet means a corrupt packet was dropped. Any
        /// exception, such as a length too large to allocate, also gives false.
        /// </summary>
        public bool GetNextPacket(out Packet packet)
        {
            packet = null;
            try
            {
                if (mBuffStore.Count() >= 4 * 4)
                {
                    // We have a packet header
                    uint PacketID = NetworkToHostOrderUInt32(mBuffStore, 0);
                    uint PacketLength = NetworkToHostOrderUInt32(mBuffStore, 4);
                    uint PacketFlags = NetworkToHostOrderUInt32(mBuffStore, 8);
                    uint Checksum = NetworkToHostOrderUInt32(mBuffStore, 12);

                    if ((long)mBuffStore.Count >= 4 * 4 + (long)PacketLength) // have entire packet
                    {
                        byte[] PacketData = new byte[PacketLength];
                        mBuffStore.CopyTo(4 * 4, PacketData, 0, (int)PacketLength);

                        if(( PacketFlags & ConnectionUtils.PACKETFLAGS_ENCRYPTED ) != 0)
                        { 
                            Blowfish b = new Blowfish("BLOWFISH_KEY_PLACEHOLDER");
                            b.DecryptDataInPlace( PacketData );
                        }

                        packet = new Packet(PacketID, PacketLength, PacketData);
                        // The checksum covers the payload after decryption, not the bytes as
                        // received.
                        uint work_sum = PacketManager.ChecksumData( PacketData, 0, (int)PacketLength );
                        mBuffStore.RemoveRange(0, (int)PacketLength + 16);
                        return work_sum == Checksum;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        public static uint NetworkToHostOrderUInt32(List<byte> Bytes, int offset)
        {
            uint retVal = 0;
            // On a little-endian host the bytes are read as big-endian: 00 00 01 02 gives
            // 0x00000102, or 258.
            if (BitConverter.IsLittleEndian)
            {
                retVal = (uint)(
                    Bytes[offset + 3] | Bytes[offset + 2] << 8 | Bytes[offset + 1] << 16 | Bytes[offset + 0] << 24
                    );
            }
            else
            {
                retVal = (uint)(
                    Bytes[offset + 0] | Bytes[offset + 1] << 8 | Bytes[offset + 2] << 16 | Bytes[offset + 3] << 24
                    );
            }
            return retVal;
        }

        public static uint NetworkToHostOrderUInt32(byte[] Bytes, int offset)
        {
            uint retVal = 0;
            if (BitConverter.IsLittleEndian)
            {
                retVal = (uint)(
                    Bytes[offset + 3] | Bytes[offset + 2] << 8 | Bytes[offset + 1] << 16 | Bytes[offset + 0] << 24
                    );
            }
            else
            {
                retVal = (uint)(
                    Bytes[offset + 0] | Bytes[offset + 1] << 8 | Bytes[offset + 2] << 16 | Bytes[offset + 3] << 24
                    );
            }
            return retVal;
        }

        public static ushort NetworkToHostOrderUInt16(byte[] Bytes, int offset)
        {
            ushort retVal = 0;
            if (BitConverter.IsLittleEndian)
            {
                retVal = (ushort)(Bytes[offset + 1] | Bytes[offset + 0] << 8);
            }
            else
            {
                retVal = (ushort)(Bytes[offset + 0] | Bytes[offset + 1] << 8);
            }
            return retVal;
        }

        /// <summary>
        /// Convert.ToByte throws OverflowException for characters above U+00FF.
        /// </summary>
        public bool IsCharacterInBuffer(char c)
        {
            return mBuffStore.Exists(x => x == Convert.ToByte(c));
        }

        public void ClearBuffer()
        {
            mBuffStore.Clear();
        }
        #endregion
    }
}
