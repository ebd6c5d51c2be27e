using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShoutcastDirectoryPlugin.Tests
{
  public class SmokeTests
  {
    [Fact]
    public void Runs()
    {
      Assert.True(true);
    }
  }
}
