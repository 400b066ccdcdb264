/*
 * Defines the numeric packet, client, server, notification and CAN message identifiers used by the
 * comms layer, along with helpers for building wire data. CANMessageData parses a CAN frame from a
 * network-order byte buffer and serialises one into a fixed 19-byte block. ToNetworkOrder turns
 * BitConverter output into big-endian bytes, and ChecksumData computes a running 32-bit checksum
 * over a byte range.
 */
using System;
using System.Text;
using evbeRo.Comms;

namespace evbeRo.Util
{

    public class ConnectionUtils
    {
        public enum PacketID : uint
        {
            CONN_Hello_Client = 0x00100000,
            CONN_Hello_Server = 0x00100001,
            CONN_Close_Request = 0x00100002,
            CONN_NULL = 0x00100003,
            CONN_Server_To_Client_Output = 0x00100004,
            CONN_ConnCheck = 0x00100005,
            USER_Login_Request = 0x00200000,
            USER_Login = 0x00200001,
            USER_Login_Accepted = 0x00200002,
            NOTE_Notification = 0x00600001,
            ICL_CAN_Message_Request = 0x01000001,
            ICL_CAN_Message_Response = 0x01000002,
            ICL_Serial_Data = 0x01000003,
            ICL_Set_Exclusive_Mode_Request = 0x01000004,
            ICL_Set_Exclusive_Mode_Response = 0x01000005,
            ICL_Show_Settings = 0x01000006,
            PACKETID_REMOTE_CONFIGLIST_REQUEST = 0xFFF10001,
            PACKETID_REMOTE_CONFIGLIST_RESPONSE = 0xFFF10002,
            PACKETID_REMOTE_CONFIG_REQUEST = 0xFFF10003,
            PACKETID_REMOTE_CONFIG_RESPONSE = 0xFFF10004,
            PACKETID_REMOTE_SCENECHANGENOTIFICATION = 0xFFF10005,
            PACKETID_REMOTE_SCENECHANGENOTIFICATION_REQUEST = 0xFFF10006,
            PACKETID_REMOTE_CHANNELLEVELCHANGENOTIFICATION = 0xFFF10007,
            PACKETID_REMOTE_CHANNELLEVELCHANGENOTIFICATION_REQUEST = 0xFFF10008,
            PACKETID_REMOTE_RUNSEQUENCE_REQUEST = 0xFFF10009,
            PACKETID_REMOTE_OUTPUTSCENE_REQUEST = 0xFFF1000A,
            PACKETID_REMOTE_SETCHANNELLEVEL_REQUEST = 0xFFF1000B,
            PACKETID_REMOTE_SAVECURRENTSCENE_REQUEST = 0xFFF1000C,
            PACKETID_REMOTE_MONITORAREACHANNELS_REQUEST = 0xFFF1000D,
            PACKETID_REMOTE_MONITORAREACHANNELS_RESPONSE = 0xFFF1000E
        }

        public enum ServerTypes
        {
            PACKETDATA_CONN_HELLOCLIENT_SERVERTYPE_ICANSOFTSERVER = 0x00,
            PACKETDATA_CONN_HELLOCLIENT_SERVERTYPE_ICANLINK = 0x01
        }

        public enum ClientTypes
        {
            PACKETDATA_CONN_HELLOSERVER_CLIENTTYPE_TESTTOOL = 0x00,
            PACKETDATA_CONN_HELLOSERVER_CLIENTTYPE_ICANSOFTCLIENT = 0x01,
            PACKETDATA_CONN_HELLOSERVER_CLIENTTYPE_ICANSOFTSERVER = 0x02,
            PACKETDATA_CONN_HELLOSERVER_CLIENTTYPE_ICANMONITOR = 0x003,
            PACKETDATA_CONN_HELLOSERVER_CLIENTTYPE_IPHONE = 0x000F,
            PACKETDATA_CONN_HELLOSERVER_CLIENTTYPE_IPAD = 0x0010,
            PACKETDATA_CONN_HELLOSERVER_CLIENTTYPE_ANDRIOD = 0x0011,
            PACKETDATA_CONN_HELLOSERVER_CLIENTTYPE_WEBSERVER = 0x0012
        }

