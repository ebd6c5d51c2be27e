// Stand-in for the host's virtual keyboard (MediaPortal.Util): prints its heading and reads the
// text from standard input; the end of the input cancels.
using System;

namespace MediaPortal.Util
{
  public class VirtualKeyboard
  {
    private string m_Heading = "";

    public string Text { get; set; }

    public bool IsConfirmed { get; private set; }

    public void SetHeading(string aHeading) { m_Heading = aHeading; }

    public void DoModal(int aParentId)
    {
      Console.WriteLine("[keyboard] " + m_Heading);
      Text = Console.ReadLine();
      IsConfirmed = null != Text;
    }
  }
}
