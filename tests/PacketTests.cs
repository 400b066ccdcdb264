using System;
using evbeRo.Comms;
using evbeRo.Util;
using Xunit;

namespace evbeRo.Tests
{
    /// <summary>
    /// The framing the app and the controller share: ID, length, flags, checksum, data.
    /// </summary>
    public class PacketTests
    {
        private static byte[] Frame(uint id, byte[] data, bool encrypted)
        {
            byte[] packet = new byte[16 + data.Length];
            Array.Copy(ConnectionUtils.ToNetworkOrder(BitConverter.GetBytes(id)), 0, packet, 0, 4);
            Array.Copy(ConnectionUtils.ToNetworkOrder(BitConverter.GetBytes((uint)data.Length)), 0, packet, 4, 4);
            Array.Copy(ConnectionUtils.ToNetworkOrder(BitConverter.GetBytes((uint)(encrypted ? 1 : 0))), 0, packet, 8, 4);
            Array.Copy(ConnectionUtils.ToNetworkOrder(BitConverter.GetBytes(ConnectionUtils.ChecksumData(data, 0, data.Length))), 0, packet, 12, 4);
            byte[] body = (byte[])data.Clone();
            if (encrypted)
            {
                new Blowfish("BLOWFISH_KEY_PLACEHOLDER").EncryptDataInPlace(body);
            }
            Array.Copy(body, 0, packet, 16, body.Length);
            return packet;
        }

        [Fact]
        public void PacketManagerReadsBackEncryptedAndPlainPackets()
        {
            byte[] data = { 0, 0, 0, 13, 0, 0, 0, 1, 0, 0, 0, 2, 70 };
            var pm = new PacketManager();
            byte[] first = Frame(0xFFF1000A, data, true);
            pm.AddFromStream(first[..10]);
            Packet packet;
            Assert.False(pm.GetNextPacket(out packet));
            pm.AddFromStream(first[10..]);
            pm.AddFromStream(Frame(0x100005, new byte[0], false));

            Assert.True(pm.GetNextPacket(out packet));
            Assert.Equal(0xFFF1000Au, packet.ID);
            Assert.Equal(data, packet.Data);
            Assert.True(pm.GetNextPacket(out packet));
            Assert.Equal(0x100005u, packet.ID);
            Assert.False(pm.GetNextPacket(out packet));
        }

        [Fact]
        public void ABadChecksumIsRefused()
        {
            byte[] framed = Frame(0x100000, new byte[] { 0, 0, 0, 1 }, false);
            framed[15] ^= 0xFF;
            var pm = new PacketManager();
            pm.AddFromStream(framed);
            Packet packet;
            Assert.False(pm.GetNextPacket(out packet));
        }
    }
}
