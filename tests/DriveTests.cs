/*
 * Tests what the writer finds before any burn: drives, offered formats, the disc's state and
 * erasing. Each Host sets SBE_DRIVES to a list such as "D=;E=CD_R", where a letter with nothing
 * after "=" is a drive with no disc and an empty list means no drive. Host.Flag creates a file in
 * the plug-in folder that switches logging, ejecting or CD formats for as long as its returned
 * object lives. Refusals from CanProceed are thrown, while those from Erase come back through
 * OnCompletion into Failure.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Microsoft.MediaCenter.AddIn.ListMaker;
using SimpleBurnEngineManagedProxy;
using Xunit;

namespace Welrano.MCE.PlugIn.Tests
{
    /// <summary>
    /// Jobs 1 to 4 and 12: loading the add-in, the drives, the formats, the disc's state and erasing.
    /// </summary>
    public class DriveTests
    {
        [Fact]
        public void TheLogIsWrittenOnlyWhenItsFileExists()
        {
            string log = Path.Combine(Host.PlugIn, "WelranoLog_MCE.log");
            using (Host host = new Host("E=DVD_R"))
            {
                Assert.True(host.Writer.CanProceed);
            }
            // Without the flag file, CanProceed runs but no log file is created.
            Assert.False(File.Exists(log));
            using (Host.Flag("WelranoLog_MCE.log"))
            {
                using (Host host = new Host("E=DVD_R"))
                {
                    Assert.True(host.Writer.CanProceed);
                }
                // Once the flag file exists, the log gains a line naming
                // WelranoDiscWriter.CanProceed.
                Assert.Contains("..>WelranoDiscWriter.CanProceed", File.ReadAllText(log));
            }
        }

        [Fact]
        public void TheDontEjectFlagKeepsTheDiscInTheDrive()
        {
            using (Host.Flag("dont.eject.on.completion"))
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.DataDVD))
            {
                host.Add("a.txt");
                host.Burn();
                // With this flag, the files stay in the drive's own folder instead of the ".1"
                // folder that other tests read after a burn.
                Assert.True(File.Exists(Path.Combine(host.Disc("E"), "a.txt")));
            }
        }

        [Fact]
        public void FindsTheWriterWithAUsableDisc()
        {
            using (Host host = new Host("D=;E=CD_R"))
            {
                Assert.True(host.Writer.CanProceed);
                // D holds no disc, so only E is offered and taken as the drive in use. Selecting D
                // throws.
                Assert.Equal(new ArrayList { "E" }, host.Writer.AvailableDrives);
                Assert.Equal("E", host.Writer.InUseDriveLetter);
                Assert.Throws<ListMakerException>(() => host.Writer.SelectedDrive = "D");
            }
        }

        [Theory]
        [InlineData("", typeof(NoDeviceListMakerException))]
        [InlineData("D=", typeof(NoMediaListMakerException))]
        public void CanProceedRefusesWithoutAUsableDisc(string drives, Type refusal)
        {
            using (Host host = new Host(drives))
            {
                Assert.Throws(refusal, () => host.Writer.CanProceed);
            }
        }

        [Theory]
        [InlineData("E=DVD_R", false, false, DiscFormat.DataDVD | DiscFormat.VideoDVD | DiscFormat.HDDVD)]
        [InlineData("E=CD_R", false, false, DiscFormat.DataCD | DiscFormat.AudioCD)]
        [InlineData("E=CD_R", false, true, DiscFormat.DataCD | DiscFormat.AudioCD | DiscFormat.VideoCD | DiscFormat.SVCD)]
        [InlineData("E=CD_RW", true, false, DiscFormat.DataCD)]
        public void FormatsFollowTheDisc(string drives, bool written, bool forceFlag, DiscFormat formats)
        {
            // A using statement on null is legal C# and disposes nothing, so the flag file exists
            // only in the force cases.
            using (forceFlag ? Host.Flag("force.dvd.format.on.cd") : null)
            using (Host host = new Host(drives))
            {
                if (written)
                {
                    host.WriteDisc();
                }
                Assert.True(host.Writer.CanProceed);
                Assert.Equal(formats, host.Writer.SupportedFormat);
            }
        }

        [Fact]
        public void TheChosenFormatIsTakenAndVideoFitsToDisc()
        {
            using (Host host = new Host("E=DVD_R").Select(DiscFormat.VideoDVD))
            {
                Assert.Equal(DiscFormat.VideoDVD, host.Writer.SelectedFormat);
                Assert.True(host.Writer.SupportsFitToDisc);
                host.Writer.FitToDisc = true;
                Assert.True(host.Writer.FitToDisc);
                host.Writer.SelectedFormat = DiscFormat.DataDVD;
                // Fit to disc is offered for video DVD and withdrawn once the format changes to
                // data DVD.
                Assert.False(host.Writer.SupportsFitToDisc);
            }
        }

        [Fact]
        public void DiscStateFollowsTheDisc()
        {
            using (Host host = new Host("E=CD_RW").Select(DiscFormat.DataCD))
            {
                // A fresh CD-RW is blank, valid and viable but not erasable; writing old.txt makes
                // it non-blank and erasable.
                Assert.True(host.Writer.IsBlank);
                Assert.False(host.Writer.IsErasable);
                Assert.False(host.Writer.IsInvalid);
                Assert.True(host.Writer.IsDiscViable);
                host.WriteDisc();
                Assert.False(host.Writer.IsBlank);
                Assert.True(host.Writer.IsErasable);
            }
        }

        [Fact]
        public void EraseBlanksARewritableDisc()
        {
            using (Host host = new Host("E=CD_RW").Select(DiscFormat.DataCD))
            {
                host.WriteDisc();
                Assert.True(host.Writer.Erase(host.OnCompletion));
                // WaitOne(0) does not wait, so Erase must already have signalled completion by the
                // time it returns true.
                Assert.True(host.Done.WaitOne(0));
                Assert.Null(host.Failure);
                Assert.True(host.Writer.IsBlank);
                Assert.True(host.Writer.EraseSuccessful);
            }
        }

        [Fact]
        public void EraseIsRefusedWhileTheDriveIsInUseOrEmpty()
        {
            using (Host host = new Host("E=CD_RW").Select(DiscFormat.DataCD))
            {
                // While device 0 is locked, Erase returns false and reports through OnCompletion a
                // message ending "was in use.".
                DeviceManager.GetDeviceManager().GetDevice(0).Lock(true);
                Assert.False(host.Writer.Erase(host.OnCompletion));
                Assert.EndsWith("was in use.", host.Failure.Message);
                // The lock is released first so that the second refusal comes only from the
                // missing disc.
                DeviceManager.GetDeviceManager().GetDevice(0).Lock(false);
                host.Drives = "E=";
                Assert.False(host.Writer.Erase(host.OnCompletion));
                Assert.EndsWith("had no media.", host.Failure.Message);
            }
        }
    }
}
