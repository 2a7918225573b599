using System;
using System.Collections;
using System.IO;
using System.Threading;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Microsoft.MediaCenter.AddIn.ListMaker;
using Welrano.MCE.PlugIn;
using Xunit;

// The burn-engine stand-in is set through environment variables, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welrano.MCE.PlugIn.Tests
{
    /// <summary>
    /// Plays Media Center's part for a test: drives set through SBE_DRIVES, discs and source files
    /// in a temp folder, and the add-in joined as the host joins it.
    /// </summary>
    public class Host : IDisposable
    {
        /// <summary>
        /// The plug-in folder: the host module's folder (here the tests' own) + CreateDisc.
        /// </summary>
        public static readonly string PlugIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CreateDisc");
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "welrano-tests", Guid.NewGuid().ToString("N"));
        public readonly WelranoDiscWriter Writer = new WelranoDiscWriter();
        public readonly ListMakerList List = new ListMakerList { ListTitle = "Disc" };
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public Exception Failure;
        public readonly System.Collections.Generic.List<float> Progress = new System.Collections.Generic.List<float>();

        public Host(string drives)
        {
            Directory.CreateDirectory(Folder);
            Drives = drives;
            Environment.SetEnvironmentVariable("SBE_DISCS", Path.Combine(Folder, "discs"));
            Writer.Initialize(new Hashtable(), new Hashtable());
        }

        public string Drives
        {
            set { Environment.SetEnvironmentVariable("SBE_DRIVES", value); }
        }

        public string Disc(string letter)
        {
            return Path.Combine(Folder, "discs", letter);
        }

        /// <summary>
        /// Puts a file on the disc in drive E, so that it is written.
        /// </summary>
        public void WriteDisc()
        {
            Directory.CreateDirectory(Disc("E"));
            System.IO.File.WriteAllText(Path.Combine(Disc("E"), "old.txt"), "old");
        }

        /// <summary>
        /// CanProceed, then the user's format.
        /// </summary>
        public Host Select(DiscFormat format)
        {
            Assert.True(Writer.CanProceed);
            Writer.SelectedFormat = format;
            return this;
        }

        public string File(string name, int bytes = 10)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        public static ListMakerItem Item(string path, int seconds = 0)
        {
            return new ListMakerItem { Filename = path, Name = Path.GetFileName(path), Title = Path.GetFileNameWithoutExtension(path), ByteSize = System.IO.File.Exists(path) ? new FileInfo(path).Length : 0, Duration = TimeSpan.FromSeconds(seconds) };
        }

        /// <summary>
        /// The user adds a file that the test writes, of that size and duration.
        /// </summary>
        public ListMakerItem Add(string name, int bytes = 10, int seconds = 0)
        {
            return Add(Item(File(name, bytes), seconds));
        }

        /// <summary>
        /// The user adds an item to the list.
        /// </summary>
        public ListMakerItem Add(ListMakerItem item)
        {
            Writer.ItemAdded(item);
            List.Items.Add(item);
            return item;
        }

        public void OnProgress(object sender, ProgressChangedEventArgs e)
        {
            Progress.Add(e.ProgressPercentage);
        }

        public void OnCompletion(object sender, CompletionEventArgs e)
        {
            Failure = e.Exception;
            Done.Set();
        }

        /// <summary>
        /// Launches the burn and waits for its completion.
        /// </summary>
        public void Burn()
        {
            Launch();
            Wait();
        }

        public void Launch()
        {
            Done.Reset();
            Writer.Launch(List, OnProgress, OnCompletion);
        }

        public void Wait()
        {
            Assert.True(Done.WaitOne(60000), "the burn did not complete");
        }

        /// <summary>
        /// A flag file in the plug-in folder, there until the returned object is disposed.
        /// </summary>
        public static IDisposable Flag(string name)
        {
            return new Existing(Path.Combine(PlugIn, name));
        }

        class Existing : IDisposable
        {
            readonly string _path;
            public Existing(string path)
            {
                _path = path;
                System.IO.File.WriteAllText(path, "");
            }
            public void Dispose()
            {
                System.IO.File.Delete(_path);
            }
        }

        public void Dispose()
        {
            Writer.Uninitialize();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