        public enum CANMessageIDs
        {
            CAN_REPORTVIRTUALCHANNELCONFIG = 0x3e2,
            CAN_REPORTSCENECONFIGURATION = 0x3e3,
            CAN_VIRTUALCHANNELCTRLCONFIG = 0x3e8,
            CAN_SELECTCONFIGURATION = 0x3e9
        }

        public enum iCANLinkEventID
        {
            PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_CANCONNECTED = 0x00,
            PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_CANDISCONNECTED = 0x01,
            PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_CANMESSAGERECEIVED = 0x02,
            PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_CANMESSAGETRANSMITTED = 0x03,
            PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_CANINTERFACEDEBUGMESSAGE = 0x04,
            PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_SERIALDATARECEIVED = 0x05,
            PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_SERIALDATATRANSMITTED = 0x06,
        }

        /// <summary>
        /// Bit mask for a packet flags byte.
        /// </summary>
        public static byte PACKETFLAGS_ENCRYPTED = 0x01;

        public enum ConnectionNotificationFlags
        {
            PACKETDATA_NOTE_NOTIFICATIONFLAG_GEN_ITEMADDED,
            PACKETDATA_NOTE_NOTIFICATIONFLAG_GEN_ITEMREMOVED,
            PACKETDATA_NOTE_NOTIFICATIONFLAG_GEN_ITEMVALUECHANGED_INTEGER,
            PACKETDATA_NOTE_NOTIFICATIONFLAG_GEN_ITEMVALUECHANGED_STRING,
            PACKETDATA_NOTE_NOTIFICATIONFLAG_GEN_ITEMVALUECHANGED_CANMESSAGE,
            PACKETDATA_NOTE_NOTIFICATIONFLAG_GEN_ITEMVALUECHANGED_BLOB,
            PACKETDATA_NOTE_NOTIFICATIONFLAG_DEV_LOCATEDEVICE,
            PACKETDATA_NOTE_NOTIFICATIONFLAG_DEV_INPUTDEBUG,
            PACKETDATA_NOTE_NOTIFICATIONFLAG_ICANLINK_EVENT,
            PACKETDATA_NOTE_NOTIFICATIONFLAG_TOTALFLAGIDS
        }

        public enum ServerDisconnectReasons
        {
            PACKETDATA_CONN_CLOSEREQUEST_REASON_SERVERSHUTDOWN,
            PACKETDATA_CONN_CLOSEREQUEST_REASON_BOOTED,
            PACKETDATA_CONN_CLOSEREQUEST_REASON_SOFTWARENOTSUPPORTED,
            PACKETDATA_CONN_CLOSEREQUEST_REASON_UNKNOWNUSER,
            PACKETDATA_CONN_CLOSEREQUEST_REASON_INCORRECTPASSWORD
        }

        /// <summary>
        /// One CAN frame: a 32-bit ID, a data length of 0–8 and an 8-byte data array.
        /// </summary>
        public class CANMessageData
        {
            private UInt32 mMessageID;
            private Byte mLength;
            private byte[] mData = new byte[8];

            public CANMessageData(UInt32 messageID)
            {
                this.mMessageID = messageID;
            }

            /// <summary>
            /// Reads a 2-byte size, which is not used further, then a 4-byte ID and a 1-byte DLC.
            /// It then copies at most DLC and never more than 8 data bytes. For example, a DLC of 3
            /// copies rawData at offsets+7..+9 into Data[0..2]. The buffer must hold at least
            /// offset+7+DLC bytes.
            /// </summary>
            public CANMessageData(byte[] rawData, int offset)
            {
                UInt16 messageSize = PacketManager.NetworkToHostOrderUInt16(rawData, offset);
                offset += 2;

                this.ID = PacketManager.NetworkToHostOrderUInt32(rawData, offset); offset += 4;
                this.DLC = rawData[offset]; offset += 1;
                for (int i = 0; ((i < this.DLC) && (i < 8)); i++)
                {
                    this.Data[i] = rawData[offset++];
                }
            }

            public CANMessageData()
            {

            }

            public UInt32 ID
            {
                get
                {
                    return mMessageID;
                }
                set
                {
                    this.mMessageID = value;
                }
            }

