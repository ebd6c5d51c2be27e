/*
 * Holds the plugin's view-state and sort-order enums, plus two sorts that rebuild a list by
 * insertion and hand it back through the ref parameter. The genre sort keeps searches in a block
 * at the front, ordered by name, and orders the other genres by case-insensitive name. The station
 * sort orders by name, bitrate or listener count. Each builds a new list, so the caller's original
 * list object keeps its order.
 */
using System.Collections.Generic;

namespace ShoutcastDirectoryPlugin
{
  internal class SDutils
  {
    public enum PluginState
    {
      showingGenres,
      showingStations,
      showingFavorites
    }

    public enum SortMethod
    {
      listeners,
      name,
      bitrate
    }

    public static void SortBy(ref List<SDgenre> genreList, SDutils.SortMethod sortOption, bool sortAscending)
    {
      List<SDgenre> resultList = new List<SDgenre>();

      // place all searches into a separate list
      List<SDgenre> searchList = new List<SDgenre>();
      foreach (SDgenre g in genreList)
      {
        if (g.IsSearch)
        {
          searchList.Add(g);
        }
        else
        {
          resultList.Add(g);
        }
      }

      // sort searches by name
      searchList.Sort(
        delegate(SDgenre g1, SDgenre g2)
          {
            // Searches compare with CompareTo, which is case-sensitive, unlike the
            // case-insensitive comparison used for genre names below.
            if (sortAscending) return g1.GenreName.CompareTo(g2.GenreName);
            else return g2.GenreName.CompareTo(g1.GenreName);
          }
        );

      genreList = new List<SDgenre>();
      int i;
      bool added;

      // one by one filter all genres into new list
      // searches are always first, genres are sorted per selected method
      foreach (SDgenre g in resultList)
      {
        i = 0;
        added = false;
        foreach (SDgenre n in genreList)
        {
          if (sortAscending)
          {
            if (n.IsSearch)
            {
              i++;
              continue;
            }
            if (g.IsSearch)
            {
              genreList.Insert(i, g);
              added = true;
              break;
            }
          }
          else
          {
            if (g.IsSearch)
            {
              genreList.Insert(i, g);
              added = true;
              break;
            }
            if (n.IsSearch)
            {
              i++;
              continue;
            }
          }

          // both are not a search
          if (sortAscending)
          {
            if (0 > string.Compare(g.GenreName, n.GenreName, true))
            {
              genreList.Insert(i, g);
              added = true;
              break;
            }
          }
          else
          {
            if (0 < string.Compare(g.GenreName, n.GenreName, true))
            {
              genreList.Insert(i, g);
              added = true;
              break;
            }
          }
          i++;
        }
        if (false == added) genreList.Add(g);
      }
      // insert searches
      genreList.InsertRange(0, searchList);
    }


    /// <summary>
    /// Each station is inserted before the first entry for which compareResult has the wanted sign,
    /// so ties go after existing entries.
    /// </summary>
    public static void SortBy(ref List<SDstation> stationList, SDutils.SortMethod sortOption, bool sortAscending)
    {
      List<SDstation> resultList = stationList;

      stationList = new List<SDstation>();

      bool added;
      int i;
      int compareResult = 0;
      foreach (SDstation s in resultList)
      {
        added = false;
        i = 0;
        foreach (SDstation c in stationList)
        {
          switch (sortOption)
          {
            case SortMethod.name:
              compareResult = string.Compare(s.StationName, c.StationName, true);
              break;
            case SortMethod.bitrate:
              // For bitrate and listeners the difference is existing minus new, the reverse of the
              // name comparison, so with sortAscending true larger numbers come first. Inserting
              // 50 into [100] gives 100 − 50 = 50, which is not below zero, so 50 is appended
              // after 100. Convert gives 0 for null and throws FormatException for non-numeric
              // text.
              compareResult = System.Convert.ToInt32(c.Bitrate) - System.Convert.ToInt32(s.Bitrate);
              break;
            default:
              compareResult = System.Convert.ToInt32(c.Listeners) - System.Convert.ToInt32(s.Listeners);
              break;
          }
          if (sortAscending)
          {            
            if (0 > compareResult)
            {
              stationList.Insert(i, s);
              added = true;
              break;
            }
          }
          else
          {
            if (0 < compareResult)
            {
              stationList.Insert(i, s);
              added = true;
              break;
            }
          }

          i++;
        }
        if (false == added) stationList.Add(s);
      }
    }
  }
}
