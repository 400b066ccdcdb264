/*
 * Builds an EG2Config object model from an XML stream in one forward pass of an XmlReader.
 * ProcessConfigData drives the read loop. It hands each start tag to ProcessElement and each end
 * tag to ProcessEndElement. Both share the reader and a set of current fields (area, button,
 * password, channels flag) that give later elements their parent. Start tags create objects and
 * fill them from attributes, and end tags clear the matching current field. Areas named by a scene
 * before their own Area element are created early in mVirtualList and taken over when that element
 * arrives.
 */
using System;
using System.Xml;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace evbeRo.Items
{
	public class XMLParser
	{
		/// <summary>
		/// Returns true with the filled config once the whole stream is read. Any exception, such
		/// as malformed XML or a value that fails int.Parse, byte.Parse or hex conversion, ends the
		/// read and returns false with config left null.
		/// </summary>
		public bool ProcessConfigData (StreamReader xmlMemStream, out EG2Config config)
		{
			config = null;
			// Created fresh on each call. The handlers write into it through the eg2Config
			// property, and it is handed out only after the loop finishes.
			eg2Config = new EG2Config ();
			try
			{
				mXReader = XmlReader.Create (xmlMemStream);

				// Handlers move the reader onto attributes with MoveToNextAttribute. The next Read
				// continues after the element, so each element is handled once.
				while (mXReader.Read ())
				{
					switch (mXReader.NodeType)
					{
						case XmlNodeType.Element:
							ProcessElement (mXReader.Name);
							break;
						case XmlNodeType.EndElement:
							ProcessEndElement (mXReader.Name);
							break;
					}
				}
			}
			catch (Exception)
			{
				return false;
			}

			config = eg2Config;
			return true;
		}

		private void ProcessElement (string elementName)
		{
			// The name variable is reused for each attribute name in the loops below. Unrecognised
			// attributes are skipped everywhere.
			string name = mXReader.Name;
			switch (name)
			{
				case "Config":
					// Numbers go through int.Parse, so a non-numeric value aborts the whole parse.
					while (mXReader.MoveToNextAttribute ())
					{
						name = mXReader.Name;
						switch (name)
						{
							case "DefaultFade":
								eg2Config.DefaultFade = int.Parse (mXReader.Value);
								break;
							case "RaiseLowerOffset":
								eg2Config.RaiseLowerOffset = int.Parse (mXReader.Value);
								break;
							case "RaiseLowerFade":
								eg2Config.RaiseLowerFade = int.Parse (mXReader.Value);
								break;
						}
					}
					break;

				case "Passwords":
					// Outside an Area, a Passwords element is ignored.
					if (mCurrentParsingArea != null)
					{
						while (mXReader.MoveToNextAttribute ())
						{
							name = mXReader.Name;
							switch (name)
							{
								case "Access":
									mCurrentParsingArea.AccessPassword = mXReader.Value;
									break;
								case "Edit":
									mCurrentParsingArea.EditPassword = mXReader.Value;
									break;
								case "Save":
									mCurrentParsingArea.SavePassword = mXReader.Value;
									break;
							}
						}
					}
					break;

				case "Section":
					{
						Section newSection = new Section ();
						if (mCurrentParsingArea != null)
						{
							// mChannelsSectionActive is set by a Channel element and cleared at
							// </Channels>. A Section therefore goes into Channels only after a
							// Channel has been read. Otherwise it becomes a display item, or a
							// top-level item outside any area.
							if (mChannelsSectionActive)
								mCurrentParsingArea.Channels.Add (newSection);
							else
								mCurrentParsingArea.DisplayItems.Add (newSection);
						}
						else
							eg2Config.Items.Add (newSection);

						while (mXReader.MoveToNextAttribute ())
						{
							name = mXReader.Name;
							if (name == "Name")
								newSection.Name = mXReader.Value;
						}
					}
					break;

				case "PasswordDef":
					while (mXReader.MoveToNextAttribute ())
					{
						name = mXReader.Name;
						if (name == "Name")
						{
							// Later Password elements add their values to this password until
							// </PasswordDefs> clears it.
							mCurrentParsingPassword = eg2Config.PasswordManager.CreatePassword (mXReader.Value);
						}
					}
					break;

				case "Password":
					while (mXReader.MoveToNextAttribute ())
					{
						name = mXReader.Name;
						// A Password read with no current PasswordDef is ignored.
						if (name == "Value" && mCurrentParsingPassword != null)
							mCurrentParsingPassword.AddPassword (mXReader.Value);
					}
					break;

				case "Button":
					// Stays current until </Button>, so Scene, Sequence, Message and ChannelLevel
					// elements read before then attach to it.
					mCurrentParsingButton = new DisplayButton ();
					if (mCurrentParsingArea != null)
					{
						mCurrentParsingArea.DisplayItems.Add (mCurrentParsingButton);
						mCurrentParsingButton.Parent = mCurrentParsingArea;
					}
					else
						eg2Config.Items.Add (mCurrentParsingButton);
					while (mXReader.MoveToNextAttribute ())
					{
						name = mXReader.Name;
						switch (name)
						{
							case "Name":
								mCurrentParsingButton.Name = mXReader.Value;
								break;
							case "Password":
								mCurrentParsingButton.ActivatePassword = mXReader.Value;
								break;
						}
					}
					break;

				case "CurrentScene":
					while (mXReader.MoveToNextAttribute ())
					{
						name = mXReader.Name;
						if (name == "Num")
						{
							// Looks up the scene in the current area, so this element is expected
							// inside an Area. byte.Parse limits Num to 0 to 255, and an unknown
							// number is ignored.
							VirtualScene scene = mCurrentParsingArea.FindScene (byte.Parse (mXReader.Value));
							if (scene != null)
								scene.MakeCurrentScene ();
						}
					}
					break;

				case "Area":
					// A scene met before this area holds a stand-in area of the same number: that one becomes the area
					mCurrentParsingArea = mVirtualList.FirstOrDefault (a => !eg2Config.Items.Contains (a) && a.Number.ToString () == mXReader.GetAttribute ("Num")) ?? new VirtualArea ();
					// Areas already in Items are excluded from the lookup above, so only areas
					// created by a Scene can match. A missing Num attribute gives null, which
					// matches nothing, and a new area is made.
					eg2Config.Items.Add (mCurrentParsingArea);
					while (mXReader.MoveToNextAttribute ())
					{
						name = mXReader.Name;
						switch (name)
						{
							case "Num":
								// Parsed as int and cast to uint, so "-1" becomes 4294967295.
								// Listing the area in mVirtualList lets later scenes find it by
								// number.
								uint nAreaNum = (uint)int.Parse (mXReader.Value);
								mCurrentParsingArea.Number = nAreaNum;
								mVirtualList.Add (mCurrentParsingArea);
								break;
							case "Name":
								mCurrentParsingArea.Name = mXReader.Value;
								break;
							case "CanEdit":
								mCurrentParsingArea.EditAllowed = mXReader.Value.ToLower () == "true";
								break;
						}
					}
					break;

				case "Channel":
					if (mCurrentParsingArea != null)
					{
						// Marks the channel block as open, so following Section elements go into
						// Channels.
						mChannelsSectionActive = true;
						VirtualChannel channel = new VirtualChannel ();
						channel.Area = mCurrentParsingArea;
						mCurrentParsingArea.Channels.Add (channel);
						while (mXReader.MoveToNextAttribute ())
						{
							name = mXReader.Name;
							switch (name)
							{
								case "Num":
									channel.Number = int.Parse (mXReader.Value);
									break;
								case "Name":
									channel.Name = mXReader.Value;
									break;
								case "Type":
									// "dim" in any letter case makes the channel dimmable, and any
									// other value makes it not dimmable.
									channel.Dimmable = mXReader.Value.ToLower () == "dim";
									break;
							}
						}
					}
					break;

				case "ChannelLevel":
					{
						// Attributes are read in document order, so Num must come before Level.
						// With Level="200" Num="4", the level is set on channel 0.
						uint channelNum = 0;
						while (mXReader.MoveToNextAttribute ())
						{
							name = mXReader.Name;
							switch (name)
							{
								case "Num":
									channelNum = uint.Parse (mXReader.Value);
									break;
								case "Level":
									// Applied only inside a current button whose Scene is set.
									if (mCurrentParsingButton != null)
										if (mCurrentParsingButton.Scene != null)
											mCurrentParsingButton.Scene.SetLevel (channelNum, byte.Parse (mXReader.Value));
									break;
							}
						}
					}
					break;

				case "Scene":
					{
						bool exit = false;
						VirtualScene newScene = new VirtualScene ();
						newScene.Area = mCurrentParsingArea;
						// A Scene outside any Button gets its own new button, added to the area or
						// to the top-level items. exit clears it again after the attributes so the
						// next element does not reuse it.
						if (mCurrentParsingButton == null)
						{
							mCurrentParsingButton = new DisplayButton ();
							exit = true;
							if (mCurrentParsingArea == null)
								eg2Config.Items.Add (mCurrentParsingButton);
							else
								mCurrentParsingArea.DisplayItems.Add (mCurrentParsingButton);
						}
						// The first action fills Action1 and the second fills Action2. A third is
						// not stored on the button, although its ParentButton is still set.
						if (mCurrentParsingButton.Action1 == null)
							mCurrentParsingButton.Action1 = new VirtualAction (newScene);
						else if (mCurrentParsingButton.Action2 == null)
							mCurrentParsingButton.Action2 = new VirtualAction (newScene);
						newScene.ParentButton = mCurrentParsingButton;							
						// Name, CanSave, CanRaiseLower and Fade are written to the button, not to
						// the scene.
						while (mXReader.MoveToNextAttribute ())
						{
							name = mXReader.Name;
							switch (name)
							{
								case "Area":		// Will now always be an area number
									uint areaNum = (uint)int.Parse (mXReader.Value);
									// FindArea searches mVirtualList, which holds both defined
									// areas and ones created here. A new area is not added to
									// Items, so a later Area element with this number takes it
									// over.
									VirtualArea virtualArea = FindArea (areaNum);
									if (virtualArea == null)		// Area not yet defined, assume future area def with same num
									{
										VirtualArea newVirtualArea = new VirtualArea ();
										newVirtualArea.Number = areaNum;
										newScene.Area = newVirtualArea;
										mVirtualList.Add (newVirtualArea);
									}
									else
										newScene.Area = virtualArea;
									break;
								case "Num":
									newScene.Number = byte.Parse (mXReader.Value);
									break;
								case "Name":
									mCurrentParsingButton.Name = mXReader.Value;
									break;
								case "CanSave":
									mCurrentParsingButton.CanSave = mXReader.Value.ToLower () == "true";
									break;
								case "CanRaiseLower":
									mCurrentParsingButton.CanRaiseLower = mXReader.Value.ToLower () == "true";
									break;
								case "Fade":
									mCurrentParsingButton.Fade = int.Parse (mXReader.Value);
									break;
							}
						}
						if (exit)
							mCurrentParsingButton = null;
					}
					break;

				case "Sequence":
					{
						bool exit = false;
						Sequence newSequence = new Sequence ();
						// Follows the same implicit-button and action-slot rules as Scene.
						if (mCurrentParsingButton == null)
						{
							mCurrentParsingButton = new DisplayButton ();
							exit = true;
							if (mCurrentParsingArea == null)
								eg2Config.Items.Add (mCurrentParsingButton);
							else
								mCurrentParsingArea.DisplayItems.Add (mCurrentParsingButton);
						}
						if (mCurrentParsingButton.Action1 == null)
							mCurrentParsingButton.Action1 = new VirtualAction (newSequence);
						else if (mCurrentParsingButton.Action2 == null)
							mCurrentParsingButton.Action2 = new VirtualAction (newSequence);
						newSequence.ParentButton = mCurrentParsingButton;						
						while (mXReader.MoveToNextAttribute ())
						{
							name = mXReader.Name;
							switch (name)
							{
								case "Name":
									mCurrentParsingButton.Name = mXReader.Value;
									break;
								case "Num":
									newSequence.Number = int.Parse (mXReader.Value);
									break;
								case "Step":
									newSequence.Step = int.Parse (mXReader.Value);
									break;
								case "Seg":
									newSequence.Segment = int.Parse (mXReader.Value);
									break;
								case "Node":
									newSequence.Node = int.Parse (mXReader.Value);
									break;
							}
						}
						if (exit)
							mCurrentParsingButton = null;
					}
					break;

				case "Message":
					{
						bool exit = false;
						CANMessage newCANMsg = new CANMessage ();
						// Follows the same implicit-button and action-slot rules as Scene.
						if (mCurrentParsingButton == null)
						{
							mCurrentParsingButton = new DisplayButton ();
							exit = true;
							if (mCurrentParsingArea == null)
								eg2Config.Items.Add (mCurrentParsingButton);
							else
								mCurrentParsingArea.DisplayItems.Add (mCurrentParsingButton);
						}
						if (mCurrentParsingButton.Action1 == null)
							mCurrentParsingButton.Action1 = new VirtualAction (newCANMsg);
						else if (mCurrentParsingButton.Action2 == null)
							mCurrentParsingButton.Action2 = new VirtualAction (newCANMsg);
						newCANMsg.ParentButton = mCurrentParsingButton;						
						while (mXReader.MoveToNextAttribute ())
						{
							name = mXReader.Name;
							switch (name)
							{
								case "ID":
									// ID is hex text: "1A3" gives 419. Values above 7FFFFFFF turn
									// negative in the cast to int.
									newCANMsg.ID = (int)Convert.ToUInt32 (mXReader.Value, 16);
									break;
								case "Byte1":
									// Each ByteN stores at index N-1 and sets DLC to N, so DLC
									// ends as the last byte attribute read. Byte1 then Byte2 gives
									// 2, but Byte3 written before Byte1 gives 1.
									newCANMsg.AddDataByte (0, Convert.ToByte (mXReader.Value, 16));
									newCANMsg.DLC = 1;
									break;
								case "Byte2":
									newCANMsg.AddDataByte (1, Convert.ToByte (mXReader.Value, 16));
									newCANMsg.DLC = 2;
									break;
								case "Byte3":
									newCANMsg.AddDataByte (2, Convert.ToByte (mXReader.Value, 16));
									newCANMsg.DLC = 3;
									break;
								case "Byte4":
									newCANMsg.AddDataByte (3, Convert.ToByte (mXReader.Value, 16));
									newCANMsg.DLC = 4;
									break;
								case "Byte5":
									newCANMsg.AddDataByte (4, Convert.ToByte (mXReader.Value, 16));
									newCANMsg.DLC = 5;
									break;
								case "Byte6":
									newCANMsg.AddDataByte (5, Convert.ToByte (mXReader.Value, 16));
									newCANMsg.DLC = 6;
									break;
								case "Byte7":
									newCANMsg.AddDataByte (6, Convert.ToByte (mXReader.Value, 16));
									newCANMsg.DLC = 7;
									break;
								case "Byte8":
									newCANMsg.AddDataByte (7, Convert.ToByte (mXReader.Value, 16));
									newCANMsg.DLC = 8;
									break;
							}
						}
						if (exit)
							mCurrentParsingButton = null;
					}
					break;
			}
		}

		private VirtualArea FindArea (uint areaNumber)
		{
			// Returns the first area with that number, including areas created early by a Scene,
			// or null.
			return (from item in mVirtualList where item.Number == areaNumber select item).FirstOrDefault ();
		}

		private void ProcessEndElement (string elementName)
		{
			// Each end tag clears the state its start tag set. Other end tags are ignored.
			switch (elementName)
			{
				case "Channels":
					mChannelsSectionActive = false;
					break;

				case "PasswordDefs":
					mCurrentParsingPassword = null;
					break;

				case "Area":
					mCurrentParsingArea = null;
					break;

				case "Button":
					mCurrentParsingButton = null;
					break;
			}
		}

		EG2Config eg2Config { get; set; }

		private XmlReader mXReader;
		/// <summary>
		/// Holds each numbered Area and the areas a Scene creates for numbers not yet seen.
		/// FindArea and the Area handler use it to join the two.
		/// </summary>
		private List<VirtualArea> mVirtualList = new List<VirtualArea> ();
		private SitePassword mCurrentParsingPassword;
		private VirtualArea mCurrentParsingArea;
		private DisplayButton mCurrentParsingButton;
		private bool mChannelsSectionActive = false;
	}
}
