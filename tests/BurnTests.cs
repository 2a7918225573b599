using System.IO;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Xunit;

namespace Welrano.MCE.PlugIn.Tests
{
    public class BurnTests
    {
        [Fact]
        public void DataDiscHoldsTheFilesAndCompletes()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.DataDVD))
            {
                host.Add(Host.Item(host.File("a.txt", 5)));
                host.Burn();
                Assert.Null(host.Failure);
                Assert.Equal(1.0f, host.LastProgress);
                Assert.Equal(5, new FileInfo(Path.Combine(host.Disc("E") + ".1", "a.txt")).Length);
            }
        }
    }
}
