/*
 * Checks WelranoDiscWriter's helpers outside a burn. It covers how MakeLMException maps each
 * ExceptionType to its ListMakerException subtype, how DetermineAssetType sorts paths by
 * extension, how GetFreeHDSpace compares with the file system's own count, and how
 * BurnProgressHandler turns the engine's message ids into ProgressPercentage.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.MediaCenter.AddIn.ListMaker;
using SimpleBurnEngineManagedProxy;
using Xunit;
using ExceptionType = Welrano.MCE.PlugIn.WelranoListMakerApp.ExceptionType;

namespace Welrano.MCE.PlugIn.Tests
{
    /// <summary>
    /// Job 13, and the progress handler the engine reports through.
    /// </summary>
    public class ExceptionTests
    {
        [Theory]
        [InlineData(ExceptionType.eBaseLMException, typeof(ListMakerException))]
        [InlineData(ExceptionType.eFileNotFoundException, typeof(FileNotFoundListMakerException))]
        [InlineData(ExceptionType.eDiscSpaceException, typeof(DiscSpaceListMakerException))]
        [InlineData(ExceptionType.eUserAbortException, typeof(UserAbortListMakerException))]
        [InlineData(ExceptionType.eInstallationException, typeof(InstallationListMakerException))]
        [InlineData(ExceptionType.eNotEnoughDiskForStashException, typeof(NotEnoughDiskForStashListMakerException))]
        [InlineData(ExceptionType.eNoDeviceException, typeof(NoDeviceListMakerException))]
        [InlineData(ExceptionType.eDeviceInUseException, typeof(DeviceInUseListMakerException))]
        [InlineData(ExceptionType.eNoMediaException, typeof(NoMediaListMakerException))]
        [InlineData(ExceptionType.eWrongMediaTypeException, typeof(WrongMediaTypeListMakerException))]
        [InlineData(ExceptionType.eFileCorruptException, typeof(FileCorruptListMakerException))]
        [InlineData(ExceptionType.eDRMNoRightsException, typeof(DRMNoRightsListMakerException))]
        [InlineData(ExceptionType.eFitToDiscException, typeof(FitToDiscListMakerException))]
        [InlineData(ExceptionType.eFileAlreadyExistsException, typeof(FileAlreadyExistsListMakerException))]
        [InlineData(ExceptionType.eUnsupportedFileException, typeof(UnSupportedFileListMakerException))]
        public void EachExceptionTypeGivesItsListMakerException(ExceptionType type, Type expected)
        {
            ListMakerException made = new WelranoDiscWriter().MakeLMException(type, new Exception(), "message");
            // The type is compared exactly, so eBaseLMException must give the base
            // ListMakerException and not a subtype. The message passes through unchanged.
            Assert.Equal(expected, made.GetType());
            Assert.Equal("message", made.Message);
        }

        [Fact]
        public void AssetTypesFollowTheExtension()
        {
            using (Host host = new Host(""))
            {
                // The extension is matched regardless of case: ".JPG" counts as a picture. A
                // folder is Data, and an unknown extension throws UnSupportedFile instead of
                // falling back to a type.
                Assert.Equal(MediaType.Picture, host.Writer.DetermineAssetType(host.File("photo.JPG")));
                Assert.Equal(MediaType.Video, host.Writer.DetermineAssetType(host.File("film.wmv")));
                Assert.Equal(MediaType.Audio, host.Writer.DetermineAssetType(host.File("song.mp3")));
                Assert.Equal(MediaType.Package, host.Writer.DetermineAssetType(host.File("show.dvr-ms")));
                Assert.Equal(MediaType.Data, host.Writer.DetermineAssetType(host.Folder));
                Assert.Throws<UnSupportedFileListMakerException>(() => host.Writer.DetermineAssetType(host.File("notes.xyz")));
            }
        }

        [Fact]
        public void FreeSpaceIsTheFileSystemsOwn()
        {
            // "stat -f" reports the current file system's free blocks (%f) and block size (%S),
            // and their product is the expected free bytes.
            Process stat = Process.Start(new ProcessStartInfo("stat", "-f -c \"%f %S\" .") { RedirectStandardOutput = true, UseShellExecute = false });
            string[] blocks = stat.StandardOutput.ReadToEnd().Trim().Split(' ');
            double expected = double.Parse(blocks[0]) * double.Parse(blocks[1]);
            // The 1e8-byte margin allows for other writes between the two readings.
            Assert.InRange((double)new WelranoDiscWriter().GetFreeHDSpace(), expected - 1e8, expected + 1e8);
        }

        [Fact]
        public void VideoProgressClimbsWithinAndAcrossThePhases()
        {
            using (Host host = new Host("E=DVD_R"))
            {
                BurnProgressHandler handler = new BurnProgressHandler(host.Writer, BurnProgressHandler.etBurnType.VideoAndSlideshowCDDVD, 9);
                // Each call feeds one engine message id followed by a progress of 0 within it,
                // then reads the writer's percentage. The result shows where each phase starts.
                Func<int, float> message = id =>
                {
                    handler.OnMessage(new WelranoTextManagedProxy("", id));
                    handler.OnProgress(0);
                    return host.Writer.ProgressPercentage;
                };
                float preparing = message(-90603);
                Assert.Equal(0.0125f, preparing, 4);        // 0.01 before it, 1/10 of its 0.025
                float unknown = message(-12345);
                // 0.035 is the end of the preparing phase (0.01 + 0.025), so an id the handler
                // does not know moves the bar within the current phase but not past it.
                Assert.InRange(unknown, preparing + 0.001f, 0.035f);   // same phase, climbing
                Assert.Equal(0.09f, message(-3000), 4);     // transcoding: 0.06 + 0.1 * 0.3
                float ejecting = message(-1025);
                // Ejecting, the last phase, stays just below 1.0, so only completion reaches 1.0.
                Assert.InRange(ejecting, 0.999f, 0.99999f);
            }
        }
    }
}
