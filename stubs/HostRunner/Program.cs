// Stand-in for the media-center host, the short example that does the host's part: it loads the
// plug-in assembly and finds its window class (a GUIWindow that is also an ISetupForm) as the host
// does. With "setup" it opens the plug-in's setup dialog; else it opens the window and takes typed
// actions from standard input, printing the window after each:
//   click ID    click the control with that id      pick N    pick list item N
//   menu N      context menu on list item N         track T   the player's current track is now T
//   quit
// Usage: HostRunner.exe PLUGIN.dll SETTINGS_FOLDER [setup]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Player;

namespace HostRunner
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      Run(Assembly.LoadFrom(args[0]), args[1], 2 < args.Length && "setup" == args[2]);
    }

    public static void Run(Assembly aPlugin, string aSettingsFolder, bool aSetup)
    {
      Config.SetFolder(Config.Dir.Config, Directory.CreateDirectory(aSettingsFolder).FullName);
      // the plug-in's own folder: CodeBase, as the assembly itself may run from a shadow copy
      string pluginFolder = Path.GetDirectoryName(new Uri(aPlugin.CodeBase).LocalPath);
      Config.SetFolder(Config.Dir.Language, pluginFolder);
      Config.SetFolder(Config.Dir.Skin, pluginFolder);
      Type type = aPlugin.GetTypes().First(t => typeof(GUIWindow).IsAssignableFrom(t) && typeof(ISetupForm).IsAssignableFrom(t));
      ISetupForm plugin = (ISetupForm)Activator.CreateInstance(type);
      if (aSetup)
      {
        plugin.ShowPlugin();
        return;
      }

      SynchronizationContext.SetSynchronizationContext(GUIWindowManager.Context);
      GUIWindow window = (GUIWindow)plugin;
      window.Init();
      string home, image, focus, picture;
      plugin.GetHome(out home, out image, out focus, out picture);
      Console.WriteLine("plug-in {0} (window {1}): {2}; home button: {3}", plugin.PluginName(), plugin.GetWindowId(), plugin.Description(), home);
      window.PageLoad();
      GUIListControl list = window.Controls.OfType<GUIListControl>().First();
      for (string line = ""; null != line && "quit" != line; line = Console.ReadLine())
      {
        string[] action = line.Split(new char[] { ' ' }, 2);
        switch (action[0])
        {
          case "click": window.Click(int.Parse(action[1])); break;
          case "pick": list.SelectedListItemIndex = int.Parse(action[1]) - 1; window.Click(list.GetID); break;
          case "menu": list.SelectedListItemIndex = int.Parse(action[1]) - 1; window.ContextMenu(); break;
          case "track": GUIPropertyManager.SetProperty("#Play.Current.Title", action[1]); break;
        }
        Print(window);
      }
    }

    private static void Print(GUIWindow aWindow)
    {
      Console.WriteLine("== " + GUIPropertyManager.GetProperty("#currentmodule"));
      foreach (GUIControl control in aWindow.Controls)
      {
        if (control is GUIButtonControl)
        {
          Console.WriteLine("button {0}: {1}", control.GetID, ((GUIButtonControl)control).Label);
        }
        else if (control is GUILabelControl)
        {
          Console.WriteLine("label {0}: {1}", control.GetID, ((GUILabelControl)control).Label);
        }
        else
        {
          GUIListControl list = (GUIListControl)control;
          for (int i = 0; i < list.ListItems.Count; i++)
          {
            Console.WriteLine("  {0}. {1}  {2}", i + 1, list.ListItems[i].Label, list.ListItems[i].Label2);
          }
        }
      }
      Console.WriteLine("playing: " + g_Player.CurrentFile);
    }
  }
}