            /// <summary>
            /// The setter clamps values above 8 to 8, so for example a DLC of 12 becomes 8.
            /// ToString and Buffer rely on this to stay within the 8-byte Data array.
            /// </summary>
            public Byte DLC
            {
                get
                {
                    return mLength;
                }
                set
                {
                    this.mLength = value;
                    if (mLength > 8)
                    {
                        this.mLength = 8;
                    }
                }
            }

            public byte[] Data
            {
                get
                {
                    return mData;
                }
                set
                {
                    mData = value;
                }
            }



            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                // The ID is printed in hex with at least four digits, followed by the DLC and each
                // data byte as two hex digits.
                sb.AppendFormat("ID:{0:X4} DLC:{1:d} DATA:", this.ID, this.DLC);
                for (int i = 0; i < this.DLC; i++)
                {
                    sb.AppendFormat(" {0:X2}", this.Data[i]);
                }
                return sb.ToString();
            }

            /// <summary>
            /// Builds 4+4+1+8+2 = 19 bytes: the total length (19), the ID, the DLC, the data bytes
            /// and a zero 16-bit value. The multi-byte fields are written big-endian. With a DLC
            /// under 8, the zero value lands straight after the data and the tail stays zero from
            /// array creation.
            /// </summary>
            public byte[] Buffer
            {
                get
                {
                    byte[] buffer = new byte[19];
                    int offset = 0;

                    Array.Copy(ToNetworkOrder(BitConverter.GetBytes((UInt32)buffer.Length)), 0, buffer, offset, 4); offset += 4;

                    Array.Copy(ToNetworkOrder(BitConverter.GetBytes((UInt32)this.ID)), 0, buffer, offset, 4); offset += 4;
                    buffer[offset] = this.DLC; offset++;
                    for (int i = 0; i < this.mLength; i++)
                    {
                        buffer[offset++] = this.Data[i];
                    }
                    Array.Copy(ToNetworkOrder(BitConverter.GetBytes((UInt16)0)), 0, buffer, offset, 2);
                    return buffer;
                }
            }
        }

        /// <summary>
        /// Copies the input, so the caller's array is never reversed. It reverses the copy only on
        /// little-endian hosts. For example, a UInt32 of 19 becomes 13 00 00 00 from BitConverter
        /// and 00 00 00 13 after this call.
        /// </summary>
        public static byte[] ToNetworkOrder(byte[] Data)
        {
            byte[] b = new byte[Data.Length];
            Array.Copy(Data, b, Data.Length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(b);
            }
            return b;
        }

        /// <summary>
        /// Starts from a fixed seed and, for each byte in [Offset, Offset+Length), rotates the sum
        /// left by one bit and adds the byte, letting the uint arithmetic wrap. Byte order
        /// therefore changes the result, and a zero Length returns the seed unchanged. Example: a
        /// sum of 0x80000001 with byte 2 rotates to 0x00000003, then becomes 0x00000005.
        /// </summary>
        public static uint ChecksumData(byte[] Data, int Offset, int Length)
        {
            uint chksum = 0x78234953;
            for (int i = Offset; i < (Offset + Length); i++)
            {
                // When the top bit is set, the shift would drop it, so setting bit 0 carries it
                // round to make the shift a rotation.
                if ((chksum & 0x80000000) != 0x00)
                {
                    chksum <<= 1;
                    chksum |= 0x01;
                    chksum += Data[i];
                }
                else
                {
                    chksum <<= 1;
                    chksum += Data[i];
                }

            }
            return chksum;
        }

        /// <summary>
        /// Bit mask marking a config-list entry that requires a password.
        /// </summary>
        public static byte PACKETDATA_REMOTE_CONFIGLIST_FLAG_PASSWORDREQUIRED = 0x01;

        public enum RemoteConfigResponse
        {
            PACKETDATA_REMOTE_CONFIG_STATUS_OK,
            PACKETDATA_REMOTE_CONFIG_STATUS_PASSWORDINVALID,
            PACKETDATA_REMOTE_CONFIG_STATUS_CONFIGIDINVALID
        }

        public delegate void NoParamEvent();
    }
}
