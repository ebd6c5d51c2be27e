/*
 * Runs the whole plug-in under TestHost.Run, which takes a script of one action per line and
 * returns the printed screens. The actions are "pick n" for the nth list item, "click n" for
 * control n and "menu n" for item n's context menu, followed by the lines that answer the dialog,
 * plus "track" and "quit". windows[1] is the first screen, and each action adds one. Output
 * printed between screens, such as server requests and dialogs, appears in the screen before it
 * or, before the first screen, in windows[0]. Items reads the list entries out of a screen.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace ShoutcastDirectoryPlugin.Tests
{
  /// <summary>
  /// The jobs as the host runner does them: typed actions in, the printed windows out.
  /// </summary>
  public class WindowTests
  {
    public WindowTests()
    {
      TestHost.WriteSettings(false);
    }

    [Fact]
    public void SetupIsFilledFromTheSettingsAndOkSavesAllEight()
    {
      string[] shown = null;
      // The Windows Forms timer ticks on the UI thread during ShowDialog's modal loop. It polls
      // every 50 ms until the setup form is open, records what the form shows, sets all eight
      // fields and presses accept.
      Timer timer = new Timer { Interval = 50 };
      timer.Tick += delegate
      {
        SDsetupGUI setup = Application.OpenForms.OfType<SDsetupGUI>().FirstOrDefault();
        if (null == setup) return;
        timer.Stop();
        shown = new[] { setup.BaseAddress, setup.StreamAppend, setup.UserAgent, setup.NotifyCheckboxChecked.ToString() };
        setup.BaseAddress = "http://127.0.0.1:1/b/";
        setup.NewFeed = "feed";
        setup.SearchAppend = "search=";
        setup.StreamAppend = "stream=";
        setup.GenreAppend = "genre=";
        setup.NotifyCheckboxChecked = true;
        setup.RecordPath = "/records";
        setup.UserAgent = "Agent/2";
        ((Button)setup.AcceptButton).PerformClick();
      };
      timer.Start();
      // The second argument opens the setup form instead of the window.
      TestHost.Run("", true);

      // The form shows the test server's address, the stream page, the stored "randomize" agent
      // and notifications off, as WriteSettings(false) wrote them.
      Assert.Equal(new[] { "http://127.0.0.1:" + TestHost.Port + "/sbin/", "tunein-station.pls?id=", "randomize", "False" }, shown);
      // Entries are sorted by name, so their order in the file does not matter; the checkbox is
      // saved as "yes".
      Assert.Equal("BaseAddress=http://127.0.0.1:1/b/ GenreAppend=genre= NewFeed=feed NotifyEnabled=yes RecordPath=/records SearchAppend=search= StreamAppend=stream= UserAgent=Agent/2",
        string.Join(" ", XDocument.Load(TestHost.SettingsFile).Descendants("entry").Select(e => e.Attribute("name").Value + "=" + e.Value).OrderBy(s => s)));
    }

    [Fact]
    public void OpeningListsTheGenresByNameInAnyCase()
    {
      string[] windows = TestHost.Run("quit\n");
      Assert.StartsWith("Genres\n", windows[1]);
      // The order ignores letter case, so "classical" sorts before "Jazz".
      Assert.Equal(new[] { "classical", "Jazz", "Pop", "Rock" }, TestHost.Items(windows[1]));
    }

    [Fact]
    public void NoGenresShowsTheError()
    {
      // The settings point at a free port with nothing listening, so the genre download fails
      // before the first screen.
      TestHost.WriteSettings(false, TestHost.FreePort());
      string[] windows = TestHost.Run("quit\n");
      Assert.Contains("[ok] Error: No genres available!", windows[0]);
      // The title is still the one OnPageLoad set, because ShowGenres returns before its own
      // SetView.
      Assert.StartsWith("Shoutcast Directory\n", windows[1]);
      Assert.Empty(TestHost.Items(windows[1]));
    }

    [Fact]
    public void PickingAGenreListsItsStations()
    {
      // Items count from 1, so "pick 2" opens Jazz, the second of classical, Jazz, Pop and Rock.
      string[] windows = TestHost.Run("pick 2\nquit\n");
      Assert.StartsWith("Genre: Jazz\n", windows[2]);
      Assert.Equal(new[] { "Smooth Night Jazz", "Blue Note Lounge", "Bebop Corner" }, TestHost.Items(windows[2]));
    }

    [Fact]
    public void SearchListsTheMatchesAndStaysOnTopOfTheGenres()
    {
      // click 4 is the search button and "smooth" is typed. click 2 shows the genres with the
      // search on top. click 4 with an empty line adds nothing, so the last screen lists the same
      // items.
      string[] windows = TestHost.Run("click 4\nsmooth\nclick 2\nclick 4\n\nquit\n");
      Assert.StartsWith("Search: smooth\n", windows[2]);
      Assert.Equal(new[] { "Smooth Night Jazz", "Indie Rock Radio" }, TestHost.Items(windows[2]));
      Assert.Equal(new[] { "Search: smooth", "classical", "Jazz", "Pop", "Rock" }, TestHost.Items(windows[3]));
      Assert.StartsWith("Genres\n", windows[4]);
      Assert.Equal(TestHost.Items(windows[3]), TestHost.Items(windows[4]));
    }

    [Fact]
    public void SortingByTheMethodInUseTurnsTheOrderAround()
    {
      // Trace on Rock: the stations start by listeners ascending; Listeners again reverses them;
      // Name keeps the descending direction; Name again makes it ascending; Bitrate sorts
      // ascending; Bitrate again sorts descending.
      string[] windows = TestHost.Run("pick 4\nclick 3\n1\nclick 3\n2\nclick 3\n2\nclick 3\n3\nclick 3\n3\nquit\n");
      Assert.Equal(new[] { "Hard Rock Hour", "Classic Rock Garage", "Indie Rock Radio" }, TestHost.Items(windows[2]));
      Assert.Equal(new[] { "Indie Rock Radio", "Classic Rock Garage", "Hard Rock Hour" }, TestHost.Items(windows[3]));
      Assert.Equal(new[] { "Indie Rock Radio", "Hard Rock Hour", "Classic Rock Garage" }, TestHost.Items(windows[4]));
      Assert.Equal(new[] { "Classic Rock Garage", "Hard Rock Hour", "Indie Rock Radio" }, TestHost.Items(windows[5]));
      Assert.Equal(new[] { "Indie Rock Radio", "Classic Rock Garage", "Hard Rock Hour" }, TestHost.Items(windows[6]));
      Assert.Equal(new[] { "Hard Rock Hour", "Classic Rock Garage", "Indie Rock Radio" }, TestHost.Items(windows[7]));
      Assert.Contains("button 3: Sort By: Bitrate\n", windows[7]);
    }

    [Fact]
    public void PickingAStationPlaysItAndShowsItsDetails()
    {
      // Screen 3 comes after picking Jazz and then its first station, Smooth Night Jazz.
      string window = TestHost.Run("pick 2\npick 1\nquit\n")[3];
      Assert.Contains("label 11: Genre: Jazz\nlabel 12: Meta: audio/aacp\nlabel 13: Listeners: 1250\nlabel 14: Track: The Quartet - Late Hours\n", window);
      Assert.Contains("playing: http://streams.example.net:8000/1002\n", window);
    }

    [Fact]
    public void FavouritesAreAddedOnceKeptInTheirFileAndRemoved()
    {
      // First run: station 1 of Jazz is added twice and station 2 once, and the favorites list
      // must still show only two.
      TestHost.Run("pick 2\nmenu 1\n1\nmenu 1\n1\nmenu 2\n1\nquit\n");
      string[] windows = TestHost.Run("click 5\npick 1\nmenu 1\n1\nquit\n");
      Assert.StartsWith("Favorites\n", windows[2]);
      Assert.Equal(new[] { "Smooth Night Jazz", "Blue Note Lounge" }, TestHost.Items(windows[2]));
      // The playlist request that "pick 1" makes for Smooth Night Jazz, id 1002, is printed after
      // the Favorites screen.
      Assert.Contains("200 /sbin/tunein-station.pls?id=1002 ", windows[2]);
      // In favorites view, the first entry of a station's menu is removal.
      Assert.Contains("  1. Remove from favorites\n", windows[3]);
      Assert.Equal(new[] { "Blue Note Lounge" }, TestHost.Items(windows[4]));
      // Only Blue Note Lounge, id 1001, is left in the favorites file after 1002 is removed.
      Assert.Equal("1001", XDocument.Load(Path.Combine(TestHost.Folder, "shoutcastfav.xml")).Root.Element("station").Attribute("id").Value);
      // The remaining favorite is removed as well, so no favorite is left behind.
      TestHost.Run("click 5\nmenu 1\n1\nquit\n");
    }

    [Fact]
    public void ReloadsRepeatTheStationsAndGenresDownloads()
    {
      // Entry 3 of a station's menu is the stations reload (after favorite and recording); in
      // genres view, the only entry, 1, is the genres reload.
      string[] windows = TestHost.Run("pick 2\nmenu 1\n3\nclick 2\nmenu 1\n1\nquit\n");
      string output = string.Join("", windows);
      // Each request appears twice in the server lines: once when first opened and once on reload.
      Assert.Equal(2, output.Split(new[] { "newxml.phtml?genre=Jazz " }, 0).Length - 1);
      Assert.Equal(2, output.Split(new[] { "newxml.phtml [" }, 0).Length - 1);
      Assert.Equal(new[] { "Smooth Night Jazz", "Blue Note Lounge", "Bebop Corner" }, TestHost.Items(windows[3]));
      Assert.Equal(new[] { "classical", "Jazz", "Pop", "Rock" }, TestHost.Items(windows[5]));
    }

    [Fact]
    public void ANewTrackIsNotifiedOnlyWhenSetTo()
    {
      TestHost.WriteSettings(true);
      // "track" sets the playing title, which prints a notify dialog only when notifications are
      // on in the settings.
      Assert.Contains("[notify] Track: Song A\n", string.Join("", TestHost.Run("track Song A\nquit\n")));
      TestHost.WriteSettings(false);
      Assert.DoesNotContain("[notify]", string.Join("", TestHost.Run("track Song B\nquit\n")));
    }

    [Fact]
    public void TextsFollowTheHostsLanguageAndEnglishWhereMissing()
    {
      string settings = Path.Combine(TestHost.Folder, "MediaPortal.xml");
      // The language comes from the skin section of the host's own settings file; an unknown one
      // falls back to the English texts.
      File.WriteAllText(settings, "<profile><section name=\"skin\"><entry name=\"language\">German</entry></section></profile>");
      Assert.Contains("button 3: Sortieren: Hörer\nbutton 4: Sender suchen\nbutton 5: Favoriten\n", TestHost.Run("quit\n")[1]);
      File.WriteAllText(settings, "<profile><section name=\"skin\"><entry name=\"language\">Klingon</entry></section></profile>");
      Assert.Contains("button 3: Sort By: Listeners\nbutton 4: Search station\nbutton 5: Favorites\n", TestHost.Run("quit\n")[1]);
      // The file is deleted so later tests get the default language.
      File.Delete(settings);
    }
  }
}
