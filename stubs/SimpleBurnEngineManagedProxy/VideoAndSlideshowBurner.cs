// Stand-in for the burn engine's video and slideshow burner (video DVD, VideoCD, SVCD, HD DVD).
// Nothing is encoded: titles, slides and slideshow music are written to the disc folder in list
// order, with DISC.TXT naming the disc, its menu title, its style and its titles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimpleBurnEngineManagedProxy
{
    public class VideoAndSlideshowBurner : DiscBurner
    {
        public enum DiscType
        {
            DVD,
            VCD,
            SVCD,
            HDDVD
        }

        public enum VideoStandard
        {
            NTSC,
            PAL
        }

        public enum AuthorScriptAppType
        {
            ASType_MediaCenter
        }

        private enum AssetKind
        {
            Title,
            Slide,
            SlideAudio
        }

        private class Asset
        {
            public AssetKind Kind;
            public string Path;
            public string Title;
            public double Seconds;
        }

        private readonly DiscType _discType;
        private readonly VideoStandard _videoStandard;
        private readonly List<Asset> _assets = new List<Asset>();
        // style-set name -> its styles, for each video standard
        private readonly Dictionary<VideoStandard, Dictionary<string, List<string>>> _stylesets = new Dictionary<VideoStandard, Dictionary<string, List<string>>>();
        private string _style;

        public VideoAndSlideshowBurner(DiscType discType, VideoStandard videoStandard)
        {
            _discType = discType;
            _videoStandard = videoStandard;
        }

        public static VideoStandard GetCurrentLocaleVideoStandard()
        {
            return VideoStandard.NTSC;
        }

        public bool MPEGVideoEncoderPresent
        {
            get { return true; }
        }

        public double PreferredChapterPoints { get; set; }
        public AuthorScriptAppType ApplicationType { get; set; }
        public string StyleMenuTitle { get; set; } = "";
        public string SlideshowTitle { get; set; } = "";
        public bool FitSlidesToAudio { get; set; }
        public bool LoopSlideAudio { get; set; }
        public bool FitToDisc { get; set; }

        /// <summary>
        /// Reads the style sets under folder\NTSC\ and folder\PAL\: each sub-folder is a set, and
        /// each line of its .dvd files names a style.
        /// </summary>
        public void LoadStylesets(string folder)
        {
            _stylesets.Clear();
            foreach (VideoStandard standard in new[] { VideoStandard.NTSC, VideoStandard.PAL })
            {
                Dictionary<string, List<string>> sets = new Dictionary<string, List<string>>();
                string standardFolder = Path.Combine(folder, standard.ToString());
                if (Directory.Exists(standardFolder))
                {
                    foreach (string setFolder in Directory.GetDirectories(standardFolder))
                    {
                        sets[Path.GetFileName(setFolder)] = Directory.GetFiles(setFolder, "*.dvd")
                            .SelectMany(File.ReadAllLines).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
                    }
                }
                _stylesets[standard] = sets;
            }
        }

        public void SetStyle(string stylesetName, string styleName)
        {
            Dictionary<string, List<string>> sets;
            List<string> styles;
            if (!_stylesets.TryGetValue(_videoStandard, out sets) || !sets.TryGetValue(stylesetName, out styles))
            {
                throw new InvalidOperationException("Style set " + stylesetName + " is not loaded for " + _videoStandard);
            }
            if (!styles.Contains(styleName))
            {
                throw new InvalidOperationException("Style set " + stylesetName + " has no style " + styleName);
            }
            _style = stylesetName + "/" + styleName;
        }

        public void AddTitle(string path, string title)
        {
            _assets.Add(new Asset { Kind = AssetKind.Title, Path = path, Title = title });
        }

        public void AddSlide(string path, double seconds)
        {
            _assets.Add(new Asset { Kind = AssetKind.Slide, Path = path, Seconds = seconds });
        }

        public void AddSlideshowAudio(string path)
        {
            _assets.Add(new Asset { Kind = AssetKind.SlideAudio, Path = path });
        }

        public override void RemoveAllAssets()
        {
            _assets.Clear();
        }

        // No project files are kept between burns in this stand-in.
        public void CleanupProject()
        {
        }

        public void CloseProject()
        {
        }

        protected override IEnumerable<string> Sources
        {
            get { return _assets.Select(a => a.Path); }
        }

        protected override List<Step> PlanBurn(string discFolder)
        {
            List<Asset> assets = _assets.ToList();
            List<string> info = new List<string> { "Disc=" + DiscName, "Type=" + _discType, "MenuTitle=" + StyleMenuTitle, "Style=" + _style };
            if (assets.Any(a => a.Kind == AssetKind.Slide))
            {
                info.Add("Slideshow=" + SlideshowTitle);
            }
            List<Step> steps = new List<Step>
            {
                new Step(-90603, "Preparing"),
                new Step(-46003, "Building menus"),
                new Step(-3000, "Transcoding", () =>
                {
                    Asset empty = assets.FirstOrDefault(a => File.Exists(a.Path) && new FileInfo(a.Path).Length == 0);
                    if (empty != null)
                    {
                        throw new BurnError(11, "Unsupported file: " + empty.Path);
                    }
                }),
                new Step(-1014, "Mapping the disc image"),
                new Step(-1020, "Estimating size"),
                new Step(-1056, "Formatting")
            };
            Dictionary<AssetKind, int> counts = new Dictionary<AssetKind, int>();
            foreach (Asset asset in assets)
            {
                counts[asset.Kind] = (counts.ContainsKey(asset.Kind) ? counts[asset.Kind] : 0) + 1;
                string name = string.Format("{0}{1:00}{2}", asset.Kind, counts[asset.Kind], Path.GetExtension(asset.Path));
                if (asset.Kind != AssetKind.SlideAudio)
                {
                    info.Add(name + "=" + (asset.Kind == AssetKind.Title ? asset.Title : asset.Seconds + "s"));
                }
                steps.Add(new Step(-1002, "Writing " + name, () => CopyToDisc(asset.Path, discFolder, name)));
            }
            steps.Add(new Step(-1002, "Writing DISC.TXT", () =>
            {
                Directory.CreateDirectory(discFolder);
                File.WriteAllLines(Path.Combine(discFolder, "DISC.TXT"), info);
            }));
            steps.Add(new Step(-1003, "Writing lead-out"));
            steps.Add(new Step(-1025, "Ejecting"));
            return steps;
        }
    }
}
