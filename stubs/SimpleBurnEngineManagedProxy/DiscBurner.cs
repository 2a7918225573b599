// Stand-in for the burn engine's burners. Nothing is burned: a burn is a list of steps, and each
// AutoFireMessage runs the next one, sends the progress handler the engine's burn-state message
// for it and writes its part of the job into the disc folder of the burner's drive (see
// DeviceManager.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimpleBurnEngineManagedProxy
{
    /// <summary>
    /// A message from the engine: its text and its burn-state or error number.
    /// </summary>
    public class WelranoTextManagedProxy
    {
        public WelranoTextManagedProxy(string text, int number)
        {
            Text = text;
            Number = number;
        }
        public string Text { get; }
        public int Number { get; }
    }

    public abstract class DiscBurner : IDisposable
    {
        public abstract class BurnProgressHandler
        {
            public enum CompletionCode
            {
                Success,
                Cancelled,
                Failed
            }
            public abstract void OnMessage(WelranoTextManagedProxy welranoText);
            public abstract void OnProgress(double progress);
            public abstract void OnComplete(CompletionCode code);
            public abstract void OnError(WelranoTextManagedProxy welranoText);
            public abstract void OnInsertMedia();
        }

        /// <summary>
        /// One step of a burn: the burn-state message the engine sends for it, and what it writes.
        /// </summary>
        protected class Step
        {
            public Step(int number, string text, Action write = null)
            {
                Number = number;
                Text = text;
                Write = write;
            }
            public int Number { get; }
            public string Text { get; }
            public Action Write { get; }
        }

        /// <summary>
        /// An error the engine reports through OnError, with its number.
        /// </summary>
        protected class BurnError : Exception
        {
            public BurnError(int number, string message) : base(message)
            {
                Number = number;
            }
            public int Number { get; }
        }

        private readonly object _sync = new object();
        private BurnProgressHandler _handler;
        private List<Step> _steps = new List<Step>();
        private int _done;
        private bool _complete = true;

        /// <summary>
        /// The drive this burner writes to.
        /// </summary>
        public BurnDevice Device { get; set; }
        public string DiscName { get; set; } = "";
        public bool EjectOnCompletion { get; set; } = true;

        public void SetBurnProgressHandler(BurnProgressHandler handler)
        {
            _handler = handler;
        }

        // There is no COM here to initialize.
        public void LocalCoInitialize()
        {
        }

        public void LocalCoUninitialize()
        {
        }

        /// <summary>
        /// The source files of the job.
        /// </summary>
        protected abstract IEnumerable<string> Sources { get; }

        /// <summary>
        /// The steps that write the job into a disc folder.
        /// </summary>
        protected abstract List<Step> PlanBurn(string discFolder);

        public abstract void RemoveAllAssets();

        public ulong EstimatedByteSize
        {
            get
            {
                return (ulong)Sources.Where(File.Exists).Sum(s => new FileInfo(s).Length);
            }
        }

        public ulong EstimatedTempStorageBytes
        {
            get { return EstimatedByteSize; }
        }

        public void BeginBurn()
        {
            lock (_sync)
            {
                _steps = PlanBurn(Device.DiscFolder);
                _done = 0;
                _complete = false;
            }
        }

        public void AutoFireMessage()
        {
            lock (_sync)
            {
                if (_complete)
                {
                    return;
                }
                if (_done < _steps.Count)
                {
                    Step step = _steps[_done++];
                    _handler?.OnMessage(new WelranoTextManagedProxy(step.Text, step.Number));
                    try
                    {
                        step.Write?.Invoke();
                    }
                    catch (Exception e)
                    {
                        BurnError error = e as BurnError;
                        _handler?.OnError(new WelranoTextManagedProxy(e.Message, error == null ? -1 : error.Number));
                        Complete(BurnProgressHandler.CompletionCode.Failed);
                        return;
                    }
                }
                if (_done == _steps.Count)
                {
                    Complete(BurnProgressHandler.CompletionCode.Success);
                }
            }
        }

        public void AutoFireProgress()
        {
            lock (_sync)
            {
                _handler?.OnProgress(_steps.Count == 0 ? 1.0 : (double)_done / _steps.Count);
            }
        }

        public bool IsBurnComplete()
        {
            lock (_sync)
            {
                return _complete;
            }
        }

        public void CancelBurn()
        {
            lock (_sync)
            {
                if (!_complete)
                {
                    Complete(BurnProgressHandler.CompletionCode.Cancelled);
                }
            }
        }

        private void Complete(BurnProgressHandler.CompletionCode code)
        {
            _complete = true;
            _handler?.OnComplete(code);
            if (EjectOnCompletion && Device != null)
            {
                Device.Eject();
            }
        }

        public virtual void Dispose()
        {
            lock (_sync)
            {
                _complete = true;
            }
        }

        /// <summary>
        /// Writes a source file to a path on the disc; backslashes in the path are sub-folders.
        /// </summary>
        protected static void CopyToDisc(string source, string discFolder, string discPath)
        {
            if (!File.Exists(source))
            {
                throw new BurnError(2, "Source file not found: " + source);
            }
            string target = Path.Combine(new[] { discFolder }.Concat(discPath.Split('\\', '/')).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
        }
    }

    public class DataBurner : DiscBurner
    {
        public class FileInfo
        {
            /// <summary>
            /// The path on the disc; when SourcePath is not set, the source file, written at the
            /// disc's root under its own name.
            /// </summary>
            public string Path { get; set; }
            public string SourcePath { get; set; }
        }

        private readonly List<FileInfo> _files = new List<FileInfo>();

        /// <summary>
        /// Add to what is on the disc, rather than write it anew.
        /// </summary>
        public bool Append { get; set; }

        public void AddFile(FileInfo file)
        {
            _files.Add(file);
        }

        /// <summary>
        /// Takes out the file added last from that source.
        /// </summary>
        public void RemoveFile(string sourcePath)
        {
            int index = _files.FindLastIndex(f => Source(f) == sourcePath);
            if (index >= 0)
            {
                _files.RemoveAt(index);
            }
        }

        public override void RemoveAllAssets()
        {
            _files.Clear();
        }

        private static string Source(FileInfo file)
        {
            return file.SourcePath ?? file.Path;
        }

        protected override IEnumerable<string> Sources
        {
            get { return _files.Select(Source); }
        }

        protected override List<Step> PlanBurn(string discFolder)
        {
            List<Step> steps = new List<Step>();
            if (!Append)
            {
                steps.Add(new Step(-90601, "Burning data disc", () =>
                {
                    if (Directory.Exists(discFolder)) Directory.Delete(discFolder, true);
                }));
            }
            foreach (FileInfo file in _files.ToList())
            {
                string source = Source(file);
                string discPath = file.SourcePath == null ? System.IO.Path.GetFileName(file.Path) : file.Path;
                steps.Add(new Step(-90601, "Burning " + discPath, () => CopyToDisc(source, discFolder, discPath)));
            }
            return steps;
        }
    }

    public class AudioCDBurner : DiscBurner
    {
        private readonly List<string> _tracks = new List<string>();

        public void AddTrack(string path)
        {
            _tracks.Add(path);
        }

        /// <summary>
        /// Takes out the track added last from that file.
        /// </summary>
        public void RemoveTrack(string path)
        {
            int index = _tracks.LastIndexOf(path);
            if (index >= 0)
            {
                _tracks.RemoveAt(index);
            }
        }

        public override void RemoveAllAssets()
        {
            _tracks.Clear();
        }

        protected override IEnumerable<string> Sources
        {
            get { return _tracks; }
        }

        /// <summary>
        /// Tracks are written in list order as Track01, Track02...
        /// </summary>
        protected override List<Step> PlanBurn(string discFolder)
        {
            List<Step> steps = new List<Step>();
            for (int i = 0; i < _tracks.Count; i++)
            {
                string source = _tracks[i];
                string track = string.Format("Track{0:00}{1}", i + 1, Path.GetExtension(source));
                steps.Add(new Step(-90601, "Burning " + track, () => CopyToDisc(source, discFolder, track)));
            }
            return steps;
        }
    }
}
