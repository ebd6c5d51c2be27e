// Stand-in for the internet radio directory server. It answers over HTTP on 127.0.0.1, on the port
// given on its command line, from the station data file stations.xml beside it:
//   <base path>newxml.phtml               the genres of the data, <genrelist><genre name/>...
//   <base path>newxml.phtml?genre=X       <stationlist><station name mt id br genre ct lc/>... of genre X
//   <base path>newxml.phtml?search=X      the same for each station whose name, genre or track holds X
//   <base path>tunein-station.pls?id=N    a .pls playlist of station N's stream; an unknown id is 404
// Usage: DirectoryServer.exe PORT
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DirectoryServer
{
  public class Server
  {
    private HttpListener m_Listener = new HttpListener();
    private XElement[] m_Stations;

    public Server(int aPort, string aDataFile)
    {
      m_Stations = XDocument.Load(aDataFile).Root.Elements("station").ToArray();
      m_Listener.Prefixes.Add("http://127.0.0.1:" + aPort + "/");
      m_Listener.Start();
      new Thread(Serve) { IsBackground = true }.Start();
    }

    public string LastUserAgent { get; private set; }

    public static void Main(string[] args)
    {
      new Server(int.Parse(args[0]), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stations.xml"));
      Console.WriteLine("directory server on http://127.0.0.1:{0}/sbin/", args[0]);
      Thread.Sleep(Timeout.Infinite);
    }

    private void Serve()
    {
      while (true)
      {
        HttpListenerContext context = m_Listener.GetContext();
        LastUserAgent = context.Request.UserAgent;
        string answer = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString);
        Console.WriteLine("{0} {1} [{2}]", null == answer ? 404 : 200, context.Request.Url.PathAndQuery, LastUserAgent);
        if (null == answer)
        {
          context.Response.StatusCode = 404;
        }
        else
        {
          byte[] body = Encoding.UTF8.GetBytes(answer);
          context.Response.OutputStream.Write(body, 0, body.Length);
        }
        context.Response.Close();
      }
    }

    private string Answer(string aPath, NameValueCollection aQuery)
    {
      if (aPath.EndsWith("/newxml.phtml"))
      {
        string genre = aQuery["genre"];
        string search = aQuery["search"];
        if (null == genre && null == search)
        {
          return new XElement("genrelist", m_Stations.Select(s => s.Attribute("genre").Value).Distinct()
            .Select(g => new XElement("genre", new XAttribute("name", g)))).ToString();
        }
        return new XElement("stationlist", m_Stations
          .Where(s => null != genre ? Holds(s.Attribute("genre").Value, genre, true)
            : Holds(s.Attribute("name").Value, search, false) || Holds(s.Attribute("genre").Value, search, false) || Holds(s.Attribute("ct").Value, search, false))
          .Select(s => new XElement("station", s.Attributes().Where(a => "url" != a.Name)))).ToString();
      }
      XElement station = m_Stations.FirstOrDefault(s => s.Attribute("id").Value == aQuery["id"]);
      if (aPath.EndsWith("/tunein-station.pls") && null != station)
      {
        return "[playlist]\nnumberofentries=1\nFile1=" + station.Attribute("url").Value + "\nTitle1="
          + station.Attribute("name").Value + "\nLength1=-1\nVersion=2\n";
      }
      return null;
    }

    private static bool Holds(string aText, string aPart, bool aWhole)
    {
      return aWhole ? aText.Equals(aPart, StringComparison.OrdinalIgnoreCase)
        : 0 <= aText.IndexOf(aPart, StringComparison.OrdinalIgnoreCase);
    }
  }
}
