/*
 * Browses a station directory in one list control, whose items carry their SDgenre or SDstation in
 * MusicTag, so a click can tell whether to open a genre or play a station. m_State records whether
 * genres, a genre's or search's stations, or favorites are shown, and the sort and context menu
 * use it to decide what to redraw. Downloads run on SDbackGroundLoader objects: the window starts
 * one, then blocks in WaitForDownload while it keeps pumping the host's loop. Init must run first,
 * since it loads the texts, settings, favorites and skin. ShowPlugin is a separate setup path that
 * edits SDconfiguration only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using MediaPortal.GUI.Library;
using MediaPortal.Dialogs;
using MediaPortal.Util;
using MediaPortal.Configuration;

namespace ShoutcastDirectoryPlugin
{
  /// <summary>
  /// The plug-in as the host loads it: the window that browses, plays and records the directory,
  /// and the setup entry of the host's plug-in configuration.
  /// </summary>
  public class SDpluginWindow : GUIWindow, ISetupForm
  {
    #region Members
    /// <summary>
    /// The same number is the window's GetID and what GetWindowId reports, so both always agree.
    /// </summary>
    private const int m_WindowId = 6500;
    /// <summary>
    /// The numbers are the control ids in the skin file, which the host binds to these fields; the
    /// ids here and in the skin must match.
    /// </summary>
    [SkinControl(2)] protected GUIButtonControl btnGenres = null;
    [SkinControl(3)] protected GUIButtonControl btnSort = null;
    [SkinControl(4)] protected GUIButtonControl btnSearch = null;
    [SkinControl(5)] protected GUIButtonControl btnFavorites = null;
    [SkinControl(10)] protected GUILabelControl lblStatus = null;
    [SkinControl(11)] protected GUILabelControl lblGenre = null;
    [SkinControl(12)] protected GUILabelControl lblMeta = null;
    [SkinControl(13)] protected GUILabelControl lblListeners = null;
    [SkinControl(14)] protected GUILabelControl lblTrack = null;
    [SkinControl(50)] protected GUIListControl listView = null;

    /// <summary>
    /// Holds the downloaded genres and every search added by Search, kept for the window's life so
    /// earlier searches stay in the genres list.
    /// </summary>
    private SDgenreListing m_GenreListing = new SDgenreListing();
    /// <summary>
    /// The genre or search whose stations were shown last; it is null until the first one is
    /// opened, and ReloadStations reloads it.
    /// </summary>
    private SDgenre m_CurrentGenre = null;
    /// <summary>
    /// The list ShowStations draws: a genre's StationList or SDconfiguration.Favorites, assigned
    /// directly.
    /// </summary>
    private List<SDstation> m_Stations = new List<SDstation>();
    private SDutils.PluginState m_State = SDutils.PluginState.showingGenres;
    /// <summary>
    /// One method and direction serve both genres and stations; the method's number indexes
    /// SortLabels.
    /// </summary>
    private SDutils.SortMethod m_SortMethod = SDutils.SortMethod.listeners;
    private bool m_SortAscending = true;
    /// <summary>
    /// Grows by one per search, so two searches for the same text still get different numbers (0,
    /// then 1).
    /// </summary>
    private int m_SearchNr = 0;
    #endregion

    #region Constructor
    public SDpluginWindow()
    {
      GetID = m_WindowId;
    }
    #endregion

    #region ISetupForm
    public string PluginName()
    {
      return "Shoutcast Directory";
    }

    public string Description()
    {
      return CMultiLanguage.Description;
    }

    public int GetWindowId()
    {
      return m_WindowId;
    }

    public bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage)
    {
      strButtonText = CMultiLanguage.ShoutcastDir;
      strButtonImage = String.Empty;
      strButtonImageFocus = String.Empty;
      strPictureImage = String.Empty;
      return true;
    }

    public void ShowPlugin()
    {
      // The settings are read again first, so the dialog shows what is in the file now.
      SDconfiguration.ReadConfiguration();
      SDsetupGUI setup = new SDsetupGUI();
      setup.BaseAddress = SDconfiguration.BaseAddress;
      setup.NewFeed = SDconfiguration.NewXmlAppend;
      setup.SearchAppend = SDconfiguration.SearchAppend;
      setup.StreamAppend = SDconfiguration.StreamAppend;
      setup.GenreAppend = SDconfiguration.GenreAppend;
      setup.NotifyCheckboxChecked = SDconfiguration.NotifyEnabled;
      setup.RecordPath = SDconfiguration.RecordPath;
      setup.UserAgent = SDconfiguration.UserAgent;
      // On cancel nothing is copied back or written, so SDconfiguration keeps the values just
      // read.
      if (DialogResult.OK == setup.ShowDialog())
      {
        SDconfiguration.BaseAddress = setup.BaseAddress;
        SDconfiguration.NewXmlAppend = setup.NewFeed;
        SDconfiguration.SearchAppend = setup.SearchAppend;
        SDconfiguration.StreamAppend = setup.StreamAppend;
        SDconfiguration.GenreAppend = setup.GenreAppend;
        SDconfiguration.NotifyEnabled = setup.NotifyCheckboxChecked;
        SDconfiguration.RecordPath = setup.RecordPath;
        SDconfiguration.UserAgent = setup.UserAgent;
        SDconfiguration.WriteConfiguration();
      }
    }
    #endregion

    #region GUIWindow
    public override bool Init()
    {
      // The texts are loaded before anything else, since SetView, the labels and the dialogs all
      // read CMultiLanguage.
      CMultiLanguage.LoadLanguage();
      SDconfiguration.ReadConfiguration();
      SDconfiguration.loadFavStations();
      // This handler is not removed anywhere in this class, so title changes reach it while other
      // windows are shown too.
      GUIPropertyManager.OnPropertyChanged += new GUIPropertyManager.OnPropertyChangedHandler(OnPropertyChanged);
      // The result of loading the skin becomes Init's result; the SkinControl fields stay null
      // when that load fails.
      return Load(Config.GetFile(Config.Dir.Skin, "SDpluginWindow.xml"));
    }

    protected override void OnPageLoad()
    {
      // If ShowGenres finds no genres, it returns before its own SetView, so this title stays on
      // screen.
      SetView(SDutils.PluginState.showingGenres, CMultiLanguage.ShoutcastDir);
      btnGenres.Label = CMultiLanguage.Genres;
      // This relies on SortLabels being in the order of SDutils.SortMethod.
      btnSort.Label = SortLabels()[(int)m_SortMethod];
      btnSearch.Label = CMultiLanguage.SearchButton;
      btnFavorites.Label = CMultiLanguage.FavButton;
      // Passing false downloads only when no genres are held yet, so returning to the window
      // reuses the list.
      ShowGenres(false);
    }

    protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
    {
      if (control == btnGenres)
      {
        ShowGenres(false);
      }
      else if (control == btnSort)
      {
        ChooseSort();
      }
      else if (control == btnSearch)
      {
        Search();
      }
      else if (control == btnFavorites)
      {
        SetView(SDutils.PluginState.showingFavorites, CMultiLanguage.FavTitle);
        // m_Stations now refers to the favorites list itself, which is what a later removal
        // redraws from.
        m_Stations = SDconfiguration.Favorites;
        ShowStations();
      }
      else if (control == listView && null != listView.SelectedListItem)
      {
        if (listView.SelectedListItem.MusicTag is SDgenre)
        {
          OpenGenre((SDgenre)listView.SelectedListItem.MusicTag, false);
        }
        else
        {
          Play((SDstation)listView.SelectedListItem.MusicTag);
        }
      }
    }

    protected override void OnShowContextMenu()
    {
      // station is null when nothing is selected or the selection is a genre, and then only reload
      // entries are offered.
      SDstation station = null == listView.SelectedListItem ? null : listView.SelectedListItem.MusicTag as SDstation;
      GUIDialogMenu dlg = new GUIDialogMenu();
      dlg.SetHeading(CMultiLanguage.ActionsTitle);
      if (null != station)
      {
        // In favorites view the same menu slot removes instead of adding; the test scripts pick
        // entries by position.
        dlg.Add(SDutils.PluginState.showingFavorites == m_State ? CMultiLanguage.RemoveFavorite : CMultiLanguage.AddFavorite);
        dlg.Add(station.IsRecording ? CMultiLanguage.StopRecording : CMultiLanguage.StartRecording);
      }
      if (SDutils.PluginState.showingStations == m_State)
      {
        dlg.Add(CMultiLanguage.ReloadStations);
      }
      if (SDutils.PluginState.showingGenres == m_State)
      {
        dlg.Add(CMultiLanguage.ReloadGenres);
      }
      dlg.DoModal(GetID);

      // The choice is matched by its text, so every menu label must differ from every other.
      string choice = dlg.SelectedLabelText;
      if (choice == CMultiLanguage.AddFavorite)
      {
        SDconfiguration.addStationToFav(station);
        SDconfiguration.saveFavStations();
      }
      else if (choice == CMultiLanguage.RemoveFavorite)
      {
        // The station id is a string and is parsed here; Convert.ToInt32 throws on an id that is
        // not a number.
        SDconfiguration.removeStationFromFav(Convert.ToInt32(station.StationId));
        SDconfiguration.saveFavStations();
        m_Stations = SDconfiguration.Favorites;
        // After an add the list is not redrawn, since the view still shows the genre's stations;
        // after a removal it is redrawn from the favorites.
        ShowStations();
      }
      else if (choice == CMultiLanguage.StartRecording)
      {
        station.StartRecording();
      }
      else if (choice == CMultiLanguage.StopRecording)
      {
        station.StopRecording();
      }
      else if (choice == CMultiLanguage.ReloadStations)
      {
        // Reload stations is offered only in showingStations, which only ShowGenreStations sets,
        // right after it assigns m_CurrentGenre.
        OpenGenre(m_CurrentGenre, true);
      }
      else if (choice == CMultiLanguage.ReloadGenres)
      {
        ShowGenres(true);
      }
    }
    #endregion

    #region Methods
    private void ChooseSort()
    {
      string[] labels = SortLabels();
      GUIDialogMenu dlg = new GUIDialogMenu();
      dlg.SetHeading(CMultiLanguage.Sorting);
      foreach (string label in labels)
      {
        dlg.Add(label);
      }
      dlg.DoModal(GetID);

      // IndexOf gives -1 when the dialog closes without a listed choice, and then nothing changes.
      int method = Array.IndexOf(labels, dlg.SelectedLabelText);
      if (0 > method)
      {
        return;
      }
      // picking the method in use turns the direction around
      if ((int)m_SortMethod == method)
      {
        m_SortAscending = !m_SortAscending;
      }
      m_SortMethod = (SDutils.SortMethod)method;
      btnSort.Label = labels[method];
      if (SDutils.PluginState.showingGenres == m_State)
      {
        ShowGenres(false);
      }
      else
      {
        ShowStations();
      }
    }

    /// <summary>
    /// Starts the download of a genre's or a search's stations, then lists them. A search, or a
    /// reload, repeats the request that filled the genre last.
    /// </summary>
    private void OpenGenre(SDgenre aGenre, bool aReload)
    {
      // A search genre is filled only through DownloadSearchStations, so opening it again repeats
      // that request and never makes a genre request.
      if (aReload || aGenre.IsSearch)
      {
        aGenre.ExecuteLastDownload();
      }
      else
      {
        aGenre.DownloadStations();
      }
      ShowGenreStations(aGenre);
    }

    private void OnPropertyChanged(string tag, string tagValue)
    {
      // NotifyEnabled is read at each change, so a value saved in setup takes effect without
      // reloading the window.
      if ("#Play.Current.Title" == tag && SDconfiguration.NotifyEnabled)
      {
        GUIDialogNotify dlg = new GUIDialogNotify();
        dlg.SetText(CMultiLanguage.TrackLabel + tagValue);
        dlg.DoModal(GetID);
      }
    }

    private void Play(SDstation aStation)
    {
      // The station's details are shown before its playlist is fetched, and they stay even when
      // the fetch fails.
      lblGenre.Label = CMultiLanguage.GenreLabel + aStation.Genre;
      lblMeta.Label = CMultiLanguage.MetaLabel + aStation.MetaInfo;
      lblListeners.Label = CMultiLanguage.ListenersLabel + aStation.Listeners;
      lblTrack.Label = CMultiLanguage.TrackLabel + aStation.Track;
      aStation.DownloadPlaylist();
      WaitForDownload(aStation, CMultiLanguage.GrabPlaylistFailed);
    }

    private void Search()
    {
      VirtualKeyboard keyboard = new VirtualKeyboard();
      keyboard.SetHeading(CMultiLanguage.SearchText);
      keyboard.DoModal(GetID);
      // A cancelled keyboard or empty text adds no search.
      if (false == keyboard.IsConfirmed || "" == keyboard.Text)
      {
        return;
      }
      SDgenre search = new SDgenre(keyboard.Text, true, m_SearchNr++);
      // The search joins the genres list before its download, so it is listed even if the download
      // brings nothing.
      m_GenreListing.AddGenreToList(search);
      search.DownloadSearchStations(keyboard.Text);
      ShowGenreStations(search);
    }

    private void SetView(SDutils.PluginState aState, string aTitle)
    {
      // Stops the old genre's timer, so at most one genre, the one shown, reloads on its own.
      if (null != m_CurrentGenre)
      {
        m_CurrentGenre.TimerEnabled = false;
      }
      m_State = aState;
      GUIPropertyManager.SetProperty("#currentmodule", aTitle);
    }

    /// <summary>
    /// Lists the genres sorted by name, the searches first; downloads them first when asked to or
    /// when there are none yet.
    /// </summary>
    private void ShowGenres(bool aDownload)
    {
      // Searches count toward GenresList too, so once one exists the empty check no longer starts
      // a download.
      if (aDownload || 0 == m_GenreListing.GenresList.Count)
      {
        m_GenreListing.DownloadGenres();
        WaitForDownload(m_GenreListing, CMultiLanguage.GrabGenres);
      }
      listView.Clear();
      // After a failed download the list is left cleared and the title and state are not changed.
      if (0 == m_GenreListing.GenresList.Count)
      {
        GUIDialogOK dlg = new GUIDialogOK();
        dlg.SetHeading(CMultiLanguage.Error);
        dlg.SetLine(1, CMultiLanguage.NoGenres);
        dlg.DoModal(GetID);
        return;
      }
      SetView(SDutils.PluginState.showingGenres, CMultiLanguage.Genres);
      List<SDgenre> genres = m_GenreListing.GenresList;
      SDutils.SortBy(ref genres, m_SortMethod, m_SortAscending);
      foreach (SDgenre genre in genres)
      {
        // A search is shown with the search prefix, such as "Search: smooth", while genres show
        // their bare names.
        GUIListItem item = new GUIListItem(genre.IsSearch ? CMultiLanguage.SearchTitle + genre.GenreName : genre.GenreName);
        item.MusicTag = genre;
        listView.Add(item);
      }
    }

    /// <summary>
    /// Waits for the genre's download, lists its stations and starts its hourly reload.
    /// </summary>
    private void ShowGenreStations(SDgenre aGenre)
    {
      // SetView comes after the wait and before m_CurrentGenre is replaced, so it stops the
      // previous genre's timer and not this one's.
      WaitForDownload(aGenre, CMultiLanguage.GrabStations);
      SetView(SDutils.PluginState.showingStations, (aGenre.IsSearch ? CMultiLanguage.SearchTitle : CMultiLanguage.GenreTitle) + aGenre.GenreName);
      m_CurrentGenre = aGenre;
      m_Stations = aGenre.StationList;
      // The timer is switched on only after m_Stations and m_CurrentGenre point at this genre.
      aGenre.TimerEnabled = true;
      ShowStations();
    }

    private void ShowStations()
    {
      // Sorting happens on every draw, so a changed method or direction also applies to favorites
      // and reloaded lists.
      SDutils.SortBy(ref m_Stations, m_SortMethod, m_SortAscending);
      listView.Clear();
      foreach (SDstation station in m_Stations)
      {
        GUIListItem item = new GUIListItem(station.StationName);
        // The second column reads, for example, "1250 / 128 kbit/s".
        item.Label2 = station.Listeners + " / " + station.Bitrate + " kbit/s";
        item.MusicTag = station;
        listView.Add(item);
      }
    }

    /// <summary>
    /// ChooseSort turns an index of this array back into the enum and OnPageLoad indexes it by the
    /// enum, so the order 0 listeners, 1 name, 2 bitrate must match SDutils.SortMethod.
    /// </summary>
    private string[] SortLabels()
    {
      // in the order of SDutils.SortMethod
      return new string[] { CMultiLanguage.SortByListeners, CMultiLanguage.SortByName, CMultiLanguage.SortByBitrate };
    }

    private void WaitForDownload(SDbackGroundLoader aLoader, string aStatus)
    {
      lblStatus.Label = aStatus;
      // GUIWindowManager.Process runs the host's frame and message handling, which keeps the
      // screen drawn and lets the loader finish; the loop returns only once IsDownloading turns
      // false.
      while (aLoader.IsDownloading)
      {
        GUIWindowManager.Process();
      }
      lblStatus.Label = "";
    }
    #endregion
  }
}
