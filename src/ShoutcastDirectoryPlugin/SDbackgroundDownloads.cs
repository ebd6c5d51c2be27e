/*
 * Downloads Shoutcast directory data in the background through a WebClient and acts on each
 * finished transfer. An abstract loader starts file or in-memory requests. On success it hands
 * control to the subclass's ExecuteHandlingTarget. The genre listing parses a downloaded genres
 * XML into a list and deletes the file. A station downloads its playlist, caches the first entry's
 * address, and then plays it or builds a recording graph. A WinForms dialog exposes setup fields
 * as properties, and a static class loads localized UI strings for the configured language. The
 * downloading flag is set after a request starts and cleared by the completion handlers, and
 * ExecuteDownload waits on it before starting the next request.
 */
using System;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.ComponentModel;

using MediaPortal.GUI.Library;
using MediaPortal.Dialogs;
using MediaPortal.Util;
using MediaPortal.Configuration;
using MediaPortal.Player;
using MediaPortal.Playlists;

using DirectShowLib;
using DirectShowLib.Utils;

namespace ShoutcastDirectoryPlugin
{
    // base class to handle downloads or streaming byte data from Shoutcast web page
    public abstract class SDbackGroundLoader
    {
        /// <summary>
        /// Selects how ExecuteDownload fetches a URL: fileDownload writes the response to
        /// TargetFile, and dataDownload keeps the bytes in memory for TargetBuffer.
        /// </summary>
        protected enum TDownloadType
        {
            fileDownload = 0,
            dataDownload = 1
        }

        // member section
        protected TDownloadType    m_DownloadType    = TDownloadType.fileDownload;
        /// <summary>
        /// True from the moment an async request has started until a completion handler has run,
        /// whether that transfer succeeded, failed or was cancelled.
        /// </summary>
        private bool               m_IsDownloading   = false;
        /// <summary>
        /// URL of the latest request passed to ExecuteDownload, replayed by ExecuteLastDownload.
        /// </summary>
        private string             m_LastDownload    = "";
        /// <summary>
        /// Bytes of the last successful data download; null until one has completed.
        /// </summary>
        private byte[]             m_TargetBuffer;
        /// <summary>
        /// Destination path for file downloads; subclasses set it in their constructors before any
        /// download.
        /// </summary>
        private string             m_TargetFile      = "";
        private WebClient          m_WebClient;

