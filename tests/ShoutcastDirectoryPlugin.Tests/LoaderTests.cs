/*
 * Drives the loaders directly against the test server that TestHost points the settings at. Each
 * test instance rewrites the settings file and reads it into the static SDconfiguration, so
 * changes one test makes, such as a new GenreAppend, do not reach the next. Wait pumps
 * GUIWindowManager.Process on the test thread, and the host's GUI synchronization context is
 * installed on that thread.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using Xunit;

namespace ShoutcastDirectoryPlugin.Tests
{
  /// <summary>
  /// The loaders against the directory server: what they send, a request the server refuses, and a
  /// request made while another is still running.
  /// </summary>
  public class LoaderTests
  {
    public LoaderTests()
    {
      TestHost.WriteSettings(false);
      SDconfiguration.ReadConfiguration();
      SynchronizationContext.SetSynchronizationContext(GUIWindowManager.Context);
    }

    /// <summary>
    /// Does what the window's WaitForDownload does, without the status label.
    /// </summary>
    private static void Wait(SDbackGroundLoader aLoader)
    {
      while (aLoader.IsDownloading)
      {
        GUIWindowManager.Process();
      }
    }

    [Fact]
    public void AStoredUserAgentIsSentAsItIsAndRandomizeSendsAGeneratedOne()
    {
      SDgenre genre = new SDgenre("Pop");
      SDconfiguration.UserAgent = "TestAgent/1.0";
      genre.DownloadStations();
      Wait(genre);
      // This repeats the genre request just made, now sent with the stored agent; the server keeps
      // the agent of the last request.
      genre.ExecuteLastDownload();
      Wait(genre);
      Assert.Equal("TestAgent/1.0", TestHost.Server.LastUserAgent);
      Assert.Equal(3, genre.StationList.Count);

      SDconfiguration.UserAgent = "randomize";
      genre.ExecuteLastDownload();
      Wait(genre);
      // The stored value "randomize" is not sent as it is; a generated agent of this shape is sent
      // instead.
      Assert.Matches(@"^(Opera|Lynx|iCab|Mozilla/[45]\.0) (\[[a-z]+\] )?\(", TestHost.Server.LastUserAgent);
    }

    [Fact]
    public void ANewDownloadTakesOverFromOneStillRunning()
    {
      // the first request goes to a listener that never answers
      TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
      silent.Start();
      string server = SDconfiguration.BaseAddress;
      // Port 0 lets the system pick a free port; the listener accepts connections but never
      // replies.
      SDconfiguration.BaseAddress = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/sbin/";
      SDgenre genre = new SDgenre("Jazz");
      genre.DownloadStations();
      // The address is set back before the search, so only the second request reaches the test
      // server, and its stations, not Jazz's, must be the ones left.
      SDconfiguration.BaseAddress = server;
      genre.DownloadSearchStations("smooth");
      Wait(genre);
      silent.Stop();
      Assert.Equal(new[] { "Smooth Night Jazz", "Indie Rock Radio" }, genre.StationList.Select(s => s.StationName));
    }

    [Fact]
    public void AFailedDownloadKeepsTheStationsItHad()
    {
      SDgenre genre = new SDgenre("Jazz");
      genre.DownloadStations();
      Wait(genre);
      // The server does not have this page, so the second request fails while the first one's
      // three stations remain.
      SDconfiguration.GenreAppend = "missing.phtml?genre=";
      genre.DownloadStations();
      Wait(genre);
      Assert.Equal(3, genre.StationList.Count);
    }

    [Fact]
    public void AnUnknownStationPlaysNothing()
    {
      string playing = g_Player.CurrentFile;
      // The server does not know id 9999, so the player must keep whatever it played before.
      SDstation station = new SDstation("Nowhere", "9999", "128");
      station.DownloadPlaylist();
      Wait(station);
      Assert.Equal(playing, g_Player.CurrentFile);
      Assert.DoesNotContain("9999", playing ?? "");
    }
  }
}
