/*
 * Reads downloaded directory XML into objects: ParseForGenres makes a genre from each genre
 * element's name, and ParseForStations makes a station from each station element's attributes.
 * Both scan the whole document forward. They return an empty list if the reader cannot be created,
 * and otherwise whatever was read before any error.
 */
using System;
using System.Collections.Generic;
using System.Xml;


namespace ShoutcastDirectoryPlugin
{
  class SDxmlParser
  {
    static private string m_GenreElementName= "genre";
    static private string m_StationElementName = "station";

    static public List<SDgenre> ParseForGenres(string aFileName)
    {
      List<SDgenre> genreList = new List<SDgenre>();
      XmlTextReader aReader = null;
      try
      {
        aReader = new XmlTextReader(aFileName);
        // External resources referenced by the document are not resolved.
        aReader.XmlResolver = null;
      }catch{
        return genreList;
      }
      SDgenre genre;
      try
      {
        while (aReader.Read())
        {
          if ((aReader.NodeType == XmlNodeType.Element)
            && (aReader.Name == m_GenreElementName))
          {
            // A genre element without a name attribute throws here, which ends the loop and keeps
            // only the genres read before it. Each new genre gets its own hourly timer, which
            // starts disabled.
            genre = new SDgenre(aReader.GetAttribute("name").Trim());
            genreList.Add(genre);
          }
        }
      }catch{
      }
      finally{
        aReader.Close();
      }
      return genreList;
    }

    /// <summary>
    /// A missing attribute gives null, as in the favourites file, so the station and all after it
    /// are kept.
    /// </summary>
    static public List<SDstation> ParseForStations(string aFilename)
    {
      List<SDstation> stationList = new List<SDstation>();
      XmlTextReader aReader = null;
      try
      {
        aReader = new XmlTextReader(aFilename);
        aReader.XmlResolver = null;
      }catch{
        return stationList;
      }
      SDstation station;
      try
      {
        while (aReader.Read())
        {
          if ((aReader.NodeType == XmlNodeType.Element)
            && (aReader.Name == m_StationElementName))
          {
            station = new SDstation();
            // The ?. operator leaves null for an absent attribute and trims a present one.
            station.StationName = aReader.GetAttribute("name")?.Trim();
            station.MetaInfo = aReader.GetAttribute("mt")?.Trim();
            station.StationId = aReader.GetAttribute("id")?.Trim();
            station.Bitrate = aReader.GetAttribute("br")?.Trim();
            station.Genre = aReader.GetAttribute("genre")?.Trim();
            station.Track = aReader.GetAttribute("ct")?.Trim();
            station.Listeners = aReader.GetAttribute("lc")?.Trim();
            stationList.Add(station);
          }
        }
      }catch{
      }
      finally{
        aReader.Close();
      }
      return stationList;
    }
  }
}
