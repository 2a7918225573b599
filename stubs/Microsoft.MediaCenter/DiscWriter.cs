// Stand-in for Media Center's add-in API: the disc-writer part of a list-maker application.
using System;
using System.Collections;
using Microsoft.MediaCenter.AddIn.ListMaker;

namespace Microsoft.MediaCenter.AddIn.DiscWriter
{
    [Flags]
    public enum DiscFormat
    {
        Unknown = 0,
        AudioCD = 1,
        DataCD = 2,
        DataDVD = 4,
        VideoCD = 8,
        VideoDVD = 16,
        SVCD = 32,
        HDDVD = 64
    }

    /// <summary>
    /// A list-maker application that writes its list to a disc.
    /// </summary>
    public interface DiscWriter : ListMakerApp
    {
        ArrayList AvailableDrives { get; }
        bool EraseInProgress { get; }
        bool EraseSuccessful { get; }
        bool Erase(CompletionEventHandler inCompletionEventHandler);
        bool FitToDisc { get; set; }
        string InUseDriveLetter { get; }
        bool IsBlank { get; }
        bool IsDiscViable { get; }
        bool IsErasable { get; }
        bool IsInvalid { get; }
        string SelectedDrive { set; }
        DiscFormat SelectedFormat { get; set; }
        DiscFormat SupportedFormat { get; }
        bool SupportsFitToDisc { get; }
    }
}
