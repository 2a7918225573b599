// Stand-in for Media Center's add-in API: the types the host hands to an add-in and the ones it
// calls the add-in through. Media Center itself is not part of this build; only the members that
// the add-in uses are here.
using System.Collections;

namespace Microsoft.MediaCenter.AddIn
{
    /// <summary>
    /// A module that the host loads, initializes and uninitializes.
    /// </summary>
    public interface IAddInModule
    {
        void Initialize(IDictionary dictAppInfo, IDictionary dictEntryPointInfo);
        void Uninitialize();
    }

    /// <summary>
    /// Titles and icons with which the host brands its list pages; null keeps the host's own.
    /// </summary>
    public interface IBrandInfo
    {
        string PageTitle { get; }
        string MainIcon { get; }
        string StatusBarIcon { get; }
        string ViewListIcon { get; }
        string ViewListButtonTitle { get; }
        string SaveListButtonTitle { get; }
        string ViewListPageTitle { get; }
        string CreatePageTitle { get; }
    }
}
