using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ShoutcastDirectoryPlugin.Tests
{
  /// <summary>
  /// The rules the jobs rest on, where the window does not reach them: settings errors, the parser's
  /// stop on a broken station, searches and genres sorted downwards.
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
      Assert.True(SDconfiguration.ReadConfiguration());
      Assert.Equal("kept", SDconfiguration.UserAgent);

      File.WriteAllText(TestHost.SettingsFile, "<profile>");
      Assert.False(SDconfiguration.ReadConfiguration());
      Assert.Equal("kept", SDconfiguration.UserAgent);
    }

    [Fact]
    public void AStationLackingAnAttributeEndsParsingAndAMissingFileGivesNone()
    {
      string file = Path.Combine(TestHost.Folder, "parse.xml");
      File.WriteAllText(file, "<stationlist><station name='A' mt='m' id='1' br='8' genre='g' ct='t' lc='2'/>"
        + "<station name='B' mt='m' id='2' br='8' genre='g' lc='2'/><station name='C' mt='m' id='3' br='8' genre='g' ct='t' lc='2'/></stationlist>");
      Assert.Equal(new[] { "A" }, SDxmlParser.ParseForStations(file).Select(s => s.StationName));
      Assert.Empty(SDxmlParser.ParseForStations(file + ".missing"));
    }

    [Fact]
    public void SearchesLeadTheGenresAlsoDownwards()
    {
      List<SDgenre> genres = new List<SDgenre> { new SDgenre("rock"), new SDgenre("b", true), new SDgenre("Soul"), new SDgenre("a", true), new SDgenre("pop") };
      SDutils.SortBy(ref genres, SDutils.SortMethod.name, false);
      Assert.Equal(new[] { "b", "a", "Soul", "rock", "pop" }, genres.Select(g => g.GenreName));
    }
  }
}
