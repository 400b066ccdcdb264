/*
 * Checks PacketManager against frames built by Wire.Frame. Bytes fed in pieces give no packet
 * until a frame is complete, and encrypted and plain frames come back in order with their IDs and
 * data. A frame with one byte altered is refused.
 */
using System;
using ControllerStub;
using evbeRo.Comms;
using Xunit;

namespace evbeRo.Tests
{
    /// <summary>
    /// The framing the app and the controller share: ID, length, flags, checksum, data.
    /// </summary>
    public class PacketTests
    {
        [Fact]
        public void PacketManagerReadsBackEncryptedAndPlainPackets()
        {
            byte[] data = { 0, 0, 0, 13, 0, 0, 0, 1, 0, 0, 0, 2, 70 };
            var pm = new PacketManager();
            byte[] first = Wire.Frame(0xFFF1000A, data, true);
            // The first 10 bytes are not a whole frame, so no packet comes out until the rest
            // arrives.
            pm.AddFromStream(first[..10]);
            Packet packet;
            Assert.False(pm.GetNextPacket(out packet));
            pm.AddFromStream(first[10..]);
            pm.AddFromStream(Wire.Frame(0x100005, new byte[0], false));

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
            byte[] framed = Wire.Frame(0x100000, new byte[] { 0, 0, 0, 1 }, false);
            // Inverting every bit of byte 15 must leave the frame unread.
            framed[15] ^= 0xFF;
            var pm = new PacketManager();
            pm.AddFromStream(framed);
            Packet packet;
            Assert.False(pm.GetNextPacket(out packet));
        }
    }
}
