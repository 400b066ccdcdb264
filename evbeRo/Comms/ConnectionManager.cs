/*
 * Runs the client side of a packet protocol with a remote controller over an ISocket connection.
 * The status field moves from waiting for a '>' prompt, to waiting for the server hello, to
 * fetching the configuration list, to downloading and parsing the chosen configuration, and
 * finally to Connected. Socket callbacks run off the UI thread and are passed to the main thread,
 * so the state changes happen one at a time. A 200 ms timer counts down mTimeout and either
 * disconnects or moves on when it reaches zero. Socket events are only wired up by
 * HandleSleep(false), so that call must come before any data is handled.
 */
using System;
using evbeRo.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.IO;
using evbeRo.Interface;
using evbeRo.Items;
using System.Reflection;
using Xamarin.Forms;

namespace evbeRo.Comms
{
	public class ConnectionManager
	{
		/// <summary>
		/// Each timeout is a count of 200 ms timer ticks, not seconds: 30 ticks × 200 ms = 6 s, 25
		/// = 5 s, 10 = 2 s, 5 = 1 s.
		/// </summary>
		private const uint Timeout_6Sec = 30;
		private const uint Timeout_5Secs = 25;
		private const uint Timeout_2Secs = 10;
		private const uint Timeout_1Sec = 5;

		/// <summary>
		/// Packet IDs fill the first 4 bytes of the header that SendPacket builds, and
		/// ProcessIncomingData compares them with Packet.ID.
		/// </summary>
		private const uint PACKET_ID_SERVER_HELLO = 0x100000;
		private const uint PACKET_ID_CLIENT_HELLO = 0x100001;
		private const uint PACKET_ID_SERVER_COMMAND = 0x100002;
		private const uint PACKETID_NOOP = 0x100005;
		private const uint PACKET_ID_NOTIFICATION = 0x600001;
		private const uint PACKETID_CANCOMMAND = 0x1000001;
		private const uint PACKETID_REMOTE_CONFIGLIST_REQUEST = 0xFFF10001;
		private const uint PACKETID_REMOTE_CONFIGLIST_RESPONSE = 0xFFF10002;
		private const uint PACKETID_REMOTE_CONFIG_REQUEST = 0xFFF10003;
		private const uint PACKETID_REMOTE_CONFIG_RESPONSE = 0xFFF10004;
		private const uint PACKETID_REMOTE_CURRENT_AREA_SCENE_RESPONSE = 0xFFF10005;
		private const uint PACKETID_REMOTE_CURRENT_AREA_SCENE_REQUEST = 0xFFF10006;
		private const uint PACKETID_REMOTE_CURRENT_AREA_CHANNEL_LEVEL_REQUEST = 0xFFF10007;
		private const uint PACKETID_REMOTE_CURRENT_AREA_CHANNEL_LEVEL_RESPONSE = 0xFFF10007;
		private const uint PACKETID_REMOTE_CURRENT_TARGET_LEVEL_REQUEST = 0xFFF10008;
		private const uint PACKETID_VIRT_SEQUENCE_RUN = 0xFFF10009;
		private const uint PACKETID_VIRT_SELECT_SCENE = 0xFFF1000A;
		private const uint PACKETID_REMOTE_CURRENT_LEVEL_SET = 0xFFF1000B;
		private const uint PACKETID_REMOTE_SAVE_LEVELS = 0xFFF1000C;
		private const uint PACKETID_REMOTE_MONITOR_CURRENT_AREA_LEVELS = 0xFFF1000D;

		/// <summary>
		/// Notification type value, read at offset 4 of a notification payload, that marks a CAN
		/// command list.
		/// </summary>
		private const uint PACKETDATA_NOTIFICATION_CANCOMMANDS = 8;

		/// <summary>
		/// Server command codes are read from the first 4 bytes of a server command payload, and
		/// each one leads to Disconnect with its own reason text.
		/// </summary>
		private const uint PACKETDATA_SERVER_COMMAND_SERVERSHUTDOWN = 0;
		private const uint PACKETDATA_SERVER_COMMAND_TERMINATECONNECTION = 1;
		private const uint PACKETDATA_SERVER_COMMAND_SOFTWARE_NOT_SUPPORTED = 2;
		private const uint PACKETDATA_SERVER_COMMAND_UNKNOWN_USER = 3;
		private const uint PACKETDATA_SERVER_COMMAND_INCORRECT_PASSWORD = 4;

		/// <summary>
		/// Status byte found at offset 4 of a configuration response payload.
		/// </summary>
		private const byte PACKETDATA_REMOTE_CONFIG_RESPONSE_STATUS_SUCCESS = 0;
		private const byte PACKETDATA_REMOTE_CONFIG_RESPONSE_STATUS_PASSWORDREQUIRED = 1;
		private const byte PACKETDATA_REMOTE_CONFIG_RESPONSE_STATUS_IDBAD = 2;

		/// <summary>
		/// Comes from DependencyService in the constructor; its events are attached and detached
		/// only in HandleSleep.
		/// </summary>
		ISocket mSocket;

		/// <summary>
		/// Tick countdown decremented by ProcessTimeoutTimer; each step that expects a reply
		/// reloads it.
		/// </summary>
		uint mTimeout;

		EG2Config mCurrentConfig;
		/// <summary>
		/// Current protocol stage; it defaults to Disconnected (0) until Connect runs.
		/// </summary>
		IRSiteDataManager_Status mStatus;
		/// <summary>
		/// Set when the socket drops while Connected. It makes
		/// AttemptReconnectionIfUnexpectedShutdown reconnect, makes the config-list step re-request
		/// mCurrentSCF instead of showing the list, and makes ProcessConfigResponse skip
		/// re-parsing.
		/// </summary>
		bool mAttemptReconnectionOnResume;

		/// <summary>
		/// The same collection instance is cleared and refilled on each list, so bound views see
		/// the changes.
		/// </summary>
		public ObservableCollection<SiteConfigFile> ConfigFiles {
			get { return mConfigFiles; }
		}

	    public delegate void Disconnected (string reason);

	    public event Disconnected OnDisconnected;

	    public delegate void ConfigListReceived(ObservableCollection<SiteConfigFile> configs);
		
		public event ConfigListReceived OnConfigListReceived;

	    public delegate bool HelloClientReceived();
		
		/// <summary>
		/// If the handler returns true, this class does not send the config list request and stays
		/// in WaitingForHello. With several subscribers, only the last handler's return value
		/// counts.
		/// </summary>
		public event HelloClientReceived OnHelloClientReceived_AutoConnect;

		public event ConnectionDelegates.OnSocketError OnSocketError;

		public delegate void InfoDelegate(string info);

