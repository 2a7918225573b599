/*
 * Tests a whole burn through WelranoDiscWriter. Each test builds a Host with a drive spec such as
 * "E=DVD_R", and Select runs CanProceed and sets the format. The Host writes the files that Add
 * puts on the list, and Burn launches the job and blocks on Done until OnCompletion stores the
 * outcome in Failure. Refusals are therefore checked by their exception type in host.Failure,
 * never as throws. Results are read from the disc folders under SBE_DISCS: the drive's folder plus
 * ".1" after the first burn and ".2" after a repeat.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Microsoft.MediaCenter.AddIn.ListMaker;
using SimpleBurnEngineManagedProxy;
using Xunit;

namespace Welrano.MCE.PlugIn.Tests
{
    /// <summary>
    /// Jobs 7 to 11: burning the list, again, and cancelling.
    /// </summary>
    public class BurnTests
    {
        [Fact]
        public void DataDiscHoldsTheFilesAndCompletes()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.DataDVD))
            {
                host.Add("a.txt", 5);
                host.Burn();
                Assert.Null(host.Failure);
                // Progress holds every ProgressPercentage passed to OnProgress, and a completed
                // burn must end on exactly 1.0.
                Assert.Equal(1.0f, host.Progress.Last());
                // Add wrote 5 zero bytes, so the copy on the disc must keep that length.
                Assert.Equal(5, new FileInfo(Path.Combine(host.Disc("E") + ".1", "a.txt")).Length);
                // After the burn, device 0 (drive E here) must be back in the ready state.
                Assert.Equal(BurnDevice.State.eDeviceReady, DeviceManager.GetDeviceManager().GetDevice(0).DeviceState);
            }
        }

        [Fact]
        public void AudioTracksFollowTheListOrder()
        {
            using (Host host = new Host("E=CD_R").Select(DiscFormat.AudioCD))
            {
                host.Add("b.wav", 20);
                host.Add("a.wav", 10);
                host.Burn();
                Assert.Null(host.Failure);
                // Tracks are numbered by list order, not by name. b.wav (20 bytes) was added
                // first, so it is Track01.wav, and a.wav (10 bytes) is Track02.wav.
                Assert.Equal(20, new FileInfo(Path.Combine(host.Disc("E") + ".1", "Track01.wav")).Length);
                Assert.Equal(10, new FileInfo(Path.Combine(host.Disc("E") + ".1", "Track02.wav")).Length);
            }
        }

        [Fact]
        public void VideoDiscHasItsTitlesMenuAndStyle()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.VideoDVD))
            {
                host.Add("holiday.mpg", 100, 60);
                host.List.ListTitle = "Summer holiday in the hills";
                host.Burn();
                Assert.Null(host.Failure);
                string disc = host.Disc("E") + ".1";
                Assert.True(File.Exists(Path.Combine(disc, "Title01.mpg")));
                string[] info = File.ReadAllLines(Path.Combine(disc, "DISC.TXT"));
                // The disc is named with the full list title.
                Assert.Contains("Disc=Summer holiday in the hills", info);
                // The menu title is the list title upper-cased and cut to 16 characters, so
                // "Summer holiday in the hills" gives "SUMMER HOLIDAY I".
                Assert.Contains("MenuTitle=SUMMER HOLIDAY I", info);
                // The test picks no style, yet Symphony from the Symphony set is expected; that is
                // the set VideoIsRefusedWithoutItsStyleSet hides.
                Assert.Contains("Style=Symphony/Symphony", info);
                // The title line uses the item's Title, which Host.Item sets to the file name
                // without its extension.
                Assert.Contains("Title01.mpg=holiday", info);
                // the engine's phases move the bar before the end, and never past it
                Assert.Contains(host.Progress, p => p > 0.0f && p < 1.0f);
                Assert.Equal(1.0f, host.Progress.Last());
            }
        }

        [Fact]
        public void SlideshowHasItsSlidesAndMusic()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.HDDVD))
            {
                host.Add("one.jpg");
                host.Add("two.png");
                host.Add("music.mp3", 10, 30);
                // Only the two pictures count as items. The 16 seconds are two slides at 8 seconds
                // each, as DISC.TXT shows for Slide01.jpg, so the 30 seconds of music add nothing
                // to TimeUsed.
                Assert.Equal(2, host.Writer.ItemUsed);
                Assert.Equal(TimeSpan.FromSeconds(16), host.Writer.TimeUsed);
                host.Burn();
                Assert.Null(host.Failure);
                string disc = host.Disc("E") + ".1";
                // Names are sorted ordinally so the check does not hang on directory listing
                // order. Each slide keeps its own extension.
                Assert.Equal(new[] { "DISC.TXT", "Slide01.jpg", "Slide02.png", "SlideAudio01.mp3" },
                    Directory.GetFiles(disc).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
                Assert.Contains("Slide01.jpg=8s", File.ReadAllLines(Path.Combine(disc, "DISC.TXT")));
            }
        }

        [Fact]
        public void VideoIsRefusedWithoutItsStyleSet()
        {
            string style = Path.Combine(Host.PlugIn, "Styles", "NTSC", "Symphony", "Symphony.dvd");
            // Renaming the .dvd file means a "*.dvd" search no longer finds it. The finally block
            // restores it because later tests share the plug-in folder.
            File.Move(style, style + ".away");
            try
            {
                using (Host host = new Host("E=DVD_R").Select(DiscFormat.VideoDVD))
                {
                    host.Add("holiday.mpg");
                    host.Burn();
                    // The missing style reaches the completion callback as an installation failure
                    // rather than being thrown from Burn.
                    Assert.IsType<InstallationListMakerException>(host.Failure);
                }
            }
            finally
            {
                File.Move(style + ".away", style);
            }
        }

        [Fact]
        public void AnUnsupportedFileReportedByTheEngineSurfacesAsSuch()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.VideoDVD))
            {
                // The engine's transcoding step throws BurnError 11 on a zero-byte source, which
                // must come back as UnSupportedFileListMakerException.
                host.Add("empty.mpg", 0);
                host.Burn();
                Assert.IsType<UnSupportedFileListMakerException>(host.Failure);
            }
        }

        [Fact]
        public void RepeatBurnsASecondDisc()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.DataDVD))
            {
                host.Add("a.txt");
                host.Burn();
                // Done is reset here by hand because Repeat is called directly; Launch resets it
                // itself.
                host.Done.Reset();
                host.Writer.Repeat(host.List, host.OnProgress, host.OnCompletion);
                host.Wait();
                Assert.Null(host.Failure);
                // The repeat reuses the same list and callbacks, and its disc is expected in the
                // ".2" folder.
                Assert.True(File.Exists(Path.Combine(host.Disc("E") + ".2", "a.txt")));
            }
        }

        [Fact]
        public void CancelStopsTheEngineAndUnlocksTheDrive()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.VideoDVD))
            {
                host.Add("holiday.mpg");
                host.Launch();
                // Launch returns before the burn ends, and the sleep lets the job get under way
                // before Cancel.
                Thread.Sleep(1000);
                host.Writer.Cancel();
                // Straight after Cancel, and before the completion is awaited, the progress is
                // back to 0 and the drive is ready.
                Assert.Equal(0.0f, host.Writer.ProgressPercentage);
                Assert.Equal(BurnDevice.State.eDeviceReady, DeviceManager.GetDeviceManager().GetDevice(0).DeviceState);
                host.Wait();
                // A cancelled burn leaves neither the drive's folder nor its ".1" folder.
                Assert.False(Directory.Exists(host.Disc("E")) || Directory.Exists(host.Disc("E") + ".1"));
            }
        }

        [Theory]
        [InlineData("E=CD_R", typeof(WrongMediaTypeListMakerException))]
        [InlineData("E=", typeof(NoMediaListMakerException))]
        public void ADiscChangedSinceTheFormatIsRefused(string drives, Type refusal)
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.DataDVD))
            {
                host.Add("a.txt");
                // The DVD-R was checked at Select and is swapped before the burn: a CD-R must give
                // WrongMediaType and an empty drive NoMedia.
                host.Drives = drives;
                host.Burn();
                Assert.IsType(refusal, host.Failure);
            }
        }

        [Fact]
        public void TheSameDestinationTwiceIsRefusedAtBurnAndMarksAWrittenDiscInvalid()
        {
            using (Host host = new Host("E=DVD_RW").Select(DiscFormat.DataDVD))
            {
                // Putting old.txt on the rewritable disc makes it no longer blank.
                host.WriteDisc();
                host.Add(Host.Item(host.File("one/same.txt")));
                // Both sources are named same.txt, so they would share one place on the disc.
                // Adding them is still accepted, and only the burn refuses them.
                host.Add(Host.Item(host.File("two/same.txt")));
                Assert.Equal(2, host.Writer.ItemUsed);
                host.Burn();
                Assert.IsType<FileAlreadyExistsListMakerException>(host.Failure);
                // Once refused, the already written disc is reported invalid and not viable.
                Assert.True(host.Writer.IsInvalid);
                Assert.False(host.Writer.IsDiscViable);
            }
        }
    }
}
