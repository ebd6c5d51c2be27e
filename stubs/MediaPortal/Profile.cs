// Stand-in for the host's settings files (MediaPortal.Profile): an XML file of sections holding
// named entries, <profile><section name="..."><entry name="...">value</entry></section></profile>.
// A missing file, section or entry gives the default; what is set is saved on Dispose.
using System;
using System.IO;
using System.Xml;

namespace MediaPortal.Profile
{
  public class Settings : IDisposable
  {
    private string m_FileName;
    private XmlDocument m_Document = new XmlDocument();
    private bool m_Changed = false;

    public Settings(string aFileName)
    {
      m_FileName = aFileName;
      if (File.Exists(aFileName))
      {
        m_Document.Load(aFileName);
      }
      else
      {
        m_Document.AppendChild(m_Document.CreateElement("profile"));
      }
    }

    public string GetValueAsString(string aSection, string aEntry, string aDefault)
    {
      XmlElement entry = Entry(aSection, aEntry, false);
      return null == entry ? aDefault : entry.InnerText;
    }

    public bool GetValueAsBool(string aSection, string aEntry, bool aDefault)
    {
      return "yes" == GetValueAsString(aSection, aEntry, aDefault ? "yes" : "no");
    }

    public void SetValue(string aSection, string aEntry, object aValue)
    {
      Entry(aSection, aEntry, true).InnerText = Convert.ToString(aValue);
      m_Changed = true;
    }

    public void SetValueAsBool(string aSection, string aEntry, bool aValue)
    {
      SetValue(aSection, aEntry, aValue ? "yes" : "no");
    }

    public void Dispose()
    {
      if (m_Changed) m_Document.Save(m_FileName);
    }

    private XmlElement Entry(string aSection, string aEntry, bool aCreate)
    {
      XmlElement section = Child(m_Document.DocumentElement, "section", aSection, aCreate);
      return null == section ? null : Child(section, "entry", aEntry, aCreate);
    }

    private XmlElement Child(XmlElement aParent, string aTag, string aName, bool aCreate)
    {
      foreach (XmlNode node in aParent.ChildNodes)
      {
        XmlElement element = node as XmlElement;
        if (null != element && aTag == element.Name && aName == element.GetAttribute("name")) return element;
      }
      if (!aCreate) return null;
      XmlElement child = m_Document.CreateElement(aTag);
      child.SetAttribute("name", aName);
      aParent.AppendChild(child);
      return child;
    }
  }
}