		/// <summary>
		/// The values follow the order of the handshake; the timer and the packet loop branch on
		/// them.
		/// </summary>
		private enum IRSiteDataManager_Status {
			iRSiteDataManager_Status_Disconnected = 0,
			iRSiteDataManager_Status_DisconnectedShowLog = 1,
			iRSiteDataManager_Status_WaitingForGT = 2,
			iRSiteDataManager_Status_WaitingForHello = 3,
			iRSiteDataManager_Status_WaitingForConfigList = 4,
			iRSiteDataManager_Status_ChooseConfigFile = 5,
			iRSiteDataManager_Status_DownloadingConfigFile = 6,
			iRSiteDataManager_Status_LoadingConfigFile = 7,
			iRSiteDataManager_Status_LoadErrors = 8,
			iRSiteDataManager_Status_RequestingAreaScenes = 9,
			iRSiteDataManager_Status_RequestingChannelLevels = 10,
			iRSiteDataManager_Status_Connected = 11,
		}
		
		ObservableCollection<SiteConfigFile> mConfigFiles = new ObservableCollection<SiteConfigFile>();

		public EG2 CurrentEG2 { get; protected set; }

		public EG2Config CurrentConfig { get { return mCurrentConfig; } }

		public string RunningStatus {
			get {
				// Diagnostic text that includes every "Socket Error!" line appended by
				// MSocket_OnSocketError.
				return mStatus.ToString () +
					"\n" +
					"Socket: " + (mSocket.IsConnected() ? "Connected\n" : "Disconnected!\n") +
					"UDP: " + (((App) App.Current).UDP.IsConnected() ? "Connected\n" : "Not Connected\n") +
					mSocketErrorString;
			}
		}

		public SiteConfigFile CurrentSiteConfig {
			get {
				return mCurrentSCF;
			}
		}

	    private void Disconnect (string reason) {
			// Clearing the config first sets the status to Disconnected, so OnDisconnected
			// handlers see a null config and a closed socket.
			ClearCurrentConfig ();
			Abort ();
			if (OnDisconnected != null)
				OnDisconnected (reason);
		}

		/// <summary>
		/// Work stacks for the serial sweep: areas are popped one at a time for scene requests.
		/// When an area's scene reply arrives, its channels are pushed and later popped for level
		/// requests, so the order is LIFO.
		/// </summary>
		Stack<VirtualArea> mAreaCurrentSceneStack = new Stack<VirtualArea> ();
		Stack<VirtualChannel> mChannelCurrentLevelStack = new Stack<VirtualChannel> ();

		private string mSocketErrorString = "";

		//Handling Sleep & Wake
		public ConnectionManager ()
		{
			// The timer returns true, so it keeps firing every 200 ms for the life of this object.
			// No socket handlers are attached here.
			mSocket = DependencyService.Get<ISocket> ();
			Device.StartTimer (new TimeSpan (0, 0, 0, 0, 200), () => {
				ProcessTimeoutTimer ();
				return true;//keep running
			});
		}

		/// <summary>
		/// Passing true detaches the three socket handlers and false attaches them. Each false call
		/// adds another subscription, so calls should alternate.
		/// </summary>
		public void HandleSleep(bool sleep) {
			if (mSocket == null)
				return;
			if (sleep) { //doesn't actually kick in until after sleep is processed
				mSocket.OnIncomingData -= MSocket_OnIncomingData;
				mSocket.OnSocketDisconnected -= MSocket_OnSocketDisconnected;
				mSocket.OnSocketError -= MSocket_OnSocketError;
			} else {
				mSocket.OnIncomingData += MSocket_OnIncomingData;
				mSocket.OnSocketDisconnected += MSocket_OnSocketDisconnected;
				mSocket.OnSocketError += MSocket_OnSocketError;
			}
		}

		void MSocket_OnSocketError (string error)
		{
			// This is appended on the socket's thread. The state change is posted to the main
			// thread so it runs in turn with packet processing.
			mSocketErrorString += "Socket Error!\n";
			Xamarin.Forms.Device.BeginInvokeOnMainThread (() => {
				// This guard stops a burst of errors from raising more than one OnDisconnected.
				if (mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected) 
					return; //don't process if not connected
				mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
				Disconnect("Socket Error");
			});
		}

		#region Connection Manager Public Methods
		/// <summary>
		/// Clears the current config in memory & disconnects
		/// </summary>
		public void ClearConfigAndDisconnect() {
			ClearCurrentConfig ();
			Abort ();
		}

	    public bool IsSocketConnected() {
			return mSocket != null && mSocket.IsConnected ();
		}

		/// <summary>
		/// Starts a connection for the given device. The "Demo" IP opens no socket; instead it
		/// publishes a one-entry list, but only when a subscriber exists. Choosing that entry in
		/// ConfigRequest then loads an embedded resource.
		/// </summary>
		public void Connect(EG2 eg2) {
			mAttemptReconnectionOnResume = false;
			CurrentEG2 = eg2;
			if (CurrentEG2.IP == "Demo") {
				if (OnConfigListReceived != null) {
					mConfigFiles.Clear ();
					SiteConfigFile demoFile = new SiteConfigFile () { Demo = true, PasswordRequired = false, FileName = "Demo" };
					mConfigFiles.Add (demoFile);
					OnConfigListReceived (mConfigFiles);
				}
				return;
			}
			if (mSocket.Connect (CurrentEG2.IP, CurrentEG2.Port)) {
				mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForGT;
				// Starts the handshake: raw text is expected until '>' arrives, within 25 ticks (5
				// s).
				mTimeout = Timeout_5Secs;
			} else {
				Disconnect ("Unable to open connection");
			}
		}

		/// <summary>
		/// Resets the in-memory state only; the socket stays open and no event is raised.
		/// </summary>
		public void ClearCurrentConfig() {
			mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
			mAttemptReconnectionOnResume = false;
			mCurrentConfig = null;

			mAreaCurrentSceneStack.Clear ();
			mChannelCurrentLevelStack.Clear ();
		}

		/// <summary>
		/// Closes the socket but keeps the loaded config and the sweep stacks.
		/// </summary>
		public void Abort() {
			mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
			mAttemptReconnectionOnResume = false;
			if (mSocket != null) {
			    mSocket.Abort();
			}
		}

		/// <summary>
		/// Acts only after a drop while Connected with a configuration chosen. It re-runs the full
		/// handshake, and the config-list step then re-requests mCurrentSCF.
		/// </summary>
		public void AttemptReconnectionIfUnexpectedShutdown() {
			if (mAttemptReconnectionOnResume && CurrentEG2 != null && mCurrentSCF!= null) {
				if (mSocket.Connect (CurrentEG2.IP, CurrentEG2.Port)) {
					mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForGT;
					mTimeout = Timeout_5Secs;
					return;
				} else {
					Abort ();
					if (OnDisconnected != null)
						OnDisconnected ("Unable to re-open connection on reconnect");
				}
			}
		}
		#endregion  

