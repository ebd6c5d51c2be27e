// Stand-in for the host's playlists (MediaPortal.Playlists): reads .pls playlists, whose FileN
// entries become the items in the order of N.
using System;
using System.Collections.Generic;
using System.IO;

namespace MediaPortal.Playlists
{
  public class PlayListItem
  {
    public string FileName { get; set; }
  }

  public class PlayList : List<PlayListItem> { }

  public interface IPlayListIO
  {
    bool Load(PlayList playlist, string fileName);
  }

  public class PlayListPLSIO : IPlayListIO
  {
    public bool Load(PlayList playlist, string fileName)
    {
      SortedDictionary<int, string> files = new SortedDictionary<int, string>();
      foreach (string line in File.ReadAllLines(fileName))
      {
        int split = line.IndexOf('=');
        int number;
        if (split > 4 && line.StartsWith("File", StringComparison.OrdinalIgnoreCase)
          && int.TryParse(line.Substring(4, split - 4), out number))
        {
          files[number] = line.Substring(split + 1).Trim();
        }
      }
      foreach (string file in files.Values)
      {
        playlist.Add(new PlayListItem { FileName = file });
      }
      return true;
    }
  }

  public static class PlayListFactory
  {
    public static bool IsPlayList(string fileName)
    {
      return ".pls" == Path.GetExtension(fileName).ToLowerInvariant();
    }

    public static IPlayListIO CreateIO(string fileName)
    {
      // In this stub only .pls files get a reader and anything else gives null, while
      // MediaPortal's factory also reads other formats such as .m3u.
      return IsPlayList(fileName) ? new PlayListPLSIO() : null;
    }
  }
}
