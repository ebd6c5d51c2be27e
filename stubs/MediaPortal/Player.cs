// Stand-in for the host's player (MediaPortal.Player): it plays nothing, it only keeps the stream
// address it was handed and says what it plays.
using MediaPortal.GUI.Library;

namespace MediaPortal.Player
{
  public static class g_Player
  {
    public static string CurrentFile { get; private set; }

    public static bool PlayAudioStream(string aUrl)
    {
      CurrentFile = aUrl;
      Log.Info("g_Player: playing {0}", aUrl);
      return true;
    }
  }
}
