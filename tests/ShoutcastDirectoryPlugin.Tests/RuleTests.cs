/*
 * Calls the parser, the sorter, the configuration and the station and genre types directly,
 * without the window. Each test starts from a freshly written settings file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ShoutcastDirectoryPlugin.Tests
{
  /// <summary>
  /// The rules the jobs rest on, where the window does not reach them: settings errors, the parser on
  /// a station short of an attribute, searches and genres sorted downwards, station equality, copied
  /// genres.
  /// </summary>
  public class RuleTests
  {
    public RuleTests()
    {
      TestHost.WriteSettings(false);
    }

    [Fact]
    public void AMissingSettingsFileKeepsTheValuesAndABrokenOneFails()
    {
      SDconfiguration.UserAgent = "kept";
      File.Delete(TestHost.SettingsFile);
      // A missing file counts as success and leaves the static values as they were.
      Assert.True(SDconfiguration.ReadConfiguration());
      Assert.Equal("kept", SDconfiguration.UserAgent);

      // An unclosed root makes the file unreadable, so ReadConfiguration reports false and still
      // keeps the value set before.
      File.WriteAllText(TestHost.SettingsFile, "<profile>");
      Assert.False(SDconfiguration.ReadConfiguration());
      Assert.Equal("kept", SDconfiguration.UserAgent);
    }

    [Fact]
    public void AStationLackingAnAttributeIsKeptAndAMissingFileGivesNone()
    {
      string file = Path.Combine(TestHost.Folder, "parse.xml");
      // Station B has no ct attribute; it is still listed, in file order, and its Track is null.
      File.WriteAllText(file, "<stationlist><station name='A' mt='m' id='1' br='8' genre='g' ct='t' lc='2'/>"
        + "<station name='B' mt='m' id='2' br='8' genre='g' lc='2'/><station name='C' mt='m' id='3' br='8' genre='g' ct='t' lc='2'/></stationlist>");
      List<SDstation> stations = SDxmlParser.ParseForStations(file);
      Assert.Equal(new[] { "A", "B", "C" }, stations.Select(s => s.StationName));
      Assert.Null(stations[1].Track);
      // A missing file gives an empty list and does not throw.
      Assert.Empty(SDxmlParser.ParseForStations(file + ".missing"));
    }

    [Fact]
    public void SearchesLeadTheGenresAlsoDownwards()
    {
      // The two built with true are searches. Sorted by name descending they stay ahead, b then a,
      // and the genres follow descending without regard to case: Soul, rock, pop.
      List<SDgenre> genres = new List<SDgenre> { new SDgenre("rock"), new SDgenre("b", true), new SDgenre("Soul"), new SDgenre("a", true), new SDgenre("pop") };
      SDutils.SortBy(ref genres, SDutils.SortMethod.name, false);
      Assert.Equal(new[] { "b", "a", "Soul", "rock", "pop" }, genres.Select(g => g.GenreName));
    }

    [Fact]
    public void StationsAreEqualByIdAlsoWhenHashedAndNeverEqualNullOrAnotherType()
    {
      SDstation station = new SDstation("A", "7", "128");
      // B shares id 7 with A, so the set finds it; that takes equal hash codes as well as Equals.
      Assert.Contains(new SDstation("B", "7", "64"), new HashSet<SDstation> { station });
      Assert.False(station.Equals(null));
      Assert.False(station.Equals("7"));
      // Comparing with null through == and != gives a plain answer without throwing.
      Assert.False(station == null);
      Assert.True(null != station);
    }

    [Fact]
    public void ACopiedGenreDownloadsToItsOwnFile()
    {
      SDgenre genre = new SDgenre("Jazz");
      // A genre built from another has the same TargetFile as the one it was built from.
      Assert.Equal(genre.TargetFile, new SDgenre(genre).TargetFile);
    }
  }
}
