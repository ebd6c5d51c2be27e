// Stand-in for the media-center host's GUI library (MediaPortal.GUI.Library): only the members that
// the plug-in calls. A window loads its skin file's controls and binds them to its [SkinControl]
// fields; the host runner dispatches page load, clicks and context menus. There is no renderer:
// controls only hold their texts, and Process() stands for one turn of the host's loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Xml;

namespace MediaPortal.GUI.Library
{
  public static class Log
  {
    public static void Info(string aFormat, params object[] aArgs)
    {
      Console.Error.WriteLine("INFO  " + (0 == aArgs.Length ? aFormat : String.Format(aFormat, aArgs)));
    }

    public static void Error(string aText)
    {
      Console.Error.WriteLine("ERROR " + aText);
    }

    public static void Error(Exception aException)
    {
      Error(aException.Message);
    }
  }

  public static class GUIWindowManager
  {
    /// <summary>
    /// The host's thread: a download started there reports its progress and completion back to it,
    /// and Process runs those reports, as the host's message loop does.
    /// </summary>
    public static readonly SynchronizationContext Context = new HostContext();
    private static readonly ConcurrentQueue<System.Action> m_Posted = new ConcurrentQueue<System.Action>();

    public static void Process()
    {
      Thread.Sleep(10);
      System.Action posted;
      while (m_Posted.TryDequeue(out posted))
      {
        posted();
      }
    }

    private class HostContext : SynchronizationContext
    {
      public override void Post(SendOrPostCallback aCallback, object aState)
      {
        m_Posted.Enqueue(() => aCallback(aState));
      }

      public override SynchronizationContext CreateCopy()
      {
        return this;
      }
    }
  }

  public class WaitCursor : IDisposable
  {
    public void Dispose() { }
  }

  public static class GUIPropertyManager
  {
    public delegate void OnPropertyChangedHandler(string tag, string tagValue);
    public static event OnPropertyChangedHandler OnPropertyChanged;
    private static Dictionary<string, string> m_Properties = new Dictionary<string, string>();

    public static string GetProperty(string aTag)
    {
      string value;
      return m_Properties.TryGetValue(aTag, out value) ? value : "";
    }

    public static void SetProperty(string aTag, string aValue)
    {
      if (GetProperty(aTag) == aValue) return;
      m_Properties[aTag] = aValue;
      if (null != OnPropertyChanged) OnPropertyChanged(aTag, aValue);
    }
  }

  public interface ISetupForm
  {
    string PluginName();
    string Description();
    void ShowPlugin();
    int GetWindowId();
    bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage);
  }

  public class Action
  {
    public enum ActionType { ACTION_SELECT_ITEM }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class SkinControlAttribute : Attribute
  {
    public SkinControlAttribute(int id) { ID = id; }
    public int ID { get; private set; }
  }

  public class GUIControl
  {
    public int GetID { get; set; }
  }

  public class GUIButtonControl : GUIControl
  {
    public string Label { get; set; }
  }

  public class GUILabelControl : GUIControl
  {
    public string Label { get; set; }
  }

  public class GUIListItem
  {
    public GUIListItem(string aLabel) { Label = aLabel; }
    public string Label { get; set; }
    public string Label2 { get; set; }
    public object MusicTag { get; set; }
  }

  public class GUIListControl : GUIControl
  {
    public List<GUIListItem> ListItems = new List<GUIListItem>();
    public int SelectedListItemIndex { get; set; }

    public GUIListItem SelectedListItem
    {
      get { return SelectedListItemIndex < ListItems.Count ? ListItems[SelectedListItemIndex] : null; }
    }

    public void Add(GUIListItem aItem) { ListItems.Add(aItem); }

    public void Clear()
    {
      ListItems.Clear();
      SelectedListItemIndex = 0;
    }
  }

  public class GUIWindow
  {
    public List<GUIControl> Controls = new List<GUIControl>();
    public int GetID { get; set; }

    public virtual bool Init() { return true; }

    /// <summary>
    /// Makes a control for each control element (type and id) of the skin file and hands it to the
    /// field whose SkinControl attribute holds that id.
    /// </summary>
    public bool Load(string aSkinFile)
    {
      XmlDocument skin = new XmlDocument();
      skin.Load(aSkinFile);
      foreach (XmlNode node in skin.SelectNodes("/window/controls/control"))
      {
        GUIControl control;
        switch (node.SelectSingleNode("type").InnerText)
        {
          case "button": control = new GUIButtonControl(); break;
          case "label": control = new GUILabelControl(); break;
          default: control = new GUIListControl(); break;
        }
        control.GetID = int.Parse(node.SelectSingleNode("id").InnerText);
        Controls.Add(control);
        foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
          SkinControlAttribute attribute = (SkinControlAttribute)Attribute.GetCustomAttribute(field, typeof(SkinControlAttribute));
          if (null != attribute && attribute.ID == control.GetID) field.SetValue(this, control);
        }
      }
      return true;
    }

    // the host's dispatch: window activation, a click on a control, the context menu key
    public void PageLoad() { OnPageLoad(); }

    public void Click(int aControlId)
    {
      OnClicked(aControlId, Controls.Find(c => c.GetID == aControlId), Action.ActionType.ACTION_SELECT_ITEM);
    }

    public void ContextMenu() { OnShowContextMenu(); }

    protected virtual void OnPageLoad() { }

    protected virtual void OnClicked(int controlId, GUIControl control, Action.ActionType actionType) { }

    protected virtual void OnShowContextMenu() { }
  }
}
