// Stand-in for Media Center's add-in API: the list-maker application model, the list and items
// that the host fills while the user builds a list, and the exceptions the host shows as dialogs.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.MediaCenter.AddIn.ListMaker
{
    [Flags]
    public enum MediaType
    {
        Unknown = 0,
        File = 1,
        Image = 2,
        Music = 4,
        Video = 8,
        Playlist = 16,
        Data = 32,
        Picture = 64,
        Audio = 128,
        Package = 256
    }

    public enum StatusFormat
    {
        Byte,
        Time,
        Item
    }

    public enum ProgressType
    {
        Bytes
    }

    /// <summary>
    /// One entry of the user's list: a file, or a folder or playlist whose children are entries.
    /// </summary>
    public class ListMakerItem
    {
        public string Filename { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public long ByteSize { get; set; }
        public TimeSpan Duration { get; set; }
        public MediaType MediaType { get; set; }
        public ListMakerItemCollection ChildItems { get; } = new ListMakerItemCollection();
        public int ChildCount { get { return ChildItems.Count; } }
    }

    public class ListMakerItemCollection : Collection<ListMakerItem>
    {
    }

    public class ListMakerList
    {
        public ListMakerItemCollection Items { get; } = new ListMakerItemCollection();
        public string ListTitle { get; set; } = "";
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(float progressPercentage, TimeSpan timeRemaining, ProgressType progressType)
        {
            ProgressPercentage = progressPercentage;
            TimeRemaining = timeRemaining;
            ProgressType = progressType;
        }
        public float ProgressPercentage { get; }
        public TimeSpan TimeRemaining { get; }
        public ProgressType ProgressType { get; }
    }

    public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);

    public class CompletionEventArgs : EventArgs
    {
        /// <param name="exception">null when the operation succeeded</param>
        public CompletionEventArgs(Exception exception)
        {
            Exception = exception;
        }
        public Exception Exception { get; }
    }

    public delegate void CompletionEventHandler(object sender, CompletionEventArgs e);

    /// <summary>
    /// What the host calls on a list-maker application while the user builds and burns a list.
    /// </summary>
    public interface ListMakerApp
    {
        IBrandInfo BrandInfo { get; }
        long ByteCapacity { get; }
        long ByteUsed { get; }
        bool CanProceed { get; }
        void Cancel();
        void ItemAdded(ListMakerItem item);
        int ItemCapacity { get; }
        void ItemRemoved(ListMakerItem item);
        int ItemUsed { get; }
        void Launch(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce);
        bool OrderIsImportant { get; }
        StatusFormat PreferredStatusFormat { get; }
        float ProgressPercentage { get; }
        ProgressType ProgressType { get; }
        void RemoveAllItems();
        void Repeat(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce);
        bool Repeatable { get; }
        bool StatusAsPercentage { get; }
        bool StatusIsRemaining { get; }
        MediaType SupportedMediaTypes { get; }
        TimeSpan TimeCapacity { get; }
        TimeSpan TimeRemaining { get; }
        TimeSpan TimeUsed { get; }
    }

    public class ListMakerException : Exception
    {
        public ListMakerException(string message) : base(message) { }
        public ListMakerException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class FileNotFoundListMakerException : ListMakerException { public FileNotFoundListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class DiscSpaceListMakerException : ListMakerException { public DiscSpaceListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class UserAbortListMakerException : ListMakerException { public UserAbortListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class InstallationListMakerException : ListMakerException { public InstallationListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class NotEnoughDiskForStashListMakerException : ListMakerException { public NotEnoughDiskForStashListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class NoDeviceListMakerException : ListMakerException { public NoDeviceListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class DeviceInUseListMakerException : ListMakerException { public DeviceInUseListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class NoMediaListMakerException : ListMakerException { public NoMediaListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class WrongMediaTypeListMakerException : ListMakerException { public WrongMediaTypeListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class FileCorruptListMakerException : ListMakerException { public FileCorruptListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class DRMNoRightsListMakerException : ListMakerException { public DRMNoRightsListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class FitToDiscListMakerException : ListMakerException { public FitToDiscListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class FileAlreadyExistsListMakerException : ListMakerException { public FileAlreadyExistsListMakerException(string message, Exception innerException) : base(message, innerException) { } }
    public class UnSupportedFileListMakerException : ListMakerException { public UnSupportedFileListMakerException(string message, Exception innerException) : base(message, innerException) { } }
}
