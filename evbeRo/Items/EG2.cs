/*
 * Represents a network gateway entry with address, port, name and password. It is bound to the UI
 * through PropertyChanged and serialisable to XML, except for members marked XmlIgnore. The
 * four-argument constructor builds a real gateway entry. The parameterless one, which
 * XmlSerializer also needs, builds a manual-add separator row with Port -1 so the port and info
 * texts come out empty. Both constructors stamp LastTickCount and call AddCommand, whose command
 * publishes the instance through MessagingCenter under "AddEG2".
 */
using System;
using System.Net.Sockets;
using System.Windows.Input;
using System.Xml.Serialization;
using Xamarin.Forms;
using System.ComponentModel;


namespace evbeRo.Items
{
  public class EG2 : INotifyPropertyChanged
  {
    #region Private Vars

    private string mLockImage = "";
    private string mIP = "";
    private string mDisplayName = "";
    private string mPassword = "";
    /// <summary>
    /// The field is ignored, but the AutoStart property is not, so the value is still written to
    /// XML through the property.
    /// </summary>
    [XmlIgnoreAttribute]
    public bool mAutoStart = false;
    private bool mManualAddSep = false;
    private int mPort = 0;
    private bool mDiscovered;

    [XmlIgnoreAttribute]
    public ICommand OnViewCommand { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Set from Environment.TickCount, milliseconds since system start, which wraps after about
    /// 24.9 days.
    /// </summary>
    [XmlIgnoreAttribute]
    public int LastTickCount
    {
      get;
      set;
    }
    #endregion
    #region Public Vars

    public bool AutoStart
    {
      get
      {
        return mAutoStart;
      }

      set
      {
        mAutoStart = value;
      }
    }

    public bool IsManualAddSeperator
    {
      get
      {
        return mManualAddSep;
      }
      set
      {
        mManualAddSep = value;
      }
    }
    public string LockImage
    {
      get
      {
        return mLockImage;
      }
      set
      {
        mLockImage = value;
        OnPropertyChanged("LockImage");
      }
    }

    public string IP
    {
      get
      {
        return mIP;
      }
      set
      {
        mIP = value;
        // InfoText is built from IP, so its binding is told to refresh.
        OnPropertyChanged("InfoText");
      }
    }
    public string DisplayName
    {
      get
      {
        return mDisplayName;
      }
      set
      {
        mDisplayName = value;
        OnPropertyChanged("DisplayName");
      }
    }
    public string Password
    {
      get
      {
        return mPassword;
      }
      set
      {
        mPassword = value;
      }
    }
    public int Port
    {
      get
      {
        return mPort;
      }
      set
      {
        mPort = value;
        OnPropertyChanged("InfoText");
        OnPropertyChanged("PortText");
      }
    }
    [XmlIgnoreAttribute]
    public string IPText
    {
      get
      {
        return "IP: " + IP;
      }
    }
    [XmlIgnoreAttribute]
    public string PortText
    {
      get
      {
        // A Port of -1, as set for separator rows, gives an empty string; 0 and above give e.g.
        // "Port: 80".
        if (Port >= 0)
          return "Port: " + Port.ToString();
        else
          return "";
      }
    }
    public string InfoText
    {
      get
      {
        if (Port >= 0)
          return "IP: " + IP + " Port: " + Port.ToString();
        else
          return "";
      }
    }

    [XmlIgnoreAttribute]
    public bool InfoTextVisible
    {
      // The getter reads the app config on each call, while the setter discards its value and only
      // raises a change, so assigning anything makes bound views re-read the setting.
      get
      {
        return ((App)evbeRo.App.Current).Config.DisplayConfigData.ItemIsActive;
      }
      set
      {
        OnPropertyChanged("InfoTextVisible");
      }
    }

    #endregion

    /// <summary>
    /// Setters fire PropertyChanged here, but nothing can be subscribed yet, so those calls do
    /// nothing; Discovered is true unless false is passed.
    /// </summary>
    public EG2(string ip, string name, string password, int port, bool discovered = true)
    {
      Discovered = discovered;
      IsManualAddSeperator = false;
      IP = ip;
      DisplayName = name;
      Password = password;
      Port = port;
      LastTickCount = Environment.TickCount;
      AddCommand();
    }
    #region Default Constructors

    public EG2()
    {
      IsManualAddSeperator = true;
      // The chained assignment sets all three to the empty string through their setters.
      IP = DisplayName = Password = "";
      Port = -1;
      LastTickCount = Environment.TickCount;
      AddCommand();
    }

    public void AddCommand()
    {
      // The command's parameter id is unused; the message carries this instance as sender.
      OnViewCommand = new Command(id =>
      {
        MessagingCenter.Send<Items.EG2>(this, "AddEG2");
      });
    }
    #endregion

    public override string ToString()
    {
      if (DisplayName == null)
      {
        return IP + Port.ToString();
      }
      else
      {
        return DisplayName;
      }
    }

    public bool Discovered    {
      get     {
        return mDiscovered;
      }
      set     {
        mDiscovered = value;
      }
    }
  }
}