		void MSocket_OnSocketDisconnected ()
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread (() => {
				// A drop while Connected raises no event; the status stays Connected so a later
				// resume can reconnect.
				if (mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_Connected) {
					mAttemptReconnectionOnResume = true;
				} else {
					if (mStatus != IRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected) {
						mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
						if (OnDisconnected != null)
							OnDisconnected ("Connection Lost");
					}
				}
			});
		}



		/// <summary>
		/// Both CAN IDs are handled almost alike. The area is big-endian in Data[0..1], for example
		/// 0x01,0x2C gives 300. Command 1 with DLC ≥ 4 carries the scene number in Data[3]. The
		/// first case reflects the change to other areas only when the area is found; the second
		/// does so whenever a config is loaded.
		/// </summary>
		void ProcessCANMessage (ConnectionUtils.CANMessageData canMessage)
		{
			switch (canMessage.ID) {
				case (uint)ConnectionUtils.CANMessageIDs.CAN_REPORTSCENECONFIGURATION: //005200FB3E- CAN Selected Action
						if (mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_Connected) {
						UInt32 areaNum = canMessage.Data[0];
						areaNum = areaNum << 8;
						areaNum |= canMessage.Data[1];
						byte cmd = canMessage.Data[2];
						if (cmd == 1 && canMessage.DLC >= 4) { //1000xx05
						    if (mCurrentConfig != null) {
								VirtualArea area = mCurrentConfig.FindArea ((UInt16)areaNum);
								if (area != null) {
									VirtualScene scene = area.FindScene (canMessage.Data [3]);
									if (scene != null) {
										scene.MakeCurrentScene ();

										if (OnCurrentSceneUpdated != null)
											OnCurrentSceneUpdated (area.Number, canMessage.Data [3]);
									}
						
										if (mCurrentConfig != null)
											mCurrentConfig.ReflectSceneChangeForNonLocalScenesInAreas((UInt16)areaNum, canMessage.Data [3]);
								}
							}
						}
					}
					break;
				case (uint)ConnectionUtils.CANMessageIDs.CAN_SELECTCONFIGURATION:
					if (mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_Connected) {
						UInt32 areaNum = canMessage.Data[0];
						areaNum = areaNum << 8;
						areaNum |= canMessage.Data[1];
						byte cmd = canMessage.Data[2];
						if (cmd == 1 && canMessage.DLC >= 4) { //1000xx05
							if (mCurrentConfig != null) {
								VirtualArea area = mCurrentConfig.FindArea ((UInt16)areaNum);
								if (area != null) {
									VirtualScene scene = area.FindScene (canMessage.Data [3]);
									if (scene != null) {
										scene.MakeCurrentScene ();
										if (OnCurrentSceneUpdated != null)
											OnCurrentSceneUpdated (area.Number, canMessage.Data [3]);
									}
								}
								if (mCurrentConfig != null) 
									mCurrentConfig.ReflectSceneChangeForNonLocalScenesInAreas ((UInt16) areaNum, canMessage.Data [3]);
							}
						}
					}
					break;
			}

		}
	

		void ProcessNotification (Packet packet)
		{
			// Header layout is four big-endian UInt32 values: a changed value, the type, the CAN
			// list offset and a reserved value.
			if (packet.Data == null || packet.Data.Length < 16)
				return;
			UInt32 changed = PacketManager.NetworkToHostOrderUInt32 (packet.Data, 0);
			UInt32 notificationType = PacketManager.NetworkToHostOrderUInt32 (packet.Data, 4);
			UInt32 CANOffset = PacketManager.NetworkToHostOrderUInt32 (packet.Data, 8);
			UInt32 reserved = PacketManager.NetworkToHostOrderUInt32 (packet.Data, 12);
			if (notificationType == PACKETDATA_NOTIFICATION_CANCOMMANDS) {
				// The check makes sure the 16-byte list header fits. For example, Length 48 with
				// offset 16 puts the header at 16..31 and the message at 32.
				if ((long)CANOffset > (long)packet.Data.Length - 16)
					return;
				UInt32 canListOffset = CANOffset;
				// List header: count, item type, item size and item offset. Only the first item is
				// parsed, and it starts right after this header.
				UInt32 numberOfItems = PacketManager.NetworkToHostOrderUInt32(packet.Data,(int)canListOffset);
				canListOffset += 4;
				UInt32 itemType = PacketManager.NetworkToHostOrderUInt32(packet.Data,(int)canListOffset);
				canListOffset += 4;
				UInt32 itemSize = PacketManager.NetworkToHostOrderUInt32(packet.Data, (int)canListOffset);
				canListOffset += 4;
				UInt32 itemOffset = PacketManager.NetworkToHostOrderUInt32(packet.Data,(int)canListOffset);
				canListOffset += 4;

				switch (itemType) {
				case (uint)ConnectionUtils.iCANLinkEventID.PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_CANCONNECTED:
				case (uint)ConnectionUtils.iCANLinkEventID.PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_CANDISCONNECTED:
					break;
				case (uint)ConnectionUtils.iCANLinkEventID.PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_CANMESSAGERECEIVED:
				case (uint)ConnectionUtils.iCANLinkEventID.PACKETDATA_NOTE_NOTIFICATION_ICANLINK_EVENTTYPE_CANMESSAGETRANSMITTED:
					ConnectionUtils.CANMessageData message = new ConnectionUtils.CANMessageData(packet.Data, (int)canListOffset);
					ProcessCANMessage(message);
					break;
				}
			}
		}

		void MSocket_OnIncomingData (PacketManager pm)
		{
			// Moves the parsing to the main thread, where every state change is made.
			Xamarin.Forms.Device.BeginInvokeOnMainThread (() => {
				ProcessIncomingData (pm);
			});
		}

