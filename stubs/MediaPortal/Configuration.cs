// Stand-in for the host's folder configuration (MediaPortal.Configuration). The folders are a
// setting of this stand-in: the host runner, or a test, points each at a folder of its own before
// the plug-in is used. A folder never set is the current directory.
using System.Collections.Generic;
using System.IO;

namespace MediaPortal.Configuration
{
  public static class Config
  {
    public enum Dir { Config, Language, Skin }

    private static Dictionary<Dir, string> m_Folders = new Dictionary<Dir, string>();

    public static void SetFolder(Dir aDir, string aFolder)
    {
      m_Folders[aDir] = aFolder;
    }

    public static string GetFolder(Dir aDir)
    {
      string folder;
      return m_Folders.TryGetValue(aDir, out folder) ? folder : Directory.GetCurrentDirectory();
    }

    public static string GetFile(Dir aDir, string aFileName)
    {
      return Path.Combine(GetFolder(aDir), aFileName);
    }
  }
}