        /// <summary>
        /// This is the only constructor here that creates a WebClient. The chained call sets the
        /// type to fileDownload first. Both subclasses shown reach this constructor implicitly.
        /// </summary>
        protected SDbackGroundLoader()
            : this(TDownloadType.fileDownload)
        {
            m_WebClient = new WebClient();

            try
            {
                // The try block logs a failure in setting the header or wiring the events and
                // keeps the already created client, so a later download may still be tried.
                m_WebClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                // Completion and progress events are routed to this instance, and subclasses see
                // them only through ExecuteHandlingTarget and DownloadProgressChanged.
                m_WebClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadDataCompleted);
                m_WebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompleted);
                m_WebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
            }
            catch(Exception be)
            {
                Log.Error(be);
            }
        }

        /// <summary>
        /// Copies only the target path and last URL. No WebClient is created here, so on such an
        /// instance ExecuteDownload returns false and CancelDownload does nothing.
        /// </summary>
        protected SDbackGroundLoader(SDbackGroundLoader loader)
        {
            this.TargetFile = loader.TargetFile;
            this.LastUrl    = loader.LastUrl;
        }

        /// <summary>
        /// Sets the download type without creating a WebClient, so ExecuteDownload on such an
        /// instance returns false at its first check.
        /// </summary>
        protected SDbackGroundLoader(TDownloadType aDownloadType)
        {
            m_DownloadType = aDownloadType;
        }

        /// <summary>
        /// CancelAsync makes a pending transfer complete with Cancelled set. The completion handler
        /// then skips ExecuteHandlingTarget and clears the downloading flag.
        /// </summary>
        protected virtual void CancelDownload()
        {
            if(null != m_WebClient)
            {
                m_WebClient.CancelAsync();
            }
        }

        // finalizer
        ~SDbackGroundLoader()
        {
            // Stops any transfer still pending when the loader is collected, so no handler runs
            // for a dead request.
            CancelDownload();
        }
        
        /// <summary>
        /// Runs when a data download finishes. The result is stored before ExecuteHandlingTarget
        /// runs, so subclasses can read TargetBuffer there. A cancelled or failed transfer leaves
        /// the previous buffer in place.
        /// </summary>
        private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs args)
        {
            if((false == args.Cancelled) && (null == args.Error))
            {
                m_TargetBuffer = args.Result;
                ExecuteHandlingTarget();
            }

            // Cleared on every outcome, which is what ends the wait loop in ExecuteDownload.
            m_IsDownloading = false;
        }

        /// <summary>
        /// Runs when a file download finishes. The file already sits at TargetFile. A cancelled or
        /// failed transfer skips handling, so a partly written or missing file is not parsed.
        /// </summary>
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs args)
        {
            if((false == args.Cancelled) && (null == args.Error))
            {
                ExecuteHandlingTarget();
            }

            // Cleared on success, failure and cancel alike, so a cancelled request releases a
            // waiting ExecuteDownload.
            m_IsDownloading = false;
        }

        /// <summary>
        /// Raised for each progress report of the running transfer. Both subclasses shown use it to
        /// keep the GUI responsive.
        /// </summary>
        protected abstract void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e);

        /// <summary>
        /// Returns true only when a request was started. It returns false when no client exists,
        /// the type is unknown, or starting the request threw, and the result arrives later through
        /// a completion handler.
        /// </summary>
        protected virtual bool ExecuteDownload(string aUrl)
        {
            if(null == m_WebClient)
            {
                // no web client available return
                return false;
            }

            // The old transfer is cancelled and has ended before the new one starts, so only the
            // newest request reaches ExecuteHandlingTarget.
            if(true == m_IsDownloading)
            {
                // stop any ongoing download and switch to download the new one
                m_WebClient.CancelAsync();
                // the client takes no new request until the completion handler of the old one ran
                while (m_IsDownloading)
                {
                    // Pumping the GUI loop while waiting lets the cancelled transfer's completion
                    // be handled and clear the flag. A plain spin would not allow that.
                    GUIWindowManager.Process();
                }
            }

            try
            {
                // The agent string is read from configuration on every request and logged, so a
                // configuration change applies to the next download.
                string agent = SDconfiguration.GetUserAgent();
                m_WebClient.Headers.Add("User-Agent", agent);

                Log.Info("ShoutcastDirectory: using user agent - {0}", agent);

                switch (m_DownloadType)
                {
                    case TDownloadType.fileDownload:
                        // LastUrl is stored before the request starts. If building the Uri or
                        // starting the transfer throws, ExecuteLastDownload will still retry this
                        // same URL.
                        LastUrl = aUrl;
                        // The file is written to TargetFile, which the subclass reads and deletes
                        // in ExecuteHandlingTarget.
                        m_WebClient.DownloadFileAsync(new Uri(aUrl), m_TargetFile);
                        break;
                    case TDownloadType.dataDownload:
                        LastUrl = aUrl;
                        m_WebClient.DownloadDataAsync(new Uri(aUrl));
                        break;
                    default:
                        Log.Error("ShoutcastDirectory: unknown download type - abort");
                        return false;
                }

                // Set only after the async call returned without an exception. A failed start
                // leaves the flag false and returns false below.
                m_IsDownloading = true;
            }
            catch(Exception de)
            {
                Log.Error(de);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the request for whatever LastUrl currently holds, using the current download
        /// type and target file.
        /// </summary>
        public virtual bool ExecuteLastDownload()
        {
            return ExecuteDownload(m_LastDownload);
        }

        /// <summary>
        /// Called only by the completion handlers and only after a successful transfer. The
        /// returned value is not used there.
        /// </summary>
        protected abstract bool ExecuteHandlingTarget();

        // properties
        public bool IsDownloading
        {
            get { return m_IsDownloading; }
        }

        public string LastUrl
        {
            get { return m_LastDownload; }
            set { m_LastDownload = value; }
        }

        /// <summary>
        /// Null until a data download has succeeded. It keeps the old bytes after a failed or
        /// cancelled one.
        /// </summary>
        public byte[] TargetBuffer
        {
            get { return m_TargetBuffer; }
        }

        /// <summary>
        /// Changing this while a file download runs does not redirect that transfer, because the
        /// path was passed when it started.
        /// </summary>
        public string TargetFile
        {
            get { return m_TargetFile; }
            set { m_TargetFile = value; }
        }
    };

    // class to handle the stations list
    class SDgenreListing : SDbackGroundLoader
    {
        // member section
        private List<SDgenre> m_GenresList = new List<SDgenre>();

        /// <summary>
        /// The genres XML is downloaded into MediaPortal's configuration folder as genres.xml.
        /// </summary>
        public SDgenreListing()
        {
            this.TargetFile = Config.GetFolder(Config.Dir.Config) + @"\genres.xml";
        }

        public void AddGenreToList(SDgenre genre)
        {
            // Inserts at the front, so the genre added last is listed first.
            m_GenresList.Insert(0, genre);
        }

        public void ClearGenresList()
        {
            m_GenresList.Clear();
        }

        /// <summary>
        /// Only starts the request and ignores its result. The list is filled later in
        /// ExecuteHandlingTarget, when the download completes.
        /// </summary>
        public void DownloadGenres()
        {
            this.ExecuteDownload(SDconfiguration.GenresXmlUrl());
        }

        protected override void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Shows a wait cursor and runs the GUI message loop once for each progress event while
            // the download lasts.
            using (new WaitCursor())
            {
                if (IsDownloading)
                {
                    GUIWindowManager.Process();
                }
            }
        }

        protected override bool ExecuteHandlingTarget()
        {
            // The old list object is emptied before parsing. Any reference taken earlier from
            // GenresList therefore ends up empty, because the parse result below is a new list.
            m_GenresList.Clear();

            switch (m_DownloadType)
            {
                case TDownloadType.fileDownload: // handling for file downloads
                    // Replaces the list reference with the parser's result, so callers must read
                    // GenresList again after a download.
                    m_GenresList = SDxmlParser.ParseForGenres(this.TargetFile);

                    try
                    {   // clean up
                        // The downloaded file is removed after parsing, and a failure to delete it
                        // is ignored.
                        File.Delete(this.TargetFile);
                    }
                    catch
                    {
                    }

                    return true;

                case TDownloadType.dataDownload: // handling for data stream downloads
                    // Data downloads are not parsed, and the list stays empty after the clear
                    // above.
                    return false;

                default:
                    return false; // silent drop for now
            }
        }

        // finalizer
        ~SDgenreListing()
        {
            // Cancels the downloads of every genre still held when this listing is collected.
            StopDownloads();
        }

        /// <summary>
        /// Linear search with case-sensitive string equality. The first matching genre is returned.
        /// </summary>
        public SDgenre GetGenreByName(string aGenreName)
        {
            foreach (SDgenre genre in m_GenresList)
            {
                if (genre.GenreName == aGenreName)
                {
                    return genre;
                }
            }

            // A new empty SDgenre is returned instead of null when no name matches, so callers
            // cannot detect a miss by a null check.
            return new SDgenre();
        }

        public void StopDownloads()
        {
            foreach (SDgenre genre in m_GenresList)
            {
                // Delegates to each genre, and the listing's own loader is not cancelled here.
                genre.StopDownloads();
            }
        }

        // properties
        public List<SDgenre> GenresList
        {
            get { return m_GenresList; }
        }
    };

    // supplies a dialog interface for setup adjustments
    public class SDsetupGUI : System.Windows.Forms.Form
    {
        private CheckBox checkBoxNotify;
        private Label labelBaseAddress;
        private Label labelGenre;
        private Label labelRecordPath;
        private Label labelSearch;
        private Label labelStream;
        private Label labelXmlFeed;
        private Label lbUserAgent;
        private Button OK;
        private TextBox tbUserAgent;
        private TextBox textBoxBaseAddress;
        private TextBox textBoxGenre;
        private TextBox textBoxNewFeed;
        private TextBox textBoxRecordPath;
        private TextBox textBoxSearch;
        private TextBox textBoxStream;

        public SDsetupGUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the setup dialog's controls. The text boxes start with the default directory
        /// address, feed, stream, genre and search appendices and the user agent "randomize".
        /// Callers overwrite them through the properties below.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxBaseAddress = new TextBox();
            this.textBoxNewFeed = new TextBox();
            this.textBoxStream = new TextBox();
            this.labelBaseAddress = new Label();
            this.labelXmlFeed = new Label();
            this.labelStream = new Label();
            this.labelSearch = new Label();
            this.textBoxSearch = new TextBox();
            this.labelGenre = new Label();
            this.textBoxGenre = new TextBox();
            this.OK = new Button();
            this.checkBoxNotify = new CheckBox();
            this.textBoxRecordPath = new TextBox();
            this.labelRecordPath = new Label();
            this.lbUserAgent = new Label();
            this.tbUserAgent = new TextBox();
            base.SuspendLayout();

            // 
            // textBoxBaseAddress
            // 
            this.textBoxBaseAddress.Location = new System.Drawing.Point(12, 41);
            this.textBoxBaseAddress.Name = "textBoxBaseAddress";
            this.textBoxBaseAddress.Size = new System.Drawing.Size(569, 20);
            this.textBoxBaseAddress.TabIndex = 1;
            this.textBoxBaseAddress.Text = "http://yp.shoutcast.com/";

            // 
            // textBoxNewFeed
            // 
            this.textBoxNewFeed.Location = new System.Drawing.Point(12, 112);
            this.textBoxNewFeed.Name = "textBoxNewFeed";
            this.textBoxNewFeed.Size = new System.Drawing.Size(569, 20);
            this.textBoxNewFeed.TabIndex = 2;
            this.textBoxNewFeed.Text = "newxml.phtml";

            // 
            // textBoxStream
            // 
            this.textBoxStream.Location = new System.Drawing.Point(12, 183);
            this.textBoxStream.Name = "textBoxStream";
            this.textBoxStream.Size = new System.Drawing.Size(569, 20);
            this.textBoxStream.TabIndex = 3;
            this.textBoxStream.Text = "shoutcast-playlist.pls?rn=";

            // 
            // labelBaseAddress
            // 
            this.labelBaseAddress.AutoSize = true;
            this.labelBaseAddress.Location = new System.Drawing.Point(12, 9);
            this.labelBaseAddress.Name = "labelBaseAddress";
            this.labelBaseAddress.Size = new System.Drawing.Size(305, 13);
            this.labelBaseAddress.TabIndex = 3;
            this.labelBaseAddress.Text = "Shoutcast base web address: (default http:/yp.shoutcast.com/)";

            // 
            // labelXmlFeed
            // 
            this.labelXmlFeed.AutoSize = true;
            this.labelXmlFeed.Location = new System.Drawing.Point(12, 80);
            this.labelXmlFeed.Name = "labelXmlFeed";
            this.labelXmlFeed.Size = new System.Drawing.Size(253, 13);
            this.labelXmlFeed.TabIndex = 4;
            this.labelXmlFeed.Text = "Shoutcast xml feed appendix: (default newxml.phtml)";

            // 
            // labelStream
            // 
            this.labelStream.AutoSize = true;
            this.labelStream.Location = new System.Drawing.Point(12, 151);
            this.labelStream.Name = "labelStream";
            this.labelStream.Size = new System.Drawing.Size(296, 13);
            this.labelStream.TabIndex = 5;
            this.labelStream.Text = "Shoutcast stream appendix (default shoutcast-playlist.pls?rn=)";

            // 
            // labelSearch
            // 
            this.labelSearch.AutoSize = true;
            this.labelSearch.Location = new System.Drawing.Point(12, 283);
            this.labelSearch.Name = "labelSearch";
            this.labelSearch.Size = new System.Drawing.Size(324, 13);
            this.labelSearch.TabIndex = 6;
            this.labelSearch.Text = "Shoutcast stream search appendix: (default newxml.phtml?search=)";

            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Location = new System.Drawing.Point(12, 303);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(569, 20);
            this.textBoxSearch.TabIndex = 5;
            this.textBoxSearch.Text = "newxml.phtml?search=";

            // 
            // labelGenre
            // 
            this.labelGenre.AutoSize = true;
            this.labelGenre.Location = new System.Drawing.Point(12, 222);
            this.labelGenre.Name = "labelGenre";
            this.labelGenre.Size = new System.Drawing.Size(280, 13);
            this.labelGenre.TabIndex = 8;
            this.labelGenre.Text = "Shoutcast genre appendix: (default newxml.phtml?genre=)";

            // 
            // textBoxGenre
            // 
            this.textBoxGenre.Location = new System.Drawing.Point(12, 254);
            this.textBoxGenre.Name = "textBoxGenre";
            this.textBoxGenre.Size = new System.Drawing.Size(569, 20);
            this.textBoxGenre.TabIndex = 4;
            this.textBoxGenre.Text = "newxml.phtml?genre=";

            // 
            // OK
            // 
            this.OK.Location = new System.Drawing.Point(197, 510);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(162, 23);
            this.OK.TabIndex = 0;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new EventHandler(this.OK_Click);

            // 
            // checkBoxNotify
            // 
            this.checkBoxNotify.AutoSize = true;
            this.checkBoxNotify.Location = new System.Drawing.Point(12, 474);
            this.checkBoxNotify.Name = "checkBoxNotify";
            this.checkBoxNotify.Size = new System.Drawing.Size(435, 17);
            this.checkBoxNotify.TabIndex = 9;
            this.checkBoxNotify.Text = "Show notification dialog on track change. Can be annoying, if track changes too often.";
            this.checkBoxNotify.UseVisualStyleBackColor = true;

            // 
            // textBoxRecordPath
            // 
            this.textBoxRecordPath.Location = new System.Drawing.Point(12, 364);
            this.textBoxRecordPath.Name = "textBoxRecordPath";
            this.textBoxRecordPath.Size = new System.Drawing.Size(569, 20);
            this.textBoxRecordPath.TabIndex = 10;

            // 
            // labelRecordPath
            // 
            this.labelRecordPath.AutoSize = true;
            this.labelRecordPath.Location = new System.Drawing.Point(12, 332);
            this.labelRecordPath.Name = "labelRecordPath";
            this.labelRecordPath.Size = new System.Drawing.Size(100, 13);
            this.labelRecordPath.TabIndex = 11;
            this.labelRecordPath.Text = "Path for the records";

            // 
            // lbUserAgent
            // 
            this.lbUserAgent.AutoSize = true;
            this.lbUserAgent.Location = new System.Drawing.Point(12, 403);
            this.lbUserAgent.Name = "lbUserAgent";
            this.lbUserAgent.Size = new System.Drawing.Size(243, 13);
            this.lbUserAgent.TabIndex = 12;
            this.lbUserAgent.Text = "User Agent for the Web-Client: (default randomize)";

            // 
            // tbUserAgent
            // 
            this.tbUserAgent.Location = new System.Drawing.Point(12, 435);
            this.tbUserAgent.Name = "tbUserAgent";
            this.tbUserAgent.Size = new System.Drawing.Size(569, 20);
            this.tbUserAgent.TabIndex = 13;
            this.tbUserAgent.Text = "randomize";

            // 
            // SDsetupGUI
            // 
            base.AcceptButton = this.OK;
            base.ClientSize = new System.Drawing.Size(593, 553);
            this.Controls.Add(this.tbUserAgent);
            this.Controls.Add(this.lbUserAgent);
            this.Controls.Add(this.textBoxRecordPath);
            this.Controls.Add(this.labelRecordPath);
            this.Controls.Add(this.checkBoxNotify);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.textBoxGenre);
            this.Controls.Add(this.labelGenre);
            this.Controls.Add(this.textBoxSearch);
            this.Controls.Add(this.labelSearch);
            this.Controls.Add(this.labelStream);
            this.Controls.Add(this.labelXmlFeed);
            this.Controls.Add(this.labelBaseAddress);
            this.Controls.Add(this.textBoxStream);
            this.Controls.Add(this.textBoxNewFeed);
            this.Controls.Add(this.textBoxBaseAddress);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SDsetupGUI";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            this.Text = "Shoutcast Directory Plugin Setup";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void OK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a form shown with ShowDialog closes it and returns OK to the
            // caller, which then reads the properties.
            DialogResult = DialogResult.OK;
        }

        // properties
        public string BaseAddress
        {
            // Each property passes straight through to its control, so the values are what the
            // user has typed, without validation.
            get { return this.textBoxBaseAddress.Text; }
            set { this.textBoxBaseAddress.Text = value; }
        }

        public string GenreAppend
        {
            get { return textBoxGenre.Text; }
            set { textBoxGenre.Text = value; }
        }

        public string NewFeed
        {
            get { return this.textBoxNewFeed.Text; }
            set { this.textBoxNewFeed.Text = value; }
        }

        public bool NotifyCheckboxChecked
        {
            get { return this.checkBoxNotify.Checked; }
            set { this.checkBoxNotify.Checked = value; }
        }

        public string RecordPath
        {
            get { return this.textBoxRecordPath.Text; }
            set { this.textBoxRecordPath.Text = value; }
        }

        public string SearchAppend
        {
            get { return textBoxSearch.Text; }
            set { textBoxSearch.Text = value; }
        }

        public string StreamAppend
        {
            get { return textBoxStream.Text; }
            set { textBoxStream.Text = value; }
        }

        public string UserAgent
        {
            get { return tbUserAgent.Text; }
            set { tbUserAgent.Text = value; }
        }

    };

    // encapsulation class for shoutcast stations
    [Serializable()]
    [XmlRoot("station", Namespace = "", IsNullable = false)]
    class SDstation : SDbackGroundLoader
    {
        /// <summary>
        /// Chooses what ExecuteHandlingTarget does with the first playlist entry once the playlist
        /// download completes.
        /// </summary>
        private enum StationDownloadMode
        {
            playing = 0,
            recording = 1    
        }

        // member section
        private string m_Genre      = "";
        /// <summary>
        /// First address from the station's playlist. It is empty until a playlist has been
        /// handled, and once set it lets StartRecording skip the download.
        /// </summary>
        private string m_StreamUrl  = "";
        private string m_Listeners  = "";
        private string m_MetaInfo   = "";
        /// <summary>
        /// Created lazily by StartRecording before any path that reaches ExecuteRecord.
        /// </summary>
        private SDgraphBuilder m_RecordGraph;
        /// <summary>
        /// Holds the result of the last BuildRecordGraph call. StopRecording and recording failures
        /// clear it.
        /// </summary>
        private bool m_Recording = false;
        private string m_StationBitrate;
        private string m_StationId;
        private string m_StationName;
        private string m_Track      = "";
        /// <summary>
        /// Set just before each playlist download. It keeps its last value afterwards, which
        /// IsRecording combines with IsDownloading.
        /// </summary>
        private StationDownloadMode mode;

        /// <summary>
        /// Chains to the three-argument constructor with empty values, so the station uses the
        /// shared playlist file name.
        /// </summary>
        public SDstation()
            : this("", "", "")
        {
        }

        /// <summary>
        /// Copies only the directory fields. The stream URL, recording graph and recording state
        /// start fresh. Setting StationId through its property also recomputes TargetFile.
        /// </summary>
        public SDstation(SDstation aStation)
        {
            this.StationId   = aStation.StationId;
            this.StationName = aStation.StationName;
            this.Bitrate     = aStation.Bitrate;
            this.MetaInfo    = aStation.MetaInfo;
            this.Genre       = aStation.Genre;
            this.Listeners   = aStation.Listeners;
            this.Track       = aStation.Track;
        }

        public SDstation(string aStationName, string aStationId, string aBitrate)
        {
            m_StationName    = aStationName;
            m_StationId      = aStationId;
            m_StationBitrate = aBitrate;

            // Without an id, all such stations share a single playlist file.
            if ("" == aStationId)
            {   // empty station id
                this.TargetFile = Config.GetFolder(Config.Dir.Config) + @"\tunein-station.pls";
            }
            else
            {   // give each shoutcast station its individual playlist file
                // The id is made file-name safe. For example, id 12/34 gives
                // tunein-station-12_34.pls, because the slash is an invalid file name character.
                this.TargetFile = Config.GetFolder(Config.Dir.Config) + @"\tunein-station-" + ToFileNamePart(aStationId) + @".pls";
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise each character that the platform
        /// forbids in file names becomes an underscore, so a:b turns into a_b.
        /// </summary>
        private static string ToFileNamePart(string aValue)
        {
            if (string.IsNullOrEmpty(aValue))
            {
                return aValue;
            }

            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                aValue = aValue.Replace(c, '_');
            }

            return aValue;
        }

        public void DownloadPlaylist()
        {
            // The mode must be set before the request starts, because the completion handler reads
            // it to decide between play and record.
            mode = StationDownloadMode.playing;
            ExecuteDownload(SDconfiguration.PlaylistUrl(m_StationId));
        }

        /// <summary>
        /// Downloads the same playlist as DownloadPlaylist, but the completion handler will start a
        /// recording instead of playback.
        /// </summary>
        private void DownloadPlaylistRecord()
        {
            mode = StationDownloadMode.recording;
            ExecuteDownload(SDconfiguration.PlaylistUrl(m_StationId));
        }

        /// <summary>
        /// Keeps the MediaPortal GUI responsive with a wait cursor while the playlist transfer
        /// reports progress.
        /// </summary>
        protected override void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            using (new WaitCursor())
            {
                if (IsDownloading)
                {
                    GUIWindowManager.Process();
                }
            }
        }

        public override bool Equals(object obj)
        {
            // Uses the == operator below, so two stations are equal when their ids match.
            return ((obj is SDstation) && (this == (SDstation)obj));
        }

        /// <summary>
        /// Handles a finished playlist download. Only the first playlist entry is used, and its
        /// address is kept in m_StreamUrl so a later recording can skip the download.
        /// </summary>
        protected override bool ExecuteHandlingTarget()
        {
            switch (m_DownloadType)
            {
                case TDownloadType.fileDownload: // handling for file downloads
                    // A missing file returns false without deleting anything.
                    if (File.Exists(this.TargetFile))
                    {   // the station playlist file is available from stream
                        // then grab the first target where shoutcast provides 3 targets for one stream
                        if (PlayListFactory.IsPlayList(this.TargetFile))
                        {
                            // Each early false return below skips the deletion at the end, so the
                            // downloaded playlist stays on disk.
                            IPlayListIO playlistIO = PlayListFactory.CreateIO(this.TargetFile);
                            if (null == playlistIO)
                            {
                                return false;
                            }
                            PlayList playlist = new PlayList();
                            if (false == playlistIO.Load(playlist, this.TargetFile))
                            {
                                return false;
                            }
                            try
                            {
                                // Only the first entry is used, even when the playlist holds
                                // several alternative addresses.
                                if (0 < playlist.Count)
                                {
                                    PlayListItem item = playlist[0];
                                    // Stored before playing or recording, because ExecuteRecord
                                    // reads m_StreamUrl.
                                    m_StreamUrl = item.FileName;
                                    switch (mode)
                                    {
                                        case StationDownloadMode.playing:
                                            g_Player.PlayAudioStream(item.FileName);
                                            Log.Info("Shoutcast play : " + item.FileName);
                                            break;

                                        case StationDownloadMode.recording:
                                            ExecuteRecord();
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    Log.Info("Shoutcast: no item in playlist");
                                }
                            }
                            catch (Exception e)
                            {
                                // Playback or recording errors are logged and return false, and
                                // the file is left in place.
                                Log.Info("Shoutcast: playing station failed");
                                Log.Error(e);
                                return false;
                            }
                        }
                        else
                        {
                            Log.Info("Shoutcast: no playlist received");
                            return false;
                        }
                    }
                    else
                    {   // target file does not exist - that must be bad
                        return false;
                    }

                    try
                    {   // clean up
                        // The playlist file is deleted only after a successful handling, and
                        // errors in deleting it are ignored.
                        File.Delete(this.TargetFile);
                    }
                    catch
                    {
                    }

                    return true;

                case TDownloadType.dataDownload: // handling for data stream downloads
                    return false;

                default:
                    break; // silent drop for now
            }

            // Reached only through the default branch, which returns true without doing anything.
            return true;
        }

        private void ExecuteRecord()
        {
            // Builds the file name from the record path, the sanitized station name and the
            // current time. The parts are not zero padded, so minute 5 appears as 5 and hour 9 as
            // 9.
            string filename = SDconfiguration.RecordPath + "\\" + ToFileNamePart(m_StationName);
            DateTime date   = DateTime.Now;
            filename += " - " + date.Year + "-" + date.Month + "-" + date.Day + "-" + date.Hour + "_" + date.Minute;
            
            string extension = ".mp3";
            // Only the exact media type audio/aacp selects .aac. Every other value, including an
            // empty one, records to .mp3.
            if (m_MetaInfo == "audio/aacp")
            {
                extension = ".aac";
            }

            string testname  = filename + extension;
            int i = 0;

            // Appends -0, -1 and so on until the name is free. If name.mp3 and name-0.mp3 exist,
            // the recording goes to name-1.mp3.
            while (System.IO.File.Exists(testname))
            {
                testname = filename + "-" + i.ToString() + extension;
                i++;
            }

            // Relies on StartRecording having created m_RecordGraph, since this method is reached
            // only from StartRecording or from a recording-mode download it started.
            if (m_RecordGraph.BuildRecordGraph(m_StreamUrl, testname))
            {
                m_Recording = true;
            }
            else
            {
                m_Recording = false;
            }
        }

        /// <summary>
        /// Stations are equal by station id, so the hash code is the id's alone. The id must be
        /// non-null, otherwise this throws.
        /// </summary>
        public override int GetHashCode()
        {
            return m_StationId.GetHashCode();
        }

        /// <summary>
        /// Stations compare equal by station id only. Name, bitrate and the other fields are
        /// ignored. Null equals only null.
        /// </summary>
        public static bool operator ==(SDstation stationA, SDstation stationB)
        {
            // Both sides are cast to object so the null checks do not call this operator again
            // recursively.
            if ((null == (object)stationA) || (null == (object)stationB))
            {
                // Reached when at least one side is null, and true only when both are.
                return ((object)stationA == (object)stationB);
            }
            return (stationA.StationId == stationB.StationId);
        }

        public static bool operator !=(SDstation stationA, SDstation stationB)
        {
            // Defined as the negation of ==, so it also compares only station ids.
            return !(stationA == stationB);
        }

        public void StartRecording()
        {
            // Without a name and an id nothing happens, and IsRecording stays as it was.
            if ((m_StationName != "") && (m_StationId != ""))
            {
                try
                {
                    // IsRecording reports true while the playlist for the recording is still
                    // downloading. ExecuteRecord sets the flag to the graph result.
                    if (null == m_RecordGraph)
                    {
                        this.m_RecordGraph = new SDgraphBuilder();
                    }

                    // With a cached stream address, recording starts at once. Otherwise the
                    // playlist is fetched first and ExecuteRecord runs from the completion
                    // handler.
                    if (m_StreamUrl != "")
                    {
                        ExecuteRecord();
                    }
                    else
                    {
                        DownloadPlaylistRecord();
                    }
                }
                catch(Exception)
                {
                    // Any exception while starting leaves the station marked as not recording.
                    this.m_Recording = false;
                }
            }
        }

        // handler for dispose
        public void StopDownloads()
        {
            // Cancels this station's pending playlist download, if any.
            CancelDownload();
        }

        /// <summary>
        /// Clears the flag even when no graph exists, so IsRecording is false afterwards unless the
        /// playlist for a recording is still downloading.
        /// </summary>
        public void StopRecording()
        {
            this.m_Recording = false;

            if (null != m_RecordGraph)
            {
                m_RecordGraph.StopRecordGraph();
            }
        }

        // properties
        [XmlAttribute("bt")]
        public string Bitrate
        {
            get { return m_StationBitrate; }
            set { m_StationBitrate = value; }
        }

        [XmlAttribute("genre")]
        public string Genre
        {
            get { return this.m_Genre; }
            set { this.m_Genre = value; }
        }

        public bool IsRecording
        {
            // Reports a recording in progress while its playlist is still downloading, before
            // ExecuteRecord has set m_Recording.
            get { return this.m_Recording || ((StationDownloadMode.recording == mode) && IsDownloading); }
        }

        [XmlAttribute("lc")]
        public string Listeners
        {
            get { return this.m_Listeners; }
            set { this.m_Listeners = value; }
        }

        [XmlAttribute("mt")]
        public string MetaInfo
        {
            get { return m_MetaInfo; }
            set { m_MetaInfo = value; }
        }

        [XmlAttribute("id")]
        public string StationId
        {
            get { return m_StationId; }
            set
            {
                m_StationId = value;
                // Every assignment recomputes TargetFile, including those made by XML
                // deserialization and the copy constructor, using the per-station name pattern.
                this.TargetFile = Config.GetFolder(Config.Dir.Config) + @"\tunein-station-" + ToFileNamePart(m_StationId) + @".pls";
            }
        }

        [XmlAttribute("name")]
        public string StationName
        {
            get { return m_StationName; }
            set { m_StationName = value; }
        }

        [XmlAttribute("ct")]
        public string Track
        {
            get { return this.m_Track; }
            set { this.m_Track = value; }
        }

    };

    /// <summary>
    /// Holds the plugin's localized UI strings in static fields. They are null until LoadLanguage
    /// has run once, and each call overwrites them all.
    /// </summary>
    class CMultiLanguage
    {
        // local class members
        private static string m_ActionsTitle;
        private static string m_AddFavorite;
        private static string m_Description;
        private static string m_Error;
        private static string m_FavButton;
        private static string m_FavTitle;
        private static string m_GenreLabel;
        private static string m_Genres;
        private static string m_GenreTitle;
        private static string m_GrabGenres;
        private static string m_GrabPlaylistFailed;
        private static string m_GrabStations;
        private static string m_ListenersLabel;
        private static string m_MetaLabel;
        private static string m_MinBitrateButton;
        private static string m_NoGenres;
        private static string m_ReloadGenres;
        private static string m_ReloadStations;
        private static string m_RemoveFavorite;
        private static string m_SearchButton;
        private static string m_SearchText;
        private static string m_SearchTitle;
        private static string m_ShoutcastDir;
        private static string m_SortByBitrate;
        private static string m_SortByListeners;
        private static string m_SortByName;
        private static string m_Sorting;
        private static string m_StartRecording;
        private static string m_StartsWith;
        private static string m_Stations;
        private static string m_StopRecording;
        private static string m_TrackLabel;

        // static members
        static public void LoadLanguage()
        {
            string strSkinName;

            using (MediaPortal.Profile.Settings xmlreader = new MediaPortal.Profile.Settings(Config.GetFile(Config.Dir.Config, "MediaPortal.xml")))
            {
                // The language name is read from the skin section of MediaPortal.xml. English is
                // used when the entry is missing.
                strSkinName = xmlreader.GetValueAsString("skin", "language", "English");
            }

            // The language name selects the section in shoutcast-languages.xml. Each missing key
            // falls back to the English text given here.
            using (MediaPortal.Profile.Settings xmlreader = new MediaPortal.Profile.Settings(Config.GetFile(Config.Dir.Language, "shoutcast-languages.xml")))
            {
                // labels
                m_SortByName        = xmlreader.GetValueAsString(strSkinName, "SortByName", "Sort By: Name");
                m_SortByBitrate     = xmlreader.GetValueAsString(strSkinName, "SortByBitrate", "Sort By: Bitrate");
                m_SortByListeners   = xmlreader.GetValueAsString(strSkinName, "SortByListeners", "Sort By: Listeners");
                m_SearchText        = xmlreader.GetValueAsString(strSkinName, "SearchText", "Search");
                m_SearchTitle       = xmlreader.GetValueAsString(strSkinName, "SearchTitle", "Search: ");
                m_SearchButton      = xmlreader.GetValueAsString(strSkinName, "SearchButton", "Search station");
                m_FavTitle          = xmlreader.GetValueAsString(strSkinName, "FavTitle", "Favorites");
                m_FavButton         = xmlreader.GetValueAsString(strSkinName, "FavButton", "Favorites");
                m_MinBitrateButton  = xmlreader.GetValueAsString(strSkinName, "MinBitrateButton", "Min. Bitrate");
                m_GenreTitle        = xmlreader.GetValueAsString(strSkinName, "GenreTitle", "Genre: ");
                m_GenreLabel        = xmlreader.GetValueAsString(strSkinName, "GenreLabel", "Genre: ");
                m_Genres            = xmlreader.GetValueAsString(strSkinName, "Genres", "Genres");
                m_ReloadGenres      = xmlreader.GetValueAsString(strSkinName, "ReloadGenres", "Reload genres");
                m_ReloadStations    = xmlreader.GetValueAsString(strSkinName, "ReloadStations", "Reload stations");
                m_AddFavorite       = xmlreader.GetValueAsString(strSkinName, "AddFavorite", "Add to favorites");
                m_RemoveFavorite    = xmlreader.GetValueAsString(strSkinName, "RemoveFavorite", "Remove from favorites");
                m_ActionsTitle      = xmlreader.GetValueAsString(strSkinName, "ActionsTitle", "Actions");
                m_MetaLabel         = xmlreader.GetValueAsString(strSkinName, "MetaLabel", "Meta: ");
                m_ListenersLabel    = xmlreader.GetValueAsString(strSkinName, "ListenersLabel", "Listeners: ");
                m_TrackLabel        = xmlreader.GetValueAsString(strSkinName, "TrackLabel", "Track: ");
                m_Sorting           = xmlreader.GetValueAsString(strSkinName, "Sorting", "Sorting");
                m_StartsWith        = xmlreader.GetValueAsString(strSkinName, "StartsWith", "Starts with");
                m_Stations          = xmlreader.GetValueAsString(strSkinName, "Stations", "Stations");
                m_ShoutcastDir      = xmlreader.GetValueAsString(strSkinName, "ShoutcastDir", "Shoutcast Directory");
   
                // dialogs
                m_Error             = xmlreader.GetValueAsString(strSkinName, "Error", "Error");
                m_GrabGenres        = xmlreader.GetValueAsString(strSkinName, "GrabGenres", "grabbing genres...");
                m_GrabStations      = xmlreader.GetValueAsString(strSkinName, "GrabStations", "grabbing stations...");
                m_NoGenres          = xmlreader.GetValueAsString(strSkinName, "NoGenres", "No genres available!");
                m_GrabPlaylistFailed= xmlreader.GetValueAsString(strSkinName, "GrabPlaylistFailed", "grabbing station playlist...");
                m_Description       = xmlreader.GetValueAsString(strSkinName, "Description", "Listen to all stations of the shoutcast directory");

                m_StartRecording    = xmlreader.GetValueAsString(strSkinName, "StartRecording", "Record");
                m_StopRecording     = xmlreader.GetValueAsString(strSkinName, "StopRecording", "Stop recording");
            }

            return;
        }

        // properties
        static public string ActionsTitle
        {
            // Each accessor returns the value loaded by the latest LoadLanguage call, or null
            // before the first one.
            get { return m_ActionsTitle; }
        }

        static public string AddFavorite
        {
            get { return m_AddFavorite; }
        }

        static public string Description
        {
            get { return m_Description; }
        }

        static public string Error
        {
            get { return m_Error; }
        }

        static public string FavButton
        {
            get { return m_FavButton; }
        }

        static public string FavTitle
        {
            get { return m_FavTitle; }
        }

        static public string GenreLabel
        {
            get { return m_GenreLabel; }
        }

        static public string Genres
        {
            get { return m_Genres; }
        }

        static public string GenreTitle
        {
            get { return m_GenreTitle; }
        }

        static public string GrabGenres
        {
            get { return m_GrabGenres; }
        }

        static public string GrabPlaylistFailed
        {
            get { return m_GrabPlaylistFailed; }
        }

        static public string GrabStations
        {
            get { return m_GrabStations; }
        }

        static public string ListenersLabel
        {
            get { return m_ListenersLabel; }
        }

        static public string MetaLabel
        {
            get { return m_MetaLabel; }
        }

        static public string MinBitrateButton
        {
            get { return m_MinBitrateButton; }
        }

        static public string NoGenres
        {
            get { return m_NoGenres; }
        }

        static public string ReloadGenres
        {
            get { return m_ReloadGenres; }
        }

        static public string ReloadStations
        {
            get { return m_ReloadStations; }
        }

        static public string RemoveFavorite
        {
            get { return m_RemoveFavorite; }
        }

        static public string SearchButton
        {
            get { return m_SearchButton; }
        }

        static public string SearchText
        {
            get { return m_SearchText; }
        }

        static public string SearchTitle
        {
            get { return m_SearchTitle; }
        }

        static public string ShoutcastDir
        {
            get { return m_ShoutcastDir; }
        }

        static public string SortByBitrate
        {
            get { return m_SortByBitrate; }
        }

        static public string SortByListeners
        {
            get { return m_SortByListeners; }
        }

        static public string SortByName
        {
            get { return m_SortByName; }
        }

        static public string Sorting
        {
            get { return m_Sorting; }
        }

        static public string StartRecording
        {
            get { return m_StartRecording; }
        }

        static public string StartsWith
        {
            get { return m_StartsWith; }
        }

        static public string Stations
        {
            get { return m_Stations; }
        }

        static public string StopRecording
        {
            get { return m_StopRecording; }
        }

        static public string TrackLabel
        {
            get { return m_TrackLabel; }
        }

    };
}
