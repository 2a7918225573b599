/*
 * xUnit tests that drive a disc writer through a Host fixture and check the item and byte totals
 * it keeps as list items are added and removed. They also check which files it refuses, how its
 * capacity changes with the disc format and what status it reports for each format. Each test
 * builds its own Host in a using block, selects a format, and then calls the writer directly or
 * through the fixture.
 */
using System;
using System.IO;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Microsoft.MediaCenter.AddIn.ListMaker;
using Xunit;

namespace Welrano.MCE.PlugIn.Tests
{
    /// <summary>
    /// Jobs 5 and 6: building the list, and the capacity and status shown beside it.
    /// </summary>
    public class ListTests
    {
        [Fact]
        public void ItemsAndFoldersAreCountedAndFoldersBurnUnderTheirName()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.DataDVD))
            {
                ListMakerItem file = host.Add("a.txt", 5);
                ListMakerItem folder = new ListMakerItem { Name = "pics" };
                folder.ChildItems.Add(Host.Item(host.File("p/one.txt", 3)));
                folder.ChildItems.Add(Host.Item(host.File("p/two.txt", 3)));
                host.Add(folder);
                // The folder itself is not counted as an item. Only a.txt and the two child files
                // are counted: 3 items of 5 + 3 + 3 = 11 bytes.
                Assert.Equal(3, host.Writer.ItemUsed);
                Assert.Equal(11, host.Writer.ByteUsed);
                // The writer is told of the removal and the item is also taken out of the list, so
                // both sides stay in step. Afterwards 2 items and 6 bytes remain.
                host.Writer.ItemRemoved(file);
                host.List.Items.Remove(file);
                Assert.Equal(2, host.Writer.ItemUsed);
                Assert.Equal(6, host.Writer.ByteUsed);
                host.Burn();
                Assert.Null(host.Failure);
                // The file is checked for under the disc path with ".1" added, inside a "pics"
                // directory, which shows that the folder name becomes a directory on the disc.
                Assert.True(File.Exists(Path.Combine(host.Disc("E") + ".1", "pics", "two.txt")));
                host.Writer.RemoveAllItems();
                Assert.Equal(0, host.Writer.ItemUsed);
                Assert.Equal(0, host.Writer.ByteUsed);
            }
        }

        [Fact]
        public void MissingAndNetworkFilesAreRefused()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.DataDVD))
            {
                // The first path points into the fixture's folder, where no such file was created,
                // and the second is a share path. Both are refused, and the count stays at zero.
                Assert.Throws<FileNotFoundListMakerException>(() => host.Writer.ItemAdded(Host.Item(Path.Combine(host.Folder, "gone.txt"))));
                Assert.Throws<UnSupportedFileListMakerException>(() => host.Writer.ItemAdded(Host.Item("//server/share/a.txt")));
                Assert.Equal(0, host.Writer.ItemUsed);
            }
        }

        [Theory]
        [InlineData(DiscFormat.DataCD, "a.txt", 100)]
        [InlineData(DiscFormat.AudioCD, "a.wav", 2048)]   // 2048 bytes hold 2352 of audio
        public void AFileTooLargeForTheDiscIsRefusedAndTakenOut(DiscFormat format, string name, int capacity)
        {
            using (Host host = new Host("E=CD_R@" + capacity).Select(format))
            {
                // With the data CD's 100 bytes, 60 fits, 60 + 3000 does not, and 60 + 30 = 90
                // does. The refused file must leave the byte total at 60.
                host.Add(name, 60);
                Assert.Throws<DiscSpaceListMakerException>(() => host.Add("big" + name, 3000));
                Assert.Equal(60, host.Writer.ByteUsed);
                host.Add("small" + name, 30);
                Assert.Equal(90, host.Writer.ByteUsed);
            }
        }

        [Fact]
        public void TempStorageOverTheFreeDiskIsRefused()
        {
            // The disc capacity is set to long.MaxValue so that disc space cannot be the reason
            // for refusing the file.
            using (Host host = new Host("E=DVD_R@" + long.MaxValue).Select(DiscFormat.DataDVD))
            {
                ulong free = host.Writer.GetFreeHDSpace();
                string sparse = Path.Combine(host.Folder, "sparse.bin");
                using (FileStream stream = File.Create(sparse))
                {
                    // The file's length is set 1 GiB beyond the free disk space without writing
                    // its data, so staging it could not fit on the disk.
                    stream.SetLength((long)free + (1L << 30));
                }
                Assert.Throws<NotEnoughDiskForStashListMakerException>(() => host.Writer.ItemAdded(Host.Item(sparse)));
            }
        }

        [Fact]
        public void AudioCapacityIsRescaledToAudioSectors()
        {
            using (Host host = new Host("E=CD_R@700000000").Select(DiscFormat.DataCD))
            {
                Assert.Equal(700000000, host.Writer.ByteCapacity);
                host.Writer.SelectedFormat = DiscFormat.AudioCD;
                // 700000000 / 2048 = 341796 whole sectors, rounded down, and each of those sectors
                // holds 2352 bytes of audio.
                Assert.Equal(341796L * 2352, host.Writer.ByteCapacity);
            }
        }

        [Theory]
        [InlineData(DiscFormat.SVCD, StatusFormat.Item, 240, true)]
        [InlineData(DiscFormat.HDDVD, StatusFormat.Item, 240, true)]
        [InlineData(DiscFormat.AudioCD, StatusFormat.Time, 0, true)]
        [InlineData(DiscFormat.VideoDVD, StatusFormat.Time, 0, false)]
        [InlineData(DiscFormat.DataDVD, StatusFormat.Byte, 0, true)]
        public void StatusFollowsTheFormat(DiscFormat format, StatusFormat status, int itemCapacity, bool remaining)
        {
            using (Host host = new Host("E=DVD_R").Select(format))
            {
                Assert.Equal(status, host.Writer.PreferredStatusFormat);
                Assert.Equal(itemCapacity, host.Writer.ItemCapacity);
                Assert.Equal(remaining, host.Writer.StatusIsRemaining);
                // Order matters for every format in these cases except DataDVD.
                Assert.Equal(format != DiscFormat.DataDVD, host.Writer.OrderIsImportant);
            }
        }
    }
}
