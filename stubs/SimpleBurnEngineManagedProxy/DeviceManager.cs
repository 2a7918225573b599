// Stand-in for the burn engine's device layer: the optical drives and the discs in them. No real
// drive is used. The drives come from the setting SBE_DRIVES, e.g. "E=DVD_R;F=CD_RW@2000000;G=":
// a drive letter, the type of the disc in it (a BurnDevice.Type name), an optional capacity in
// bytes after '@', and nothing after '=' for an empty drive. The setting is read again on every
// query, as a drive reports the disc in it now. Each disc's content is the folder named by the
// drive letter under SBE_DISCS (default: sbe-discs in the temp folder); an empty or absent folder
// is a blank disc.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SimpleBurnEngineManagedProxy
{
    public class DeviceManager : IDisposable
    {
        private static DeviceManager _instance;
        private static readonly string[] NetworkFileSystems = { "nfs", "nfs4", "cifs", "smb3", "smbfs", "ncpfs", "afs", "ceph", "fuse.sshfs" };
        private readonly List<BurnDevice> _devices = new List<BurnDevice>();

        public static DeviceManager GetDeviceManager()
        {
            return _instance ?? (_instance = new DeviceManager());
        }

        /// <summary>
        /// Finds the drives that SBE_DRIVES names.
        /// </summary>
        public void Initialize()
        {
            Dispose();
            foreach (string drive in Drives())
            {
                _devices.Add(new BurnDevice(drive.Split('=')[0].Trim()));
            }
        }

        public uint DeviceCount
        {
            get { return (uint)_devices.Count; }
        }

        public BurnDevice GetDevice(uint index)
        {
            return _devices[(int)index];
        }

        /// <summary>
        /// True for a UNC path, or for a path on a network file system mounted on this machine.
        /// </summary>
        public bool IsOnSharedVolume(string path)
        {
            if (path.StartsWith(@"\\") || path.StartsWith("//"))
            {
                return true;
            }
            if (!File.Exists("/proc/mounts"))
            {
                return false;
            }
            string full = Path.GetFullPath(path);
            string mountPoint = "";
            string fileSystem = "";
            foreach (string line in File.ReadAllLines("/proc/mounts"))
            {
                string[] fields = line.Split(' ');
                if (fields.Length < 3)
                {
                    continue;
                }
                string mount = fields[1].Replace("\\040", " ").TrimEnd('/') + "/";
                if (full.StartsWith(mount) && mount.Length > mountPoint.Length)
                {
                    mountPoint = mount;
                    fileSystem = fields[2];
                }
            }
            return NetworkFileSystems.Contains(fileSystem);
        }

        public void Dispose()
        {
            foreach (BurnDevice device in _devices)
            {
                device.Dispose();
            }
            _devices.Clear();
        }

        internal static IEnumerable<string> Drives()
        {
            string setting = Environment.GetEnvironmentVariable("SBE_DRIVES") ?? "";
            return setting.Split(';').Where(d => d.Contains("="));
        }

        internal static string DiscsFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SBE_DISCS");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "sbe-discs") : folder;
            }
        }
    }

    public class BurnDevice : IDisposable
    {
        public enum Type
        {
            NoMedia,
            CD_ROM,
            CD_R,
            CD_RW,
            DVD_ROM,
            DVD_R,
            DVD_RW,
            DVD_PLUS_R,
            DVD_PLUS_RW,
            DVD_R_DL
        }

        public enum State
        {
            eDeviceReady,
            eDevice_inUse,
            eNewDeviceState,
            eNoMediumPresent
        }

        private readonly string _letter;
        private bool _locked;

        internal BurnDevice(string letter)
        {
            _letter = letter;
        }

        public string Name
        {
            get { return _letter; }
        }

        /// <summary>
        /// This drive's entry of SBE_DRIVES after '=': type and optional @capacity.
        /// </summary>
        private string Medium
        {
            get
            {
                string drive = DeviceManager.Drives().LastOrDefault(d => d.Split('=')[0].Trim() == _letter);
                return drive == null ? "" : drive.Substring(drive.IndexOf('=') + 1).Trim();
            }
        }

        public Type MediaType
        {
            get
            {
                string type = Medium.Split('@')[0].Trim();
                return type.Length == 0 ? Type.NoMedia : (Type)Enum.Parse(typeof(Type), type);
            }
        }

        public ulong MediaCapacity
        {
            get
            {
                string[] medium = Medium.Split('@');
                if (medium.Length > 1)
                {
                    return ulong.Parse(medium[1].Trim());
                }
                switch (MediaType)
                {
                    case Type.NoMedia: return 0;
                    case Type.CD_ROM:
                    case Type.CD_R:
                    case Type.CD_RW: return 360000UL * 2048;
                    case Type.DVD_R_DL: return 8547991552UL;
                    default: return 4700372992UL;
                }
            }
        }

        internal string DiscFolder
        {
            get { return Path.Combine(DeviceManager.DiscsFolder, _letter); }
        }

        private bool Rewritable
        {
            get
            {
                Type type = MediaType;
                return type == Type.CD_RW || type == Type.DVD_RW || type == Type.DVD_PLUS_RW;
            }
        }

        public bool MediaIsBlank
        {
            get
            {
                return MediaType != Type.NoMedia &&
                    (!Directory.Exists(DiscFolder) || !Directory.EnumerateFileSystemEntries(DiscFolder).Any());
            }
        }

        public bool MediaIsWritable
        {
            get { return MediaIsBlank || Rewritable; }
        }

        public bool MediaIsErasable
        {
            get { return Rewritable && !MediaIsBlank; }
        }

        public bool CanBurnCD
        {
            get { return true; }
        }

        public bool CanBurnDVD
        {
            get { return true; }
        }

        public State DeviceState
        {
            get
            {
                if (MediaType == Type.NoMedia)
                {
                    return State.eNoMediumPresent;
                }
                return _locked ? State.eDevice_inUse : State.eDeviceReady;
            }
        }

        public void Lock(bool locked)
        {
            _locked = locked;
        }

        /// <summary>
        /// A written disc leaves the drive: its folder is kept as "letter.N" (the first N free),
        /// and the drive then holds a new blank disc of the type that SBE_DRIVES names.
        /// </summary>
        public void Eject()
        {
            if (MediaType == Type.NoMedia || MediaIsBlank)
            {
                return;
            }
            int n = 1;
            while (Directory.Exists(DiscFolder + "." + n))
            {
                n++;
            }
            Directory.Move(DiscFolder, DiscFolder + "." + n);
        }

        public void Erase()
        {
            if (!Rewritable)
            {
                throw new InvalidOperationException("The disc in drive " + _letter + " (" + MediaType + ") is not rewritable");
            }
            if (Directory.Exists(DiscFolder))
            {
                Directory.Delete(DiscFolder, true);
            }
        }

        public void Dispose()
        {
            _locked = false;
        }
    }

    /// <summary>
    /// Finds the folder of a loaded module and the libraries beside it.
    /// </summary>
    public class LibLoader
    {
        private readonly string _moduleName;

        public LibLoader(string moduleName)
        {
            _moduleName = moduleName;
        }

        /// <summary>
        /// The folder of the loaded assembly of that name, else the application's base folder.
        /// </summary>
        public string ModulePath
        {
            get
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.GetName().Name == _moduleName)
                    {
                        return Path.GetDirectoryName(assembly.Location);
                    }
                }
                return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            }
        }

        public bool LoadAbsolute(string libPath)
        {
            return File.Exists(libPath);
        }

        public bool LoadRelative(string libPath)
        {
            return File.Exists(Path.Combine(ModulePath, libPath));
        }
    }
}
