/*
 * Represents a genre or a saved search that downloads its station list through the background
 * loader it derives from and keeps the parsed stations. The download goes to a per-genre XML file
 * in the config folder. When it finishes, ExecuteHandlingTarget parses that file into the station
 * list and deletes it. An hourly timer repeats the last download while enabled; reading
 * StationList, ClearStationList and StopDownloads all switch it off.
 */
using System.Collections.Generic;
using System.Timers;
using System.Net;

using Log = MediaPortal.GUI.Library.Log;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;

namespace ShoutcastDirectoryPlugin
{
  class SDgenre : SDbackGroundLoader
  {
    private string m_GenreName = "";
    /// <summary>
    /// Stays -1 unless the search constructor supplies a number.
    /// </summary>
    private int m_SearchNr = -1;
    /// <summary>
    /// The public field and the IsSearch property read and write the same flag.
    /// </summary>
    public bool m_IsSearch = false;
    private System.Timers.Timer m_ReloadTimer;
    private List<SDstation> m_StationList;

    #region Constructors

    public SDgenre()
      : this("")
    {
    }

    public SDgenre(SDgenre aGenre)
    {
      m_GenreName = aGenre.m_GenreName;
      // the copy downloads to the genre's own file, as its name gives it
      TargetFile = aGenre.TargetFile;
      // A copy of the source list: the station objects themselves are shared, not copied. The field
      // is read, so the source's timer keeps running.
      m_StationList = new List<SDstation>(aGenre.m_StationList);
      LastUrl = aGenre.LastUrl;
      IsSearch = aGenre.IsSearch;
      m_SearchNr = aGenre.m_SearchNr;
      // 1 * 60 * 60 * 1000 ms is 3,600,000 ms, one hour.
      m_ReloadTimer = new System.Timers.Timer(1 * 60 * 60 * 1000);
      InitTimer();
      // A new timer starts disabled, so the copy reloads only if the source's timer was on.
      TimerEnabled = aGenre.TimerEnabled;
    }

    public SDgenre(string aGenreName)
    {
      m_GenreName = aGenreName;
      m_StationList = new List<SDstation>();
      // An empty name uses stations.xml; any other name uses stations-<name>.xml, with invalid
      // characters replaced.
      if ("" == aGenreName)
      {
        TargetFile = Config.GetFolder(Config.Dir.Config) + @"\stations.xml";
      }
      else
      {
        TargetFile = Config.GetFolder(Config.Dir.Config) + @"\stations-" + ToFileNamePart(aGenreName) + @".xml";
      }
      m_ReloadTimer = new System.Timers.Timer(1 * 60 * 60 * 1000);
      InitTimer();
    }

    /// <summary>
    /// Replaces each character not allowed in file names with an underscore, so "Rock/Pop" becomes
    /// "Rock_Pop"; null gives an empty string.
    /// </summary>
    private static string ToFileNamePart(string aName)
    {
      if (null == aName) return "";
      char[] invalid = System.IO.Path.GetInvalidFileNameChars();
      char[] chars = aName.ToCharArray();
      for (int i = 0; i < chars.Length; i++)
      {
        if (System.Array.IndexOf(invalid, chars[i]) >= 0) chars[i] = '_';
      }
      return new string(chars);
    }

    public SDgenre(string aGenreName, bool isSearch)
      : this(aGenreName)
    {
      m_IsSearch = isSearch;
    }

    public SDgenre(string aGenreName, bool isSearch, int searchNr)
      : this(aGenreName)
    {
      m_IsSearch = isSearch;
      m_SearchNr = searchNr;
    }

    #endregion

    #region Properties

    public string GenreName
    {
      get { return m_GenreName; }
      set
      {
        m_GenreName = value;
        // Always uses the stations- prefix, so setting an empty name here gives stations-.xml,
        // unlike the constructor.
        TargetFile = Config.GetFolder(Config.Dir.Config) + @"\stations-" + ToFileNamePart(value) + @".xml";
      }
    }

    public bool IsSearch
    {
      get { return m_IsSearch; }
      set { m_IsSearch = value; }
    }

    public List<SDstation> StationList
    {
      get
      {
        // Any read of the list switches off the hourly reload.
        TimerEnabled = false;
        return m_StationList;
      }
    }

    public bool TimerEnabled
    {
      get { return m_ReloadTimer.Enabled; }
      set { m_ReloadTimer.Enabled = value; }
    }

    public int SearchNr
    {
      get { return m_SearchNr; }
      set { m_SearchNr = value; }
    }

    #endregion

    #region Methods
    public void AddStation(SDstation aStation)
    {
      // The list stores a new station built from the given one.
      SDstation newStation = new SDstation(aStation);
      m_StationList.Add(newStation);
    }

    public void ClearStationList()
    {
      m_ReloadTimer.Enabled = false;
      m_StationList.Clear();
    }

    /// <summary>
    /// Runs the UI message loop once for each progress event while the download lasts, so the UI
    /// stays responsive and the handler returns at once.
    /// </summary>
    protected override void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
      using (new MediaPortal.GUI.Library.WaitCursor())
      {
        if (IsDownloading== true)
        {
          MediaPortal.GUI.Library.GUIWindowManager.Process();
        }
      }
    }

    public void DownloadSearchStations(string aSearchString)
    {
      ExecuteDownload(SDconfiguration.SearchXmlUrl(aSearchString));
    }

    public void DownloadStations()
    {
      ExecuteDownload(SDconfiguration.StationsXmlUrl(m_GenreName));
    }

    protected override bool ExecuteHandlingTarget()
    {
      // This empties the list object that callers may hold from StationList before the field is
      // pointed at the parsed list, so those old references end up empty.
      m_StationList.Clear();
      switch (m_DownloadType)
      {
        case TDownloadType.fileDownload:
          // An unreadable or partly broken file gives an empty or partial list, and the method
          // still returns true.
          m_StationList = SDxmlParser.ParseForStations(TargetFile);
          try
          {
            // Errors while deleting are ignored; the parsed stations are kept either way.
            System.IO.File.Delete(TargetFile);
          }
          catch { }
          return true;
        // Data downloads are not handled and report false.
        case TDownloadType.dataDownload:
          return false;
        default:
          return false;
      }
    }

    ~SDgenre()
    {
      StopDownloads();
    }

    private void InitTimer()
    {
      m_ReloadTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
      // AutoReset keeps the reload firing every hour until the timer is disabled.
      m_ReloadTimer.AutoReset = true;
    }

    /// <summary>
    /// Runs on a timer thread and repeats whatever download the base class last executed.
    /// </summary>
    private void OnTimedEvent(object source, ElapsedEventArgs e)
    {
      Log.Info("Shoutcast: reloading " + m_GenreName);
      ExecuteLastDownload();
    }

    public void RemoveStation(string aStationId)
    {
      foreach (SDstation s in m_StationList)
      {
        if (aStationId == s.StationId)
        {
          m_StationList.Remove(s);
          // The loop stops after the first removal; continuing a foreach over a list that has just
          // changed would throw.
          break;
        }
      }
    }

    /// <summary>
    /// Stops the timer, then asks each station in the list to stop its own downloads.
    /// </summary>
    public void StopDownloads()
    {
      m_ReloadTimer.Enabled = false;
      foreach (SDstation s in m_StationList)
      {
        s.StopDownloads();
      }
    }

    #endregion
  }
}
