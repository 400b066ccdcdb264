/*
 * Holds one site configuration file's ID, size, password state and name for display in a bound
 * list. Setting FileName derives DisplayName, and setting Password raises a change for LockImage
 * so the bound icon refreshes; the other setters raise nothing. LockImage, InfoText and
 * InfoTextVisible are worked out on every read, the last from the running app's config.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace evbeRo.Util
{
  public class SiteConfigFile : INotifyPropertyChanged
  {
    private uint mID;
    private uint mFileSize;
    private bool mPasswordRequired;
    private bool mSavePasswordOnSuccess;
    private string mPassword;
    private bool mDemo;


    private string mFileName = "";
    /// <summary>
    /// Joins ID and FileName with no separator, e.g. ID 12 and "a.xml" gives "12a.xml".
    /// </summary>
    public string UniquePasswordKey
    {
      get
      {
        return ID.ToString() + FileName;
      }
    }

    public uint ID
    {
      get
      {
        return mID;
      }
      set
      {
        mID = value;
      }
    }

    public uint FileSize
    {
      get
      {
        return mFileSize;
      }
      set
      {
        mFileSize = value;
      }
    }
    public bool PasswordRequired
    {
      get
      {
        return mPasswordRequired;
      }
      set
      {
        mPasswordRequired = value;
      }
    }

    public bool ShowPasswordRequired
    {
      get
      {
        return mPasswordRequired;
      }
    }

    public bool SavePasswordOnSuccess
    {
      get
      {
        return mSavePasswordOnSuccess;
      }
      set
      {
        mSavePasswordOnSuccess = value;
      }
    }

    /// <summary>
    /// Empty when no password is required; otherwise "unlock.png" once Password is non-null and
    /// "lock.png" while it is null.
    /// </summary>
    public string LockImage
    {
      get
      {
        if (ShowPasswordRequired)
        {
          if (Password != null)
          {
            return "unlock.png";
          }
          else
          {
            return "lock.png";
          }
        }

        return "";
      }
    }


    /// <summary>
    /// Public so callers can raise changes for properties whose setters raise none; does nothing
    /// when no handler is subscribed.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public string FileName
    {
      get
      {
        return mFileName;
      }
      set
      {
        mFileName = value;
        // Replace removes every ".xml" occurrence, not just a trailing one, e.g. "a.xml.xml"
        // becomes "a"; a null value throws here because Replace is called on it.
        DisplayName = FileName.Replace(".xml", "");
      }
    }



    public string DisplayName { get; set; }

    public string Password
    {
      get
      {
        return mPassword;
      }
      set
      {
        mPassword = value;
        // Raises only LockImage, since the icon depends on whether a password is held.
        OnPropertyChanged("LockImage");
      }
    }

	public bool Demo 
	{
		get
		{
			return mDemo;
		}
		set
		{
			mDemo = value;
		}
	}

	public string InfoText
	{
		get 
		{
			return "Size: " + FileSize.ToString() + " bytes";
		}
	}

    public event PropertyChangedEventHandler PropertyChanged;

    public override string ToString()
    {
		// E.g. DisplayName "Home", ID 3 and size 512 give "Home_3512".
		return DisplayName + "_" + ID.ToString() + FileSize.ToString();
    }

    public bool InfoTextVisible
    {
      get
      {
        // Read fresh on each get, so bindings see a new value only when they query again.
        return ((App)evbeRo.App.Current).Config.DisplayConfigData.ItemIsActive;
      }

    }
  }
}
