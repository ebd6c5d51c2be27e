using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MediaPortal.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShoutcastDirectoryPlugin.Tests
{
  /// <summary>
  /// What the tests share: one settings folder (the plug-in fixes its file names at first use), the
  /// directory server on a free port, and the host runner with standard input and output.
  /// </summary>
  static class TestHost
  {
    public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sd-tests-" + Guid.NewGuid().ToString("N"))).FullName;
    public static readonly string SettingsFile = Path.Combine(Folder, "shoutcastdir.xml");
    public static readonly int Port = FreePort();
    public static readonly DirectoryServer.Server Server = new DirectoryServer.Server(Port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stations.xml"));

    static TestHost()
    {
      Config.SetFolder(Config.Dir.Config, Folder);
    }

    public static int FreePort()
    {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    public static void WriteSettings(bool aNotify, int aPort = 0)
    {
      File.WriteAllText(SettingsFile, "<profile><section name=\"shoutcast\"><entry name=\"BaseAddress\">http://127.0.0.1:"
        + (0 == aPort ? Port : aPort) + "/sbin/</entry><entry name=\"NotifyEnabled\">" + (aNotify ? "yes" : "no") + "</entry></section></profile>");
    }

    /// <summary>
    /// Runs the host runner on the plug-in with the typed input and gives back the windows it
    /// printed, the first one as the window opened; [0] holds what came before.
    /// </summary>
    public static string[] Run(string aInput, bool aSetup = false)
    {
      TextWriter console = Console.Out;
      StringWriter output = new StringWriter();
      Console.SetIn(new StringReader(aInput));
      Console.SetOut(output);
      try
      {
        HostRunner.Program.Run(typeof(SDconfiguration).Assembly, Folder, aSetup);
      }
      finally
      {
        Console.SetOut(console);
      }
      return output.ToString().Split(new[] { "== " }, StringSplitOptions.None);
    }

    public static string[] Items(string aWindow)
    {
      return Regex.Matches(aWindow, @"^  \d+\. (.+?)  ", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }
  }
}
