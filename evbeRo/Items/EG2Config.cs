/*
 * Keeps one configuration's display items with its fade and raise/lower settings and a password
 * store, and updates item state in bulk: finding an area by number, hiding Raise / Lower,
 * selecting the current scene's button, mirroring a scene change onto other areas' scene buttons
 * and setting password-known flags. Each pass casts items by DisplayType, so an item's DisplayType
 * must match its class.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.Serialization.Json;

namespace evbeRo.Items
{
	public class EG2Config
	{
		/// <summary>
		/// The collection is created once and is readonly, so views bound to Items always keep the
		/// same instance; callers change only its contents.
		/// </summary>
		private readonly ObservableCollection<DisplayItem> mItems = new ObservableCollection<DisplayItem>();

		public ObservableCollection<DisplayItem> Items
		{
			get { return mItems; }
		}

		private int mDefaultFade = 70;
		private int mRaiseLowerOffset = 5;
		private int mRaiseLowerFade = 10;
		private readonly SitePasswords mPasswordMgr = new SitePasswords ();

		public int DefaultFade {
			get{ return mDefaultFade;}
			set { mDefaultFade = value;}
		}

		public int RaiseLowerOffset {
			get{ return mRaiseLowerOffset;}
			set { mRaiseLowerOffset = value;}
		}

		public int RaiseLowerFade {
			get{ return mRaiseLowerFade;}
			set { mRaiseLowerFade = value;}
		}

		public SitePasswords PasswordManager { get { return mPasswordMgr; } }

		public VirtualArea FindArea(uint number)
		{
			// Returns the first area whose Number matches, or null when none does; an item typed
			// Area that is not a VirtualArea makes the cast throw.
			return Items.Where (d => d.DisplayType == DisplayItemType.Area && ((VirtualArea)d).Number == number).FirstOrDefault () as VirtualArea;
		}


		public void HideAllRaiseLower()
		{
			foreach(var i in Items)
			{
				// The setter notifies on every assignment, so every item raises RaiseLowerVisible
				// even when it was already false.
				i.RaiseLowerVisible = false;
			}
		}

		public void HighlightCurrentSceneInMainTier(VirtualScene currentScene)
		{
			foreach(var i in Items)
			{
				if(i.DisplayType == DisplayItemType.Button)
				{
					var button = (DisplayButton)i;
					// Example: current scene 3 in area 1 selects the button for scene 3 of area 1,
					// clears the one for scene 4 of area 1 and leaves area 2's buttons untouched.
					// A null currentScene changes nothing.
					if(button.Scene != null && currentScene != null && button.Scene.Number == currentScene.Number && button.Scene.Area.Number == currentScene.Area.Number)
					{
						i.RaiseLowerVisible = button.CanRaiseLower;
						i.ItemIsSelected = true;
					}
					else if (currentScene != null && button.Scene != null && button.Scene.Area.Number == currentScene.Area.Number)
					{
						i.RaiseLowerVisible = false;
						i.ItemIsSelected = false;
					}
				}
			}
		}

		public void ReflectSceneChangeForNonLocalScenesInAreas(ushort c_Area, byte c_CurrentScene)
		{
			// Walks the app's current connection config rather than this object's Items, and looks
			// only at its top-level VirtualArea items.
			foreach (var d in ((App)Application.Current).ConnMgr.CurrentConfig.Items)
			{
				if (d is VirtualArea)
				{
					foreach (var otherScene in (d as VirtualArea).GetAllNonLocalScenesForArea(c_Area))
					{
						// Only scenes numbered c_CurrentScene get their button selected; every
						// other returned scene's button is deselected and its Raise / Lower
						// hidden.
						if (otherScene.Number == c_CurrentScene)
						{
							otherScene.ParentButton.ItemIsSelected = true;
							otherScene.ParentButton.RaiseLowerVisible = otherScene.ParentButton.CanRaiseLower;
						}
						else
						{
							otherScene.ParentButton.ItemIsSelected = false;
							otherScene.ParentButton.RaiseLowerVisible = false;
						}
					}
				}
			}
		}

		private IEnumerable<VirtualArea> AllRootAreas { get { return ((App)Application.Current).ConnMgr.CurrentConfig.Items.Where (a => a is VirtualArea).Select(a=>a as VirtualArea); } }

		public void MarkItemsUnlockedFromSavedPassword()
		{
			foreach(var i in Items)
			{
				switch (i.DisplayType)
				{
				case DisplayItemType.Area:
					var area = ((VirtualArea)i);
					// A null password leaves its known flag as it was.
					if (area.AccessPassword != null)
					{
						area.AccessPasswordKnown = PasswordManager.SavedPasswordInDefinitions (area.AccessPassword);
					}
					if (area.EditPassword != null)
					{
						area.EditPasswordKnown = PasswordManager.SavedPasswordInDefinitions (area.EditPassword);
					}

					if (area.SavePassword != null)
					{
						area.SavePasswordKnown = PasswordManager.SavedPasswordInDefinitions (area.SavePassword);
					}

					// Only buttons directly in the area's DisplayItems are checked; areas nested
					// inside it are not walked.
					foreach(var b in area.DisplayItems)
					{
						if (b.DisplayType == DisplayItemType.Button)
						{
							DisplayButton button = ((DisplayButton)b);
							if (button.ActivatePassword != null)
							{
								button.ActivatePasswordKnown = PasswordManager.SavedPasswordInDefinitions (button.ActivatePassword);
							}
						}
					}
					break;

				case DisplayItemType.Button:
					{
						DisplayButton button = ((DisplayButton)i);
						if (button.ActivatePassword != null)
						{
							button.ActivatePasswordKnown = PasswordManager.SavedPasswordInDefinitions (button.ActivatePassword);
						}
						break;
					}
				}
			}
		}

	}
}
