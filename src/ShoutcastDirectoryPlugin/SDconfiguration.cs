/*
 * Holds the plugin's settings in static fields shared by all callers: the directory base address,
 * the URL parts appended to it, the notify flag, the recording folder, the user agent and the
 * favourite stations. ReadConfiguration and WriteConfiguration move the scalar settings to and
 * from a settings file in the config folder. loadFavStations and saveFavStations keep the
 * favourites in a separate XML file. The URL methods join the base address, one of the appends and
 * an argument, so reading the configuration before building URLs changes the address they produce.
 * GetUserAgent returns the stored agent or, for the word randomize, a new made-up browser string
 * on each call.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.IO;

using MediaPortal.Profile;
using MediaPortal.GUI.Library;
using MediaPortal.Configuration;

namespace ShoutcastDirectoryPlugin
{
  /// <summary>
  /// Static only; the private constructor keeps instances from being created.
  /// </summary>
  class SDconfiguration
  {
    #region Members - default initialization
    static private string m_BaseAddress = @"http://yp.shoutcast.com/sbin/";
    /// <summary>
    /// Both file paths are fixed at type initialization from the config folder, and reading the
    /// settings does not change them.
    /// </summary>
    static private string m_ConfigFile = String.Format(@"{0}\{1}", Config.GetFolder(Config.Dir.Config), "shoutcastdir.xml");
    static private string m_FavStationsFile = String.Format(@"{0}\{1}", Config.GetFolder(Config.Dir.Config), "shoutcastfav.xml");
    // regular appends, all starting with 'newxml.phtml'
    static private string m_GenreAppend = @"newxml.phtml?genre=";
    static private string m_NewXmlAppend = @"newxml.phtml";
    /// <summary>
    /// Off until ReadConfiguration sets it from the NotifyEnabled key.
    /// </summary>
    static private bool m_NotifyEnabled = false;
    /// <summary>
    /// Points to the config folder until the settings give a RecordPath.
    /// </summary>
    static private string m_RecordPath = Config.GetFolder(Config.Dir.Config);
    static private string m_SearchAppend = @"newxml.phtml?search=";
    static private string m_StreamAppend = @"tunein-station.pls?id=";
    /// <summary>
    /// Replaced by a new list each time an existing favourites file is loaded.
    /// </summary>
    static private List<SDstation> m_FavoritesList = new List<SDstation>();
    /// <summary>
    /// The word randomize makes GetUserAgent build a fresh string on each call; any other value is
    /// returned as is.
    /// </summary>
    static private string m_UserAgent = "randomize";
    #endregion

    #region Constructor
    private SDconfiguration() { }
    #endregion

    #region Properties

    static public string BaseAddress
    {
      get { return m_BaseAddress; }
      set { m_BaseAddress = value; }
    }

    /// <summary>
    /// Returns the live list, so callers can change it in place. After loadFavStations replaces the
    /// list, references taken earlier still point to the old one.
    /// </summary>
    static public List<SDstation> Favorites
    {
      get { return m_FavoritesList; }
    }

    static public string GenreAppend
    {
      get { return m_GenreAppend; }
      set { m_GenreAppend = value; }
    }

    static public string NewXmlAppend
    {
      get { return m_NewXmlAppend; }
      set { m_NewXmlAppend = value; }
    }

    static public bool NotifyEnabled
    {
    get { return m_NotifyEnabled; }
    set { m_NotifyEnabled = value; }
    }
    
    static public string RecordPath
    {
      get { return m_RecordPath; }
      set { m_RecordPath = value; }
    }
  
    static public string SearchAppend
    {
      get { return m_SearchAppend; }
      set { m_SearchAppend = value; }
    }

    static public string StreamAppend
    {
      get { return m_StreamAppend; }
      set { m_StreamAppend = value; }
    }

    static public string UserAgent
    {
      get { return m_UserAgent; }
      set { m_UserAgent = value; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Stations are matched by StationId only, so a station whose id is already present is ignored
    /// even if its other fields differ.
    /// </summary>
    static public void addStationToFav(SDstation aStation)
    {
      // only add one station once
      foreach (SDstation s in m_FavoritesList)
      {
        if (s.StationId == aStation.StationId)
        {
          return;
        }
      }
      // A new station built from the given one is what gets stored.
      SDstation newFavStation = new SDstation(aStation);
      // the remaining fields are no longer valid in the XML results
      newFavStation.Listeners = "0";
      newFavStation.Track = "";
      m_FavoritesList.Add(newFavStation);
    }

    /// <summary>
    /// The base address followed by the NewXmlAppend part, which is newxml.phtml unless the
    /// settings change it.
    /// </summary>
    static public string GenresXmlUrl()
    {
      return m_BaseAddress + m_NewXmlAppend;
    }

    /// <summary>
    /// With any stored value other than randomize, that value is returned unchanged. Otherwise each
    /// part is drawn independently and filled into one of seven format strings.
    /// </summary>
    static public string GetUserAgent()
    {
      if ("randomize" != m_UserAgent)
      {
        return m_UserAgent;
      }
      else
      {
        string agentFormat;
        string browserType;
        string langString;
        string osInfo;
        string platform;
        string platformInfo;
        string geckoVersion;

        // Seeded from the tick count, so two calls within the same tick produce the same string.
        Random randomGenerator = new Random(System.Environment.TickCount);

        // Next(7) yields 0 to 6; 0 falls to the default, so all seven formats are reachable.
        // Placeholders are {0} browser, {1} language, {2} OS word, {3} platform, {4} version token
        // and {5} platform info, matching the argument order of the final Format call.
        int agentFormatDecider = randomGenerator.Next(7);
        switch (agentFormatDecider)
        {
          case 1: agentFormat = "{0} ({2}; MSIE 7.0; {3})"; break;
          case 2: agentFormat = "{0} [{1}] ({3}; U)"; break;
          case 3: agentFormat = "{0} ({3}; U; {1})"; break;
          // This format uses only the browser and the platform info, giving the browser name
          // followed by the platform info in brackets.
          case 4: agentFormat = "{0} ({5})"; break;
          case 5: agentFormat = "{0} ({2}; U; {3}; {1}) {5}"; break;
          case 6: agentFormat = "{0} ({2}; U; {3}; {1}-{1}) {5}"; break;
          default: agentFormat = "{0} ({2}; U; {3}; {1}; {4}) {5}"; break;
        }

        int platformDecider = randomGenerator.Next(6);
        switch (platformDecider)
        {
          case 1: platformInfo = "Gecko/20070310 Mozshot/0.0.20070628; http://mozshot.nemui.org/"; break;
          case 2: platformInfo = "AppleWebKit/85.7 (KHTML, like Gecko) Safari/85.7"; break;
          case 3: platformInfo = "AppleWebKit/522.15.5 (KHTML, like Gecko) Version/3.0.3 Safari/522.15.5"; break;
          case 4: platformInfo = "Gecko/20070509 Camino/1.5 (MultiLang)"; break;
          case 5: platformInfo = "Gecko/20040924 Epiphany/1.4.4 (Ubuntu)"; break;
          default: platformInfo = "Gecko/2008092417 Firefox/3.0.2"; break;
        }

        int geckoDecider = randomGenerator.Next(7);
        switch (geckoDecider)
        {
          case 1: geckoVersion = "rv:1.8.1.4"; break;
          case 2: geckoVersion = "rv:1.7.3"; break;
          case 3: geckoVersion = "rv:1.7"; break;
          case 4: geckoVersion = "rv:1.8.0.1"; break;
          case 5: geckoVersion = "rv:1.8.1.7"; break;
          case 6: geckoVersion = "rv:0.9.4.1"; break;
          default: geckoVersion = "rv:1.9.0.3"; break;
        }

        int platformInfoDecider = randomGenerator.Next(7);
        switch (platformInfoDecider)
        {
          case 1: platform = "Windows NT 6.0"; break;
          case 2: platform = "Windows NT 5.2"; break;
          case 3: platform = "Windows NT 5.1"; break;
          case 4: platform = "Mac_PowerPC"; break;
          case 5: platform = "PPC Mac OS X Mach-O"; break;
          case 6: platform = "PPC Mac OS X"; break;
          default: platform = "Linux i686"; break;
        }

        int osDecider = randomGenerator.Next(6);
        switch (osDecider)
        {
          case 1: osInfo = "Windows"; break;
          case 2: osInfo = "Win95"; break;
          case 3: osInfo = "OS/2"; break;
          case 4: osInfo = "X11"; break;
          case 5: osInfo = "Macintosh"; break;
          default: osInfo = "compatible"; break;
        }

        int browserDecider = randomGenerator.Next(5);
        switch (browserDecider)
        {
          case 1: browserType = "Opera"; break;
          case 2: browserType = "Lynx"; break;
          case 3: browserType = "iCab"; break;
          case 4: browserType = "Mozilla/4.0"; break;
          default: browserType = "Mozilla/5.0"; break;
        }

        // Next(33) yields 0 to 32; 0 maps to the default "en", and 1 to 32 map to the codes
        // listed.
        int langDecider = randomGenerator.Next(33);
        switch (langDecider)
        {
          case 1: langString = "bg"; break;
          case 2: langString = "ca"; break;
          case 3: langString = "cs"; break;
          case 4: langString = "cy"; break;
          case 5: langString = "da"; break;
          case 6: langString = "de"; break;
          case 7: langString = "el"; break;
          case 8: langString = "es"; break;
          case 9: langString = "et"; break;
          case 10: langString = "eu"; break;
          case 11: langString = "fi"; break;
          case 12: langString = "fo"; break;
          case 13: langString = "fr"; break;
          case 14: langString = "he"; break;
          case 15: langString = "hr"; break;
          case 16: langString = "hu"; break;
          case 17: langString = "id"; break;
          case 18: langString = "is"; break;
          case 19: langString = "it"; break;
          case 20: langString = "ko"; break;
          case 21: langString = "mk"; break;
          case 22: langString = "nl"; break;
          case 23: langString = "no"; break;
          case 24: langString = "pl"; break;
          case 25: langString = "pt"; break;
          case 26: langString = "ro"; break;
          case 27: langString = "ru"; break;
          case 28: langString = "sk"; break;
          case 29: langString = "sv"; break;
          case 30: langString = "tr"; break;
          case 31: langString = "uk"; break;
          case 32: langString = "zh"; break;
          default: langString = "en"; break;
        }

        // String.Format ignores arguments the chosen format does not name, so every format works
        // with the same six arguments.
        return String.Format(agentFormat, browserType, langString, osInfo, platform, geckoVersion, platformInfo);
      }
    }

    /// <summary>
    /// Returns true when no favourites file exists, leaving the current list untouched.
    /// </summary>
    static public bool loadFavStations()
    {
      if (File.Exists(m_FavStationsFile))
      {
        // The list is replaced before reading, so a read that fails part way leaves only the
        // stations read so far and returns false.
        m_FavoritesList = new List<SDstation>();
        XmlTextReader aReader = null;
        try
        {
          aReader = new XmlTextReader(m_FavStationsFile);
          // Stops the reader from resolving external resources such as a DTD.
          aReader.XmlResolver = null;
        }
        catch
        {
          return false;
        }
        SDstation s;
        try
        {
          while (aReader.Read())
          {
            // Only station elements are read; an attribute missing from an element comes back as
            // null.
            if ((aReader.NodeType == XmlNodeType.Element) && (aReader.Name == "station"))
            {
              s = new SDstation();
              s.Genre = aReader.GetAttribute("genre");
              s.Bitrate = aReader.GetAttribute("br");
              s.Listeners = aReader.GetAttribute("lc");
              s.MetaInfo = aReader.GetAttribute("mt");
              s.StationName = aReader.GetAttribute("name");
              s.StationId = aReader.GetAttribute("id");
              s.Track = aReader.GetAttribute("ct");
              m_FavoritesList.Add(s);
            }
          }
        }
        catch
        {
          return false;
        }
        finally
        {
          aReader.Close();
        }
      }
      return true;
    }

    /// <summary>
    /// For example, id 123 gives the base address, then StreamAppend, then "123".
    /// </summary>
    static public string PlaylistUrl(string aStationId)
    {
      return m_BaseAddress + m_StreamAppend + aStationId;
    }

    /// <summary>
    /// Returns true when no settings file exists, keeping the current values. Keys missing from the
    /// file take the defaults given here. On an exception it returns false, and fields assigned
    /// before the failure keep their new values.
    /// </summary>
    static public bool ReadConfiguration()
    {
      if (File.Exists(m_ConfigFile))
      {
        try
        {
          using (Settings aMpSettings = new Settings(m_ConfigFile))
          {
            // full base path needed for saving
            m_BaseAddress = aMpSettings.GetValueAsString("shoutcast", "BaseAddress", @"http://www.shoutcast.com/sbin/");
            // regular appends, all starting with 'newxml.phtml'
            m_NewXmlAppend = aMpSettings.GetValueAsString("shoutcast", "NewFeed", @"newxml.phtml");
            m_SearchAppend = aMpSettings.GetValueAsString("shoutcast", "SearchAppend", @"newxml.phtml?search=");
            m_StreamAppend = aMpSettings.GetValueAsString("shoutcast", "StreamAppend", @"tunein-station.pls?id=");
            m_GenreAppend = aMpSettings.GetValueAsString("shoutcast", "GenreAppend", @"newxml.phtml?genre=");
            // notify flag for finished song or new song
            m_NotifyEnabled = aMpSettings.GetValueAsBool("shoutcast", "NotifyEnabled", false);
            m_RecordPath = aMpSettings.GetValueAsString("shoutcast", "RecordPath", Config.GetFolder(Config.Dir.Config));
            m_UserAgent = aMpSettings.GetValueAsString("shoutcast", "UserAgent", "randomize");
          }
        }
        catch
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Ids are compared as numbers, so a stored "0042" matches 42. A null stored id converts to 0,
    /// and a non-numeric one makes Convert throw FormatException.
    /// </summary>
    static public void removeStationFromFav(int stationId)
    {
      foreach (SDstation s in m_FavoritesList)
      {
        if (System.Convert.ToInt32(s.StationId) == stationId)
        {
          m_FavoritesList.Remove(s);
          // The loop stops after the first removal; continuing a foreach over a list that has just
          // changed would throw.
          break;
        }
      }
    }

    /// <summary>
    /// Creating the writer creates or overwrites the favourites file; if it cannot be opened, false
    /// is returned.
    /// </summary>
    static public bool saveFavStations()
    {
      XmlTextWriter aWriter = null;
      try
      {
        aWriter = new XmlTextWriter(m_FavStationsFile, Encoding.UTF8);
      }
      catch
      {
        return false;
      }
      try
      {
        // Passing true writes standalone="yes" in the XML declaration.
        aWriter.WriteStartDocument(true);
        aWriter.WriteStartElement("stationlist");
        foreach (SDstation s in m_FavoritesList)
        {
          aWriter.WriteStartElement("station");
          aWriter.WriteAttributeString("name", s.StationName);
          aWriter.WriteAttributeString("id", s.StationId);
          aWriter.WriteAttributeString("genre", s.Genre);
          aWriter.WriteAttributeString("mt", s.MetaInfo);
          aWriter.WriteAttributeString("br", s.Bitrate);
          aWriter.WriteAttributeString("ct", s.Track);
          aWriter.WriteAttributeString("lc", s.Listeners);
          aWriter.WriteEndElement();
        }
        // Closes the root element; favourites are written in list order, one station element each
        // with seven attributes.
        aWriter.WriteEndElement();
        aWriter.Flush();
      }
      catch
      {
        return false;
      }
      finally
      {
        // Runs on both paths, so the file is closed even when writing fails.
        aWriter.Close();
      }
      return true;
    }

    /// <summary>
    /// The search string is appended as given, after the base address and SearchAppend.
    /// </summary>
    static public string SearchXmlUrl(string aSearchString)
    {
      return m_BaseAddress + m_SearchAppend + aSearchString;
    }

    /// <summary>
    /// The genre name is appended as given, after the base address and GenreAppend.
    /// </summary>
    static public string StationsXmlUrl(string aGenreName)
    {
      return m_BaseAddress + m_GenreAppend + aGenreName;
    }

    /// <summary>
    /// Writes every scalar setting under the shoutcast section using the same keys
    /// ReadConfiguration reads, so a write followed by a read restores the same values. Favourites
    /// are not included. Any exception returns false.
    /// </summary>
    static public bool WriteConfiguration()
    {
      try
      {
        using (Settings aMpSettings = new Settings(m_ConfigFile))
        {
          aMpSettings.SetValue("shoutcast", "BaseAddress", m_BaseAddress);
          aMpSettings.SetValue("shoutcast", "NewFeed", m_NewXmlAppend);
          aMpSettings.SetValue("shoutcast", "SearchAppend", m_SearchAppend);
          aMpSettings.SetValue("shoutcast", "StreamAppend", m_StreamAppend);
          aMpSettings.SetValue("shoutcast", "GenreAppend", m_GenreAppend);
          aMpSettings.SetValueAsBool("shoutcast", "NotifyEnabled", m_NotifyEnabled);
          aMpSettings.SetValue("shoutcast", "RecordPath", m_RecordPath);
          aMpSettings.SetValue("shoutcast", "UserAgent", m_UserAgent);
        }
      }
      catch
      {
        return false;
      }
      return true;
    }
    #endregion
  }
}