		void ProcessIncomingData(PacketManager pm) {
			// Before packet mode the stream is plain text. Any '>' in the buffer means the prompt
			// arrived, so the buffer is dropped and "packet\r\n" switches the server into packet
			// mode.
			if (mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForGT) {
				if (pm.IsCharacterInBuffer ('>')) {
					pm.ClearBuffer();
					mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForHello;
					mTimeout = Timeout_5Secs;

					//Send GP to indicate we are looking for a packet style connection
					mSocket.SendBytes(Encoding.UTF8.GetBytes("packet\r\n"));
				}
				//else let it accumulate
				return;
			} 
			
			//Go through packets
			Packet p = null;
			// Drains every complete packet now buffered. Notifications are handled in every state,
			// but their CAN updates only take effect when Connected.
			while (pm.GetNextPacket(out p)) {
				//Any notifications, handle right away
				if (p.ID == PACKET_ID_NOTIFICATION) {
					ProcessNotification(p);
				}
				
				//Checking for termination condition that triggers in multiple statuses...
				if (mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForHello ||
				    mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForConfigList ||
				    mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_ChooseConfigFile ||
				    mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_DownloadingConfigFile ||
				    mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_LoadingConfigFile ||
				    mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_LoadErrors ||
				    mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingAreaScenes ||
				    mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingChannelLevels ||
				    mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_Connected)
				{
					// After any of these commands Disconnect sets the status to Disconnected, so
					// the state switch below ignores the rest of the packets in this batch.
					if (p.ID == PACKET_ID_SERVER_COMMAND) {
						uint termCommand = PacketManager.NetworkToHostOrderUInt32 (p.Data, 0);
						switch (termCommand) {
							case PACKETDATA_SERVER_COMMAND_TERMINATECONNECTION:
								Disconnect("Connection terminated by server");
								break;
							case PACKETDATA_SERVER_COMMAND_INCORRECT_PASSWORD:
								if (mCurrentSCF != null)
									mCurrentSCF.Password = null;
								Disconnect("Incorrect password");
								break;
							case PACKETDATA_SERVER_COMMAND_SERVERSHUTDOWN:
								Disconnect("Server is shutting down");
								break;
							case PACKETDATA_SERVER_COMMAND_SOFTWARE_NOT_SUPPORTED:
								Disconnect("Software not supported");
								break;
							case PACKETDATA_SERVER_COMMAND_UNKNOWN_USER:
								Disconnect("Unknown user");
								break;
						}
					}
				}
				
				switch (mStatus) {
					case IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForHello:
						uint packetID = p.ID;
						if (packetID == PACKET_ID_SERVER_HELLO) {
							// Only this server type is accepted. The client hello carries the
							// encrypted password of CurrentEG2.
							if (PacketManager.NetworkToHostOrderUInt32(p.Data, 0) == (uint)ConnectionUtils.ServerTypes.PACKETDATA_CONN_HELLOCLIENT_SERVERTYPE_ICANLINK) {
								//Good .. we're talking to a S6x5 server, send the hello and get to business
								SendPacket(PACKET_ID_CLIENT_HELLO, ConstructHelloServerMessage(CurrentEG2.Password), true);

								//Auto-connect check
								bool autoConnectSubsequentSteps = false;
								if (OnHelloClientReceived_AutoConnect != null)
									autoConnectSubsequentSteps = OnHelloClientReceived_AutoConnect();

								if (!autoConnectSubsequentSteps) {							
									mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForConfigList;
									mTimeout = Timeout_5Secs;
									//Try a config list check
									SendPacket (PACKETID_REMOTE_CONFIGLIST_REQUEST, new byte[0], true);
								}
							}
							else
								Disconnect ("Invalid server type");
						}
						break;
					case IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForConfigList:
						if (p.ID == PACKETID_REMOTE_CONFIGLIST_RESPONSE) {
							// When reconnecting, the list is not shown again and the previously
							// chosen configuration is requested directly.
							if (mAttemptReconnectionOnResume) {
								ConfigRequest(mCurrentSCF);
							}
							else
								ProcessRemoteConfigListResponse (p);
						}
						break;
					case IRSiteDataManager_Status.iRSiteDataManager_Status_DownloadingConfigFile:
						if (p.ID == PACKETID_REMOTE_CONFIG_RESPONSE) {
							ProcessConfigResponse (p);
						}
						break; 
					case IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingAreaScenes:
					case IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingChannelLevels:
					case IRSiteDataManager_Status.iRSiteDataManager_Status_Connected:
						switch (p.ID) {
							case PACKETID_REMOTE_CURRENT_AREA_SCENE_RESPONSE:
								// The area number is read at offset 4 and the scene at offset 8;
								// the scene is cut to a byte before lookup.
								UInt32 areaNumber1 = PacketManager.NetworkToHostOrderUInt32 (p.Data, 4);
								UInt32 sceneNumber1 = PacketManager.NetworkToHostOrderUInt32 (p.Data, 8);
								if (mCurrentConfig != null) {
									VirtualArea area = mCurrentConfig.FindArea (areaNumber1);
									if (area != null) {
										VirtualScene scene = area.FindScene ((byte)sceneNumber1);
										if (scene != null) {
											scene.MakeCurrentScene ();
											if (OnCurrentSceneUpdated != null)
												OnCurrentSceneUpdated (area.Number, (byte)sceneNumber1);
										}

										// During the scene sweep, a reply for the area just
										// requested queues that area's channels for level requests
										// and then advances the sweep.
										if (mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingAreaScenes && mCurrentRequestScenesForArea == area) {
											//we sent a request to get the current scene info for the area, while determining the last scene the user selected, and which channels were dimmed and to what level in that scene
											foreach (DisplayItem item in area.Channels) {
												if (item.DisplayType == DisplayItemType.Channel) {
													mChannelCurrentLevelStack.Push ((VirtualChannel)item);
												}
											}
											RequestNextAreaSceneAndLevel ();
										}
									}

									if (mCurrentConfig != null)
										mCurrentConfig.ReflectSceneChangeForNonLocalScenesInAreas ((UInt16)areaNumber1, (byte)sceneNumber1);
								}
								break;
							case PACKETID_REMOTE_CURRENT_AREA_CHANNEL_LEVEL_RESPONSE:

								// Area at offset 4, channel at offset 8, level byte at offset 12.
								// The level is applied only if the area already has a current
								// scene.
								UInt32 areaNumber2 = PacketManager.NetworkToHostOrderUInt32 (p.Data, 4);
								UInt32 chanNumber2 = PacketManager.NetworkToHostOrderUInt32 (p.Data, 8);

								if (mCurrentConfig != null) {
									//Update the current area
									VirtualArea area = mCurrentConfig.FindArea (areaNumber2);
									if (area != null) {
										if (area.CurrentScene != null) {
											VirtualChannel channel = area.FindChannel (chanNumber2);
											if (channel != null) {
												// Sets both the stored scene level and the live
												// level, so the channel shows as matching its scene.
												channel.CurrentSceneLevel = p.Data [12];
												channel.SetChannelLevel (p.Data [12]);
											}
										}
										// The sweep advances only when this reply matches the
										// channel that was asked for; otherwise the 2 s timeout
										// moves it on.
										if (mStatus == IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingChannelLevels 
											&& mCurrentRequestChannelLevelForChannelForArea != null
											&& mCurrentRequestChannelLevelForChannelForArea.Area.Number == areaNumber2
											&& mCurrentRequestChannelLevelForChannelForArea.Number == chanNumber2
										) {
											RequestNextAreaSceneAndLevel ();
										}
									}
								}
								break;
						}
						break;
				}
			}
		}
			
