// Stand-in for the host's dialogs (MediaPortal.Dialogs): each prints its text to standard output;
// the menu reads the number of the chosen item from standard input (anything else cancels).
using System;
using System.Collections.Generic;

namespace MediaPortal.Dialogs
{
  public class GUIDialogMenu
  {
    private string m_Heading = "";
    private List<string> m_Items = new List<string>();

    public string SelectedLabelText { get; private set; }

    public void SetHeading(string aHeading) { m_Heading = aHeading; }

    public void Add(string aLabel) { m_Items.Add(aLabel); }

    public void DoModal(int aParentId)
    {
      Console.WriteLine("[menu] " + m_Heading);
      for (int i = 0; i < m_Items.Count; i++)
      {
        Console.WriteLine("  {0}. {1}", i + 1, m_Items[i]);
      }
      int choice;
      int.TryParse(Console.ReadLine(), out choice);
      SelectedLabelText = (0 < choice && choice <= m_Items.Count) ? m_Items[choice - 1] : "";
    }
  }

  public class GUIDialogOK
  {
    private string m_Heading = "";
    private string m_Line = "";

    public void SetHeading(string aHeading) { m_Heading = aHeading; }

    /// <summary>
    /// The line number is ignored, so each call replaces the single kept line, unlike MediaPortal,
    /// where each numbered line of the dialog is set on its own.
    /// </summary>
    public void SetLine(int aLineNr, string aLine) { m_Line = aLine; }

    public void DoModal(int aParentId)
    {
      Console.WriteLine("[ok] {0}: {1}", m_Heading, m_Line);
    }
  }

  public class GUIDialogNotify
  {
    private string m_Text = "";

    public void SetText(string aText) { m_Text = aText; }

    public void DoModal(int aParentId)
    {
      Console.WriteLine("[notify] " + m_Text);
    }
  }
}