		/// <summary>
		/// Parses the list: a 12-byte header (size, count, struct size) followed by records of ID,
		/// name offset, flags and file size. Records start at 12 + i × structSize; for example
		/// count 2 with size 16 puts them at 12 and 28, needing Length ≥ 44.
		/// </summary>
		void ProcessRemoteConfigListResponse(Packet remoteConfigListResponse) {
			if (remoteConfigListResponse.ID != PACKETID_REMOTE_CONFIGLIST_RESPONSE)
				return;
			if (remoteConfigListResponse.Data == null || remoteConfigListResponse.Data.Length < 12) {
				Disconnect ("Invalid Configuration List");
				return;
			}
			UInt32 responseSize = PacketManager.NetworkToHostOrderUInt32(remoteConfigListResponse.Data, 0);
			UInt32 count = PacketManager.NetworkToHostOrderUInt32(remoteConfigListResponse.Data, 4);
			UInt32 structSize = PacketManager.NetworkToHostOrderUInt32(remoteConfigListResponse.Data, 8);
			// Each record reads four UInt32 values, so a size under 16 is rejected. When count is
			// 0, any size is accepted and the list ends up empty.
			if (count > 0 && (structSize < 16 || structSize > (UInt32)remoteConfigListResponse.Data.Length)) {
				Disconnect ("Invalid Configuration List");
				return;
			}
			int fieldPtr = 12;
			int structPtr = 12;
			
			mConfigFiles.Clear ();

			for (int i = 0; i < count; i++) {
				// Stops early, without an error, once a full 16-byte record no longer fits.
				if (structPtr > remoteConfigListResponse.Data.Length - 16)
					break;
				fieldPtr = structPtr;
				SiteConfigFile nextSCF = new SiteConfigFile();
				nextSCF.ID = PacketManager.NetworkToHostOrderUInt32(remoteConfigListResponse.Data, fieldPtr);
				fieldPtr += 4;
				
				UInt32 fileOffset = PacketManager.NetworkToHostOrderUInt32(remoteConfigListResponse.Data, fieldPtr);
				fieldPtr += 4;
				string fileName = "";
				// An offset past the end is clamped, which gives an empty name. The name bytes run
				// to a zero byte and are cast to char one at a time, not decoded as UTF-8.
				int index = fileOffset < (UInt32)remoteConfigListResponse.Data.Length ? (int)fileOffset : remoteConfigListResponse.Data.Length;
				while (index < remoteConfigListResponse.Data.Length && remoteConfigListResponse.Data[index] != 0) {
					fileName += (char)remoteConfigListResponse.Data[index++];
				}
				nextSCF.FileName = fileName;
				
				UInt32 flags = PacketManager.NetworkToHostOrderUInt32(remoteConfigListResponse.Data,fieldPtr);
				nextSCF.PasswordRequired = (flags & ConnectionUtils.PACKETDATA_REMOTE_CONFIGLIST_FLAG_PASSWORDREQUIRED) != 0;
				fieldPtr += 4;
				
				nextSCF.FileSize = PacketManager.NetworkToHostOrderUInt32(remoteConfigListResponse.Data,fieldPtr);
				fieldPtr += 4;
				
				mConfigFiles.Add(nextSCF);
				//Go to the next struct
				structPtr += (int)structSize;
			}
			
			// The timer does not cover ChooseConfigFile, so this state waits for the user with no
			// limit.
			mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_ChooseConfigFile;
			if (OnConfigListReceived != null)
				OnConfigListReceived (mConfigFiles);
		}

		SiteConfigFile mCurrentSCF;
		
		/// <summary>
		/// Gets the config from the remote device
		/// </summary>
		/// <param name="scf">Scf.</param>
		public void ConfigRequest (SiteConfigFile scf) {
			// Demo files are parsed from the embedded XML and the finished event fires at once;
			// the status is left as it is.
			mCurrentSCF = scf;
			if (mCurrentSCF.Demo) {
				Stream stream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("evbeRo.demo_site.xml");
			    using (var reader = new System.IO.StreamReader(stream))
			    {
				    mTimeout = Timeout_6Sec;
				    var processedOK = ProcessConfigData(reader);

				    var handler = ConnectionManager_ProcessConfigFinished;
				    if (handler != null) handler(processedOK);
				}
			} else {
				// Builds a request with a 12-byte header (12, config ID, password offset of 12 or
				// 0) followed by the UTF-8 password and a zero byte. For example, "abc" gives 16
				// bytes with the zero at index 15, left by array initialisation.
				mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_DownloadingConfigFile;
				((App)Xamarin.Forms.Application.Current).LastSiteConfig = scf; //track for reset on 
				mTimeout = Timeout_5Secs;
				byte[] conftype = ConnectionUtils.ToNetworkOrder(BitConverter.GetBytes((UInt32)(12)));
				byte[] id = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (mCurrentSCF.ID));

				byte[] pass; 
				byte[] passWithText = null;
				if (mCurrentSCF.PasswordRequired && mCurrentSCF.Password != null) {
					pass = ConnectionUtils.ToNetworkOrder(BitConverter.GetBytes((UInt32)(12)));
					passWithText = Encoding.UTF8.GetBytes(scf.Password);
				} else {
					pass = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)(0)));
				}
				byte[] cr = new byte[12 + (passWithText != null ? passWithText.Length + 1 : 0) ];
				Array.Copy(conftype,0,cr,0,4);
				Array.Copy(id,0,cr,4,4);
				Array.Copy(pass,0,cr,8,4);
				if (passWithText != null) {
					Array.Copy (passWithText, 0, cr, 12, passWithText.Length);
				}
				SendPacket(PACKETID_REMOTE_CONFIG_REQUEST, cr, true);

			}
		}

	    /// <summary>
	    /// Response layout: UInt32 at 0, status byte at 4, UInt32 checksum at 5, file size at 9 and
	    /// file bytes from 13. Only the status and file size are used.
	    /// </summary>
	    private void ProcessConfigResponse(Packet configResponse) {
			if (configResponse.Data == null || configResponse.Data.Length < 13) {
				Disconnect ("Invalid Configuration");
				return;
			}
			UInt32 structSize = PacketManager.NetworkToHostOrderUInt32(configResponse.Data, 0);
			byte status = configResponse.Data[4];
			UInt32 textCheckSum = PacketManager.NetworkToHostOrderUInt32(configResponse.Data, 5);
			UInt32 filesize = PacketManager.NetworkToHostOrderUInt32(configResponse.Data, 9);
			
			switch (status) {
			case PACKETDATA_REMOTE_CONFIG_RESPONSE_STATUS_SUCCESS:
					if (mCurrentSCF != null) {
						// A successful load either saves the password for the site or, unless one
						// is required and present, drops it from memory.
						if (mCurrentSCF.SavePasswordOnSuccess) {
                            ((App)Xamarin.Forms.Application.Current).Config.AddPasswordForSite(CurrentSiteConfig.UniquePasswordKey, CurrentSiteConfig.Password);
                        } else {
                            //in case password was saved in memory from a previous attempt
                            if (!mCurrentSCF.PasswordRequired || mCurrentSCF.Password == null) {
                                CurrentSiteConfig.Password = null;
                            }
                        }
					}
					// On a reconnect the reply is not parsed again; the earlier config stays and
					// the state returns to Connected.
					if (mAttemptReconnectionOnResume == false) {
					    // The declared size must fit after the 13-byte header; for example, a
					    // Length of 113 allows at most 100 bytes.
					    if (filesize > (UInt32)(configResponse.Data.Length - 13)) {
						    mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
						    Disconnect ("Invalid Configuration");
						    break;
					    }
					    byte[] dataMemory = new byte[filesize];
					    Array.Copy(configResponse.Data, 13, dataMemory, 0, (int)filesize);
					    var processedOK = false;
					    using (var mem = new MemoryStream(dataMemory))
					    {
						    using (var reader = new StreamReader(mem))
						    {
						        processedOK = ProcessConfigData(reader);
						    }
					    }

					    // The finished event fires before the status becomes Connected, so
					    // handlers still see DownloadingConfigFile.
					    var handler = ConnectionManager_ProcessConfigFinished;
					    if (handler != null) handler(processedOK);

					    if (processedOK) {

						    mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_Connected;

						    if (CurrentConfig != null && mAttemptReconnectionOnResume == false) {
							    // Sends one current-scene CAN query for each distinct area that a
							    // scene button refers to.
							    foreach (UInt32 areaNumber2 in CurrentConfig.Items.Where(d => (d.DisplayType == DisplayItemType.Button && ((DisplayButton)d).Scene != null))
								    .Select (d => ((DisplayButton)d).Scene.Area.Number).Distinct()) {
								    SendCANMessage_CurrentScene(areaNumber2);
							    }
						    }
					    } else {
						    mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
						    Disconnect ("Invalid Configuration");
					    }
				    } else {
					    mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_Connected;
				    }
				    break;
			case PACKETDATA_REMOTE_CONFIG_RESPONSE_STATUS_IDBAD:
				Disconnect ("Configuration ID Invalid");
				break;
			case PACKETDATA_REMOTE_CONFIG_RESPONSE_STATUS_PASSWORDREQUIRED:
				((App)Xamarin.Forms.Application.Current).Config.RemovePasswordForSite(CurrentSiteConfig.UniquePasswordKey);
				CurrentSiteConfig.Password = null;
				Disconnect ("Configuration Password Incorrect");
					break;
			default: 
				Disconnect ("Configuration Status Unknown");
				break;
			}
		}

	    public bool ProcessConfigData (StreamReader xmlMemStream) {
			XMLParser p = new XMLParser ();
			// CurrentSiteConfig must be set, which ConfigRequest does. mCurrentConfig is used even
			// when the parser reports failure.
			var processedOK = p.ProcessConfigData (xmlMemStream, out mCurrentConfig);
			mCurrentConfig.PasswordManager.SavedPasswordForSite = 
				((App)Xamarin.Forms.Application.Current).Config.PasswordsForSite(CurrentSiteConfig.UniquePasswordKey);
			mCurrentConfig.MarkItemsUnlockedFromSavedPassword ();
			return processedOK;
		}

		VirtualArea mCurrentRequestScenesForArea;
		VirtualChannel mCurrentRequestChannelLevelForChannelForArea;

	    public delegate void SuccessFailDelegate(bool success);
		
		public event SuccessFailDelegate ConnectionManager_ProcessConfigFinished;
		
		public delegate void CurrentSceneUpdated(UInt32 area, byte scene);
	    public event CurrentSceneUpdated OnCurrentSceneUpdated;
		
		/// <summary>
		/// Sends the scene request and every channel's target-level request at once, with no sweep
		/// state; replies are handled in the Connected branch. Does nothing for demo files and
		/// needs mCurrentSCF set.
		/// </summary>
		public void RequestCurrentSceneAndChannelLevels(VirtualArea area) {
			if (mCurrentSCF.Demo)
				return;
			
			SendPacket_RequestAreaScene(area.Number);

			foreach (DisplayItem item in area.Channels) {
				if (item.DisplayType == DisplayItemType.Channel) {
					SendPacket_RequestChannelTargetLevels (area.Number, (uint)((VirtualChannel)item).Number);
				}
			}
		}
		
		/// <summary>
		/// Moves the sweep forward, either after a matching reply or after a 2 s timeout, so a lost
		/// reply only delays the rest. When the area stack is empty the sweep moves on to channels.
		/// </summary>
		void RequestNextAreaSceneAndLevel() {
			switch (mStatus) {
				case IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingAreaScenes:
					if (mAreaCurrentSceneStack.Count() > 0) {
						mCurrentRequestScenesForArea = mAreaCurrentSceneStack.Pop();
						SendPacket_RequestAreaScene (mCurrentRequestScenesForArea.Number);
						mTimeout = Timeout_2Secs;
					} else {
						mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingChannelLevels;
						mCurrentRequestScenesForArea = null;
						ProcessNextChannel();
					}
					break;
				case IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingChannelLevels:
					ProcessNextChannel();
					break;
			}
		}

		void ProcessNextChannel() {
			// Once the channel stack is empty the sweep ends and the status returns to Connected.
			if (mChannelCurrentLevelStack.Count > 0) {
				mCurrentRequestChannelLevelForChannelForArea = mChannelCurrentLevelStack.Pop ();
				SendPacket_RequestChannelTargetLevels (mCurrentRequestChannelLevelForChannelForArea.Area.Number, (uint) (mCurrentRequestChannelLevelForChannelForArea.Number));
				mTimeout = Timeout_2Secs;
			} else {
				mCurrentRequestChannelLevelForChannelForArea = null;
				mStatus = IRSiteDataManager_Status.iRSiteDataManager_Status_Connected;
			}

		}
		
		public void ProcessTimeoutTimer ()
		{
			// The countdown drops on every tick whatever the status is. Only the states below act
			// when it hits exactly zero.
			mTimeout--;
			
			switch (mStatus) {
				case IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForGT:
				case IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForHello:
				case IRSiteDataManager_Status.iRSiteDataManager_Status_WaitingForConfigList:
				case IRSiteDataManager_Status.iRSiteDataManager_Status_DownloadingConfigFile:
				case IRSiteDataManager_Status.iRSiteDataManager_Status_LoadingConfigFile:
					if (mTimeout == 0) {
						Disconnect("Connection Timed Out");
					}
					break;
				case IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingAreaScenes:
				case IRSiteDataManager_Status.iRSiteDataManager_Status_RequestingChannelLevels:
					// In the sweep states a timeout skips to the next item instead of
					// disconnecting.
					if (mTimeout == 0) {
						RequestNextAreaSceneAndLevel ();
					}
					break;
			}
		}

		/// <summary>
		/// Hello payload: UInt32 17, UInt16 version 0, UInt16 type 0, UInt32 18, password offset
		/// (18 or 0) as UInt32, and password byte length as UInt16. The encrypted UTF-8 password
		/// follows; for example "pass" gives 22 bytes with a length field of 4.
		/// </summary>
		private byte[] ConstructHelloServerMessage (string password)
		{
			byte[] cmessage = new byte[18 + Encoding.UTF8.GetByteCount (password)];
			byte[] size = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)17));
			byte[] version = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt16)0));
			byte[] type = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt16)0));
			byte[] sn = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)18));
			byte[] pw;
			byte[] pl;
			byte[] phw = null;
			if (password.Length > 0) {
				pw = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)18));
				pl = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt16)Encoding.UTF8.GetByteCount (password)));
				phw = Encoding.UTF8.GetBytes (password);
				Blowfish b = new Blowfish (BLOWFISHKEY);
				b.EncryptDataInPlace (phw);
			} else {
				pw = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)0));
				pl = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt16)0));
			}
			Array.Copy (size, 0, cmessage, 0, 4);
			Array.Copy (version, 0, cmessage, 4, 2);
			Array.Copy (type, 0, cmessage, 6, 2);
			Array.Copy (sn, 0, cmessage, 8, 4);
			Array.Copy (pw, 0, cmessage, 12, 4);
			Array.Copy (pl, 0, cmessage, 16, 2);
			if (phw != null) {
				Array.Copy (phw, 0, cmessage, 18, phw.Length);
			}
			return cmessage;
		}
					
		/// <summary>
		/// Time of the last send, written by MarkCommTime and read through a lock because callers
		/// may be on other threads.
		/// </summary>
		private DateTime m_LastCommTime = DateTime.MinValue;

		/// <summary>
		/// PumpTick sends a keep-alive once nothing has been sent for more than this 1 s.
		/// </summary>
		internal readonly static TimeSpan CONN_CHECK_PACKET_RATE = new TimeSpan(0,0,0,0,1000);

		private readonly object dateLock = new object();
		
		public DateTime LastCommTime {
		    get {
		        lock (dateLock) { //CRITICAL SECTION
		            return m_LastCommTime;
		        }
		    }
		}

		/// <summary>
		/// Key used both for the hello password and for encrypted packet payloads.
		/// </summary>
		private const string BLOWFISHKEY = "BLOWFISH_KEY_PLACEHOLDER";

		/// <summary>
		/// Does nothing when the socket is down. Header: ID, payload size, flags and a checksum of
		/// the plain payload, then the payload. Encryption happens in place, so the caller's array
		/// is changed after the checksum is taken. For example, an 8-byte request becomes a 24-byte
		/// packet.
		/// </summary>
		private void SendPacket (uint ID, byte[] data, bool encrypted= true)
		{
            if (!IsSocketConnected())
                return;
			int dataSize = 0;
			if (data != null)
				dataSize = data.Length;
			byte[] p = new byte[16 + dataSize];
			byte[] id = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (ID));
			byte[] ds = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)(dataSize)));
			UInt32 flags = 0;
			if (encrypted) {
				flags = flags | ConnectionUtils.PACKETFLAGS_ENCRYPTED;
			}
			byte[] f = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (flags));
			byte[] cs = ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (ConnectionUtils.ChecksumData (data, 0, dataSize)));
	
			if (encrypted) {
				Blowfish b = new Blowfish (BLOWFISHKEY);
				b.EncryptDataInPlace (data);
			}
			
			Array.Copy (id, 0, p, 0, 4);
			Array.Copy (ds, 0, p, 4, 4);
			Array.Copy (f, 0, p, 8, 4);
			Array.Copy (cs, 0, p, 12, 4);
			if(data != null)
				Array.Copy (data, 0, p, 16, data.Length);
		   
			mSocket.SendBytes (p);
			MarkCommTime ();
		}

		public void PumpTick ()
		{
			// The caller must invoke this regularly; it sends an unencrypted empty NOOP when the
			// link has been idle for more than 1 s.
			if ((DateTime.Now - LastCommTime) > CONN_CHECK_PACKET_RATE) {
				if (IsSocketConnected ())
					SendPacket (PACKETID_NOOP, null, false);
			}
		}

		public void MarkCommTime ()
		{
			lock (dateLock) { //CRITICAL SECTION
				m_LastCommTime = DateTime.Now;
			}
		}

        #region Packet Sending
        /// <summary>
        /// Sends a button press for the scene
        /// </summary>
        public void SendButtonActionMessages(DisplayButton b)
        {
            // Action1 is sent before Action2, and both use the button's fade cast to a byte.
            if (b.Action1 != null)
            {
                SendMessagesInVirtualAction(b.Action1, (byte)b.Fade);
            }
            if (b.Action2 != null)
            {
                SendMessagesInVirtualAction(b.Action2, (byte)b.Fade);
            }
        }

        /// <summary>
        /// Sends the button press messages
        /// </summary>
        void SendMessagesInVirtualAction(VirtualAction a, byte Fade)
        {
            // Only one kind is sent per action, in priority order: scene, then CAN message, then
            // sequence.
            if (a.Scene != null)
            {
                SendPacket_VIRT_SelectScene(a.Scene.Area.Number, a.Scene.Number, Fade);
            }
            else if (a.Message != null)
            {
                SendCANMessage(a.Message);
            }
            else if (a.Sequence != null)
            {
                SendPacket_RunSequence(a.Sequence);
            }
        }

		/// <summary>
		/// Sends the packet request area scene.
		/// </summary>
		/// <param name="AreaNumber">Area number.</param>
		public void SendPacket_RequestAreaScene (UInt32 AreaNumber)
		{
			// Each request payload starts with its own length, here 8, followed by the area.
			byte[] p = new byte[8];
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)p.Length)), 0, p, 0, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (AreaNumber)), 0, p, 4, 4);
			SendPacket (PACKETID_REMOTE_CURRENT_AREA_SCENE_REQUEST, p, true);
		}

		public void SendPacket_RequestChannelLevel (UInt32 AreaNumber, UInt32 ChannelNumber)
		{
		    // 12-byte payload of length, area and channel.
		    byte[] p = new byte[12];
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)p.Length)), 0, p, 0, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (AreaNumber)), 0, p, 4, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (ChannelNumber)), 0, p, 8, 4);
			SendPacket (PACKETID_REMOTE_CURRENT_AREA_CHANNEL_LEVEL_REQUEST, p, true);

		}

		/// <summary>
		/// Asks for the target level of an area (used to determine if a scene was giemmed)
		/// </summary>
		/// <param name="AreaNumber">Area number.</param>
		/// <param name="ChannelNumber">Channel number.</param>
		public void SendPacket_RequestChannelTargetLevels (UInt32 AreaNumber, UInt32 ChannelNumber)
		{
			// Used by the level sweep; replies arrive as the area channel level response.
			byte[] p = new byte[12];
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)p.Length)), 0, p, 0, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (AreaNumber)), 0, p, 4, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (ChannelNumber)), 0, p, 8, 4);
			SendPacket (PACKETID_REMOTE_CURRENT_TARGET_LEVEL_REQUEST, p, true);
		}

		public void SendPacket_VIRT_SelectScene (UInt32 AreaNumber, UInt32 SceneNumber, byte Fade)
		{
			// 13-byte payload with the fade byte at index 12.
			byte[] p = new byte[13];
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)p.Length)), 0, p, 0, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (AreaNumber)), 0, p, 4, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (SceneNumber)), 0, p, 8, 4);
			p [12] = Fade;
			SendPacket (PACKETID_VIRT_SELECT_SCENE, p, true);
		}

        /// <summary>
        /// Sends the cAN message_ current scene. Used to re-init all objects into reflective scene mode
        /// </summary>
        public void SendCANMessage_CurrentScene(uint areaNumber)
        {
            ConnectionUtils.CANMessageData cmd = new ConnectionUtils.CANMessageData((uint)ConnectionUtils.CANMessageIDs.CAN_SELECTCONFIGURATION)
            {
                DLC = 3
            };
            // The area is split big-endian, for example 300 → 0x01,0x2C. Command byte 3 in Data[2]
            // asks for the current scene.
            cmd.Data[0] = (byte)((areaNumber >> 8) & 0xff);
            cmd.Data[1] = (byte)(areaNumber & 0xff);
            cmd.Data[2] = 0x03;
            SendCANMessage(cmd);
        }

        /// <summary>
        /// Sends the raise lower command
        /// </summary>
        public void SendMessage_IncrementLevel(VirtualScene scene, bool increment) {
            if (CurrentConfig == null) {
                return;
            }

            // Seven data bytes: area high and low, two zero bytes, 2 to raise or 3 to lower, then
            // the config's offset and fade, each cast to a byte.
            ConnectionUtils.CANMessageData cmd = new ConnectionUtils.CANMessageData((uint)ConnectionUtils.CANMessageIDs.CAN_VIRTUALCHANNELCTRLCONFIG)
            {
                DLC = 7
            };
            cmd.Data[0] = (byte)((scene.Area.Number >> 8) & 0xff);
            cmd.Data[1] = (byte)(scene.Area.Number & 0xff);
            cmd.Data[2] = 0;
            cmd.Data[3] = 0;
            cmd.Data[4] = (byte)(increment ? 0x02 : 0x03);
            cmd.Data[5] = (byte)CurrentConfig.RaiseLowerOffset;
            cmd.Data[6] = (byte)CurrentConfig.RaiseLowerFade;
            SendCANMessage(cmd);
        }

        /// <summary>
        /// Send the packet versiion of the sequence command
        /// </summary>
        public void SendPacket_RunSequence(Sequence seq) {
            // Length 12, sequence number as UInt32, segment byte, node byte, then the step as a
            // big-endian UInt16.
            byte[] p = new byte[12];
            Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)p.Length)), 0, p, 0, 4);
            Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)seq.Number)), 0, p, 4, 4);
            p [8] = (byte)seq.Segment;
            p [9] = (byte)seq.Node;
            Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt16)seq.Step)), 0, p, 10, 2);
            SendPacket (PACKETID_VIRT_SEQUENCE_RUN, p, true);
        }


		/// <summary>
		/// Tracks the one monitored area so repeat requests can be skipped.
		/// </summary>
		uint mCurrentMonitoringArea = 0;
		bool mMonitorAreaActive = false;
		
		public void SendPacket_MonitorAreaChannels(UInt32 area) {
			// Asking again for the area already being watched sends nothing; asking for a new area
			// replaces it. The payload is [12, 1, area].
			if (mMonitorAreaActive && (area == mCurrentMonitoringArea))
				return;
			
			mCurrentMonitoringArea = area;
			mMonitorAreaActive = true;
			
			byte[] p = new byte[12];
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)p.Length)), 0, p, 0, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)1)), 0, p, 4, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (mCurrentMonitoringArea)), 0, p, 8, 4);
			
			SendPacket (PACKETID_REMOTE_MONITOR_CURRENT_AREA_LEVELS, p, true);
		}
		
		public void ClearMonitorAreaChannels() {
			// The stop packet [8, 0] is sent only when monitoring is active.
			if (!mMonitorAreaActive)
				return;
			mMonitorAreaActive = false;
			
			byte[] p = new byte[8];
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)p.Length)), 0, p, 0, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32) 0)), 0, p, 4, 4);
			SendPacket (PACKETID_REMOTE_MONITOR_CURRENT_AREA_LEVELS, p, true);
		}

        /// <summary>
        /// Sends the legacy style of CAN message
        /// </summary>
        public void SendCANMessage(CANMessage canMessage)
        {
            ConnectionUtils.CANMessageData msg = new ConnectionUtils.CANMessageData((uint)(canMessage.ID))
            {
                DLC = (byte)canMessage.DLC
            };
            // Copies just DLC bytes from the message's Data, so Data must hold at least that many.
            Array.Copy(canMessage.Data, msg.Data, (int)msg.DLC);
            SendCANMessage(msg);
        }

		void SendCANMessage (ConnectionUtils.CANMessageData canMessage)
		{
			// The message buffer is encrypted in place by SendPacket.
			SendPacket (PACKETID_CANCOMMAND, canMessage.Buffer, true);
		}

		public void SendPacket_SetChannelLevel (UInt32 area, UInt32 channel, byte level)
		{
			byte[] p = new byte [13];
			// 13-byte payload with the level byte at index 12.
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)p.Length)), 0, p, 0, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (area)), 0, p, 4, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (channel)), 0, p, 8, 4);
			p [12] = level;
			SendPacket (PACKETID_REMOTE_CURRENT_LEVEL_SET, p, true);
		}
		
		/// <summary>
		/// Tells cue to "record the current scene levels" for the realized levels of the channels we set
		/// Used by the Scene Editor after modifying a variety of dimmer levels
		/// We still need to send all the set level packets first
		/// </summary>
		public void SendPacket_SaveChannelLevels (VirtualArea area)
		{
			// Copies each channel's live level into its stored scene level first, so the local
			// model matches what the save records. The payload is [8, area].
			foreach (DisplayItem item in area.Channels) {
				if (item.DisplayType == DisplayItemType.Channel) {
					VirtualChannel channel = (VirtualChannel)item;
					channel.CurrentSceneLevel = channel.CurrentChannelLevel;
				}
			}

			byte[] p = new byte [8];
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes ((UInt32)p.Length)), 0, p, 0, 4);
			Array.Copy (ConnectionUtils.ToNetworkOrder (BitConverter.GetBytes (area.Number)), 0, p, 4, 4);
			SendPacket (PACKETID_REMOTE_SAVE_LEVELS, p, true);
		}
		#endregion
	}
}
