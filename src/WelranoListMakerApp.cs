using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.MediaCenter.AddIn;
using Microsoft.MediaCenter.AddIn.ListMaker;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using System.Threading;
using System.Text;

namespace Welrano.MCE.PlugIn
{
	/// <summary>
	/// Brand
	/// </summary>
	public class WelranoBrandInfo : MarshalByRefObject, IBrandInfo
	{
		private string _pluginPath = "";
		public void SetPlugInPath(string inPath)	{	_pluginPath = inPath;	}
		/// <summary>
		/// Joins with a single backslash; an inPath that already ends in one gives a doubled
		/// separator.
		/// </summary>
		private string ConcatOnPlugInPath (string inFileName)
		{
			string tString = _pluginPath+ "\\" + inFileName;
			return tString;
		}
		/// <summary>
		/// Every brand value is null, so the host uses its own defaults unless a subclass overrides
		/// them.
		/// </summary>
		public virtual string	PageTitle				{get {return null;}}
		public virtual string	MainIcon				{get {return null;}}
		public virtual string	StatusBarIcon		{get {return null;}}
		public virtual string	ViewListIcon		{get {return null;}}		
		public virtual string	ViewListButtonTitle		{get {return null;}}
		public virtual string	SaveListButtonTitle 	{get {return null;}}
		public virtual string	ViewListPageTitle		{get {return null;}}		
		public virtual string	CreatePageTitle			{get {return null;}}		
	}
	
	/// <summary xml:space="preserve">
	/// The ListMaker Application Model
	/// </summary>
	public partial class WelranoListMakerApp : MarshalByRefObject, IAddInModule, ListMakerApp
	{
		public enum ExceptionType
		{
			eBaseLMException,
			eFileNotFoundException,
			eDiscSpaceException,
			eUserAbortException,
			eInstallationException,
			eNotEnoughDiskForStashException,
			eNoDeviceException,
			eDeviceInUseException,
			eNoMediaException,
			eWrongMediaTypeException,
			eFileCorruptException,
			eDRMNoRightsException,
			eFitToDiscException,
			eFileAlreadyExistsException,
			eUnsupportedFileException
		}

		#region Logging and ErrorReporting variables

		protected const string LOG_FILE_NAME = "WelranoLog_MCE.log";
		private const string EVENT_LOG_SOURCE = "ZenraLix";

		#endregion

		#region Class variables

		protected string _stylesLocation;	//The directory for our style files
		protected string _pluginPath;	//The directory of the plug-in
		protected long	_byteCap;
		protected Thread	_thread;
			
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		static extern bool GetDiskFreeSpaceEx([MarshalAs(UnmanagedType.LPTStr)] string lpDirectoryName, ref long lpFreeBytesAvailable, ref long lpTotalNumberOfBytes, ref long lpTotalNumberOfFreeBytes);

		// Our running usage
		protected long	_byteUsed = 0L;
		protected TimeSpan _timeCap = TimeSpan.Zero;
		protected TimeSpan _timeUsed = TimeSpan.Zero;
		protected int	_itemCap = 0;
		protected int	_itemUsed = 0;
		private WelranoBrandInfo _brandInfo = new WelranoBrandInfo();
		
		// State for workflow
		protected bool _uninitializeCalled        = false;

		// Burning
		protected bool _cancelRequested           = false;

		// Progress reporting
		protected float	_progressPercentage = 0.0f;
		protected TimeSpan _timeRemaining = TimeSpan.Zero;

		// Delegates for public events
		protected ProgressChangedEventHandler _pce = null;
		protected CompletionEventHandler _ce = null;
		
		//This is the list
		protected ListMakerList _lml = null;

		//Logging file objects
		protected StreamWriter	_logFileWriter = null;

		#endregion

		#region Startup/Cleanup

		public WelranoListMakerApp()
		{
		}

		/// <summary>
		/// The finalizer runs Uninitialize only if it was not already called, so the log file is
		/// closed at most once.
		/// </summary>
		~WelranoListMakerApp() {
			if( ! _uninitializeCalled ) {
				 Uninitialize();
			}
		}

		/// <summary>
		/// Initializing the WelranoListMakerApp
		/// </summary>
		/// <param name="dictAppInfo">Information about the ListMaker application</param>
		/// <param name="dictEntryPointInfo">Information about the ListMaker code entry point</param>
		public virtual void Initialize(IDictionary dictAppInfo, IDictionary dictEntryPointInfo) {
			// Any failure here is reported and then rethrown, so the host sees Initialize fail.
			try {
				SimpleBurnEngineManagedProxy.LibLoader LL = new SimpleBurnEngineManagedProxy.LibLoader("ehshell");
				string s = LL.ModulePath;
				// All plug-in paths hang off the host module's directory: module path +
				// "\CreateDisc", styles under "\Styles\".
				_pluginPath = s +"\\CreateDisc";
				_brandInfo.SetPlugInPath (_pluginPath);
				_stylesLocation = _pluginPath + @"\Styles\";
				SLogFileInit ();
			} catch (Exception e) {
				// Reporting itself may fail (the log writer may not exist yet); the empty catch
				// keeps the original exception as the one rethrown.
				try {
					SendToEventLog (e);
					SLogWithConsole ("Initialize() failed w/ Exception");
					SLogWithConsole (e.Message);
				} catch {} //  OK, we need to catch Anything that might go wrong...
				throw;
			}
		}

		/// <summary>
		/// Uninitialize the WelranoListMakerApp
		/// </summary>
		public virtual void Uninitialize() {
			// Guard makes Uninitialize idempotent; the flag is set before closing so a second call
			// (for example from the finalizer) returns at once even if closing throws.
			if( _uninitializeCalled ) {
				return;
			}
			_uninitializeCalled = true;

			try {
				SLogFileClose ();
			} catch (Exception e) {
				try {
					SendToEventLog (e);
					SLogWithConsole ("Uninitialize() failed w/ Exception");
					SLogWithConsole (e.Message);
				} catch {} //  OK, we need to catch Anything that might go wrong...
			}
		}

		#endregion

		#region Public properties and methods

		public virtual IBrandInfo BrandInfo
		{
			get{
				return _brandInfo;
			}
		}

		/// <summary>
		/// The amount of byterate already occupied in the list
		/// </summary>
		public virtual long ByteUsed
		{
			get {
				// Logs the size in gigabytes (divided by 2^30) and as a fraction of _byteCap; a
				// cap of zero divides by 1.0 instead, so 500 bytes used shows as 500.
				SLog("==> WelranoListMakerApp.ByteUsed.get: " + _byteUsed + " [" + (_byteUsed/1073741824.0) + "Gig] [" + (_byteUsed/(_byteCap>0?_byteCap:1.0)) + " of _byteCap]");
				return _byteUsed;
			}
		}

		/// <summary>
		/// The progress of the current operation
		/// </summary>
		public virtual float ProgressPercentage {
			get {
				SLog("==> WelranoListMakerApp.ProgressPercentage.get: " + _progressPercentage);
				return _progressPercentage;
			}
			set {
				 _progressPercentage = value;
				SLog("==> WelranoListMakerApp.ProgressPercentage.set: " + _progressPercentage);
				// Setting the percentage pushes a progress event straight to the host.
				OnProgressUpdate (null, null);
			}
		}

		/// <summary>
		/// The Total number of Items in the List
		/// </summary>
		public virtual int ItemUsed
		{
			get {
				SLog("==> WelranoListMakerApp.ItemUsed.get: " + _itemUsed);
				return _itemUsed;
			}
		}

		/// <summary>
		/// Indicates whether BurnCD() can be repeated without error
		/// If this is false, the application is responsible for handling repeat operations.
		/// </summary>
		public virtual bool Repeatable {
			get {
				SLog("==> WelranoListMakerApp.Repeatable.get: true");
				return true;
			}
		}
		/// <summary>
		/// If StatusAsPercentage is true, Progress reporting MUST be as a percentage
		/// If StatusAsPercentage is false, Progress reporting CAN be in Bytes
		/// Note: this may be overriden for Save operations
		/// </summary>
		public virtual bool StatusAsPercentage {
			get {
				SLog("==> WelranoListMakerApp.StatusAsPercentage.get: true");
				return true;
			}
		}

		/// <summary>
		/// The Total Duration of the Media in the list
		/// </summary>
		public virtual TimeSpan TimeUsed
		{
			get {
				SLog("==> WelranoListMakerApp.TimeUsed.get: " + _timeUsed);
				return _timeUsed;
			}
		}

		/// <summary>
		/// Indicates whether the list is in a state that it can be advanced
		/// through the ListMakerPage workflow
		/// </summary>
		public virtual bool CanProceed {
			get {
				SLog("==> WelranoListMakerApp.CanProceed.get: true");
				return true;
			}
		}

		/// <summary>
		/// The type of progress to report to MCE
		/// </summary>
		public virtual ProgressType ProgressType {
			get {
					return ProgressType.Bytes;
			}
		}


		/// <summary>
		/// The Time Remaining to burn in TimeSpan format (HH:MM:SS)
		/// </summary>
		public virtual TimeSpan TimeRemaining
		{
			get {
				return _timeRemaining;
			}
		}

		/// <summary>
		/// Will be called when "clear" operation selected in List Add Items UI
		/// </summary>
		public virtual void RemoveAllItems() {
			SLog("==> WelranoListMakerApp.RemoveAllItems");

			
			// Reset our running usage
			_byteUsed = 0L;
			// Only the used totals are reset; the capacities are left as they were.
			_timeUsed = TimeSpan.Zero;
			_itemUsed = 0;
		}

		/// <summary>
		/// Burn the contents of the list on a worker thread
		/// </summary>
		/// <param name="lml">List to be burned</param>
		/// <param name="pce">Delegate to report progress</param>
		/// <param name="ce">Delegate to report completion</param>
		public virtual void Launch(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce)
		{
			SLog("==> WelranoListMakerApp.Launch");
			_lml = lml;
			_pce = pce;
			_ce = ce;
			_thread = new Thread(new ThreadStart(ProcessList));
			_thread.Start();
		}

		/// <summary>
		/// Burn the items presently in the list
		/// </summary>
		/// <param name="lml">List to be burned</param>
		/// <param name="pce">Delegate to report progress</param>
		/// <param name="ce">Delegate to report completion</param>
		public void Repeat(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce)
		{
			SLog("==> WelranoListMakerApp.Repeat");
			// Just a shell for Burn; execution is defined by the Repeatable property
			Launch(lml, pce, ce);

		}


		/// <summary>
		/// Burn the contents of the list
		/// </summary>
		public virtual void Burn()
		{
			SLog("==> WelranoListMakerApp.Burn");
		}


		/// <summary>
		/// Process the contents of the list
		/// </summary>
		public virtual void ProcessList()
		{
			SLog("==> WelranoListMakerApp.Burn");
		}

		
		public void OnProgressUpdate(Object source, EventArgs e)
		{
			// As long as we don't go above 1 and the delegate is valid...
			if( _progressPercentage <= 1 && _pce != null ) {

				// Match MCE ProgressChangedEventHandler delegate params
				ProgressChangedEventArgs pArgs = 
					new ProgressChangedEventArgs(ProgressPercentage, TimeRemaining, ProgressType);

				//	Invoke a public progress change to MCE...
				_pce.Invoke(this, pArgs);
			}
		}


		/// <summary xml:space="preserve">
		/// Cancel the burning operation
		/// </summary>
		public virtual void Cancel()
		{
			// Only sets a flag; nothing is stopped here, the writing loop must poll it.
			_cancelRequested = true;
			// Set a flag and let the burning routine clean up
		}


		/// <summary>
		/// Recurses into playlists and counts only non-playlist items in i; progress is i/count,
		/// e.g. 3 of 12 tracks gives 0.25.
		/// </summary>
		void WriteItem(int depth, ListMakerItem lmi, ref int i, int count)
		{
			SLog("==> WelranoListMakerApp.WriteItem    lmi.Filename: " + lmi.Filename);
			if (lmi.MediaType == MediaType.Playlist) {
				IEnumerable e = lmi.ChildItems;
				foreach(ListMakerItem ch in e) {
					// depth is pre-incremented on each child, so it keeps growing across siblings
					// rather than equalling the nesting level.
					WriteItem( ++depth, ch, ref i, count);
				}				
			} else {		//this is a Track
				// Each track takes a fixed 100 ms pause; nothing is written to disc.
				Thread.Sleep (100);
				i++;
				_progressPercentage = (float)i/(float)count;
				OnProgressUpdate (null, null);
			}
		}


		
		#endregion

		#region Status bar reporting size

		/// <summary>
		/// The format to report the list State
		/// </summary>
		public virtual StatusFormat PreferredStatusFormat {
			get {
				SLog("==> WelranoListMakerApp.PreferredStatusFormat.get: StatusFormat.Byte");
				return StatusFormat.Byte;
			}
		}

		#endregion
		
		#region List Management

		/// <summary>
		/// Invoked by MCE when an item is removed from the List
		/// </summary>
		/// <param name="item">item that was removed.</param>
		public virtual void ItemRemoved(ListMakerItem item) {
			SLog("==> WelranoListMakerApp.ItemRemoved: " + item.Filename);
			
			// Subtract from the current state
			_byteUsed    -= item.ByteSize;
			_timeUsed  -= item.Duration;
			--_itemUsed;
			
			return;
		}
		/// <summary>
		/// The maximum number of items that can be added to the list
		/// </summary>
		public virtual int ItemCapacity
		{
			get
			{
				SLog("==> WelranoListMakerApp.ItemCapacity.get: " + _itemCap);
				return _itemCap;
			}
		}
		/// <summary>
		/// Is the capacity meter decreasing as items are added.
		/// </summary>
		public virtual bool StatusIsRemaining
		{
			get
			{
				// True means the capacity meter shows what is left rather than what is used.
				bool ret = true;	//affects the duration/ICBM meter
				SLogFrag ("==> WelranoListMakerApp.StatusIsRemaining.get: ");
				SLog (ret ? "true" : "false");
				return ret;
			}
		}
		/// <summary>
		/// Does the order of the media in the list make a difference.
		/// </summary>
		public virtual bool OrderIsImportant
		{
			get
			{
				SLog("==> WelranoListMakerApp.OrderIsImportant.get: true");
				return true;
			}
		}

		/// <summary>
		///	List of supported media types
		/// </summary>
		public virtual MediaType SupportedMediaTypes
		{
			get {
				MediaType mt = MediaType.File | MediaType.Image | MediaType.Music | MediaType.Video | MediaType.Playlist;
				SLog("==> WelranoListMakerApp.SupportedMediaTypes.get: " + mt);
				return mt;	//All types
			}
		}

		/// <summary>
		/// Invoked by MCE when an item is added to the List
		/// </summary>
		/// <param name="item">item that was added</param>
		public virtual void ItemAdded(ListMakerItem item) {
			// Nothing is added to the used totals, so only removals change them.
			SLog("==> WelranoListMakerApp.ItemAdded");
		}

		/// <summary>
		/// The maximum duration of the media that can be added to the list
		/// </summary>
		public virtual TimeSpan TimeCapacity 
		{
			get {
				SLog("==> WelranoListMakerApp.TimeCapacity.get: " + _timeCap);
				return _timeCap;
			}
		}

		/// <summary>
		/// The amount of byterate that can be added to the list
		/// </summary>
		public virtual long ByteCapacity {
			get {
				SLog("==> WelranoListMakerApp.ByteCapacity.get: " + _byteCap);
				return _byteCap;
			}
		}


		#endregion

		#region  Extras
		
		public ulong GetFreeHDSpace()
		{
			long lpFreeBytesAvailable = 0L;
			long lpTotalNumberOfBytes = 0L;
			long lpTotalNumberOfFreeBytes = 0L;
			// Free space is measured on the drive of the process's current directory, not the
			// plug-in or disc path.
			string path = System.IO.Directory.GetCurrentDirectory();
			if (GetDiskFreeSpaceEx(path, ref lpFreeBytesAvailable, ref lpTotalNumberOfBytes, ref lpTotalNumberOfFreeBytes) )
				return (ulong) lpTotalNumberOfFreeBytes;
			else
				throw(new Exception ("Call to GetDiskFreeSpaceEx failed."));
		}


		#endregion

		#region ExceptionTranslationLayer

		/// <summary xml:space="preserve">
		/// OK, we are seeing *all* kinds of Exceptions returned from the
		/// CD Accelerator code; unfortunately, the MicrosoftMCE side only
		/// catches a few exception types, so we need to send the closest 
		/// one back and ignore the rest; we will just log the actual
		/// native exceptions here.... just let it throw...
		/// </summary>
		public ListMakerException MakeLMException (ExceptionType inExceptionType,
                                                    Exception inInnerException,
                                                    string inExceptionMessage )
		{
			// The caller's inner exception is discarded here, so every exception built below
			// carries only the message and no inner exception.
			inInnerException = null;	//  Needed cuz the shipping MCE code passes bad object types here
			ListMakerException lmEx = new ListMakerException (inExceptionMessage, inInnerException);
			bool bAlreadyCreated = false;
			// Low free space on the current directory's drive overrides the requested type: under
			// 1,000,000 free bytes the caller always gets NotEnoughDiskForStashListMakerException,
			// whatever was asked for.
			try {
				long lpFreeBytesAvailable = 0L;
				long lpTotalNumberOfBytes = 0L;
				long lpTotalNumberOfFreeBytes = 0L;
				string path = System.IO.Directory.GetCurrentDirectory();
				if ( GetDiskFreeSpaceEx (path, ref lpFreeBytesAvailable, ref lpTotalNumberOfBytes, ref lpTotalNumberOfFreeBytes) ) {
					SLogWithConsole ("==> WelranoListMakerApp.ProcessList:  GetDiskFreeSpaceEx() returned: " + lpTotalNumberOfFreeBytes + " free bytes in " + path);
					if ( lpTotalNumberOfFreeBytes < 1000000 ) {		// 1 Meg is a fair amount...
						SLogWithConsole ("==> WelranoListMakerApp.ProcessList: sending NotEnoughDiskForStashListMakerException to MCE");
						lmEx = new NotEnoughDiskForStashListMakerException(inExceptionMessage, inInnerException);
						bAlreadyCreated = true;
					}
				}
			} catch (Exception ex) {
				SLogWithConsole ("==> WelranoListMakerApp.ProcessList   caught exception: " + ex.ToString() + ": we were not able to get disc free space");
			}
			if (!bAlreadyCreated) {
				// eBaseLMException, and any value not listed, keeps the plain ListMakerException
				// built above.
				switch (inExceptionType) {
					case ExceptionType.eFileNotFoundException:
						lmEx = new FileNotFoundListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eDiscSpaceException:
						lmEx = new DiscSpaceListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eUserAbortException:
						lmEx = new UserAbortListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eInstallationException:
						lmEx = new InstallationListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eNotEnoughDiskForStashException:
						lmEx = new NotEnoughDiskForStashListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eNoDeviceException:
						lmEx = new NoDeviceListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eDeviceInUseException:
						lmEx = new DeviceInUseListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eNoMediaException:
						lmEx = new NoMediaListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eWrongMediaTypeException:
						lmEx = new WrongMediaTypeListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eFileCorruptException:
						lmEx = new FileCorruptListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eDRMNoRightsException:
						lmEx = new DRMNoRightsListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eFitToDiscException:
						lmEx = new FitToDiscListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eFileAlreadyExistsException:
						lmEx = new FileAlreadyExistsListMakerException (inExceptionMessage, inInnerException);
						break;
					case ExceptionType.eUnsupportedFileException:
						lmEx = new UnSupportedFileListMakerException (inExceptionMessage, inInnerException);
						break;
				}
			} //end if (!bAlreadyCreated..)
			return lmEx;
		}
		
		/// <summary>
		/// Logs the developer note, maps the type, writes the mapped exception to the event log,
		/// then always throws it; this method never returns normally.
		/// </summary>
		public void ThrowLMException (ExceptionType inExceptionType,
                                        Exception inInnerException,
                                        string inExceptionMessage,
										string inDevComment)
		{
			SLogWithConsole (inDevComment);
			ListMakerException lmEx = MakeLMException (inExceptionType, inInnerException, inExceptionMessage);
			SendToEventLog (lmEx);
			throw (lmEx);
		}

		#endregion

		#region Logging/Error Reporting

		public void SLogFileInit ()
		{
			try {
				string logFileName = _pluginPath + @"\" + WelranoListMakerApp.LOG_FILE_NAME;
				// Logging only starts if a log file is already present; when it is absent the
				// writer stays null and every SLog call becomes a no-op. An existing file is
				// deleted and recreated, so each run starts an empty log.
				if ( ! File.Exists (logFileName) ) {
                	_logFileWriter = null;
				} else {
					File.Delete (logFileName);
					_logFileWriter = File.CreateText (logFileName);
					_logFileWriter.WriteLine ("WelranoListMakerApp Log started at: " + DateTime.Now);
				}
			} catch (Exception e) {
				// ...Hmm... because we are disabling console output via boolflags, we
				// should send this to the event log...
				SendToEventLog (e);
			}
		}
       
		public void SLogFileClose ()
		{
			if(_logFileWriter == null)
				return;
			try {           
				_logFileWriter.Close ();
				_logFileWriter = null;
			} catch (Exception ) {
				//ignore
			}
		}
       
		/// <summary>
		/// Does nothing when the writer is null or the string is null; write errors are swallowed
		/// so logging can never break the caller.
		/// </summary>
		public void SLog (string inStr)
		{
			if (_logFileWriter != null)
			{
				if (inStr != null) {
					try {
						_logFileWriter.WriteLine (inStr);
						// Flushing after every line keeps the file current if the process dies.
						_logFileWriter.Flush(); //--need to flush so the log can be followed while testing
					} catch (Exception ) {
						//ignore
					}
				}
			}
		}

		/// <summary>
		/// Writes without a newline so the next SLog call finishes the same line, as in
		/// StatusIsRemaining.
		/// </summary>
		public void SLogFrag (string inStr)
		{
			if (_logFileWriter != null)
			{
				if (inStr != null) {
					try {
						_logFileWriter.Write (inStr);
						_logFileWriter.Flush ();
					} catch (Exception ) {
						//ignore
					}
				}
			}
		}

		public void SLogWithConsole (string inStr)
		{
			SLog (inStr);
			Console.WriteLine (inStr);
		}

		public void SLog (Exception inEx)
		{
			SLog ("Exception info: " + inEx.ToString() + ", Message: " + inEx.Message);
		}

		/// <summary xml:space="preserve">
		/// Send an Exception via SendToEventLog()
		/// </summary>
		protected void SendToEventLog (Exception inEx)
		{
			// Creating an event source needs rights the process may lack; any failure here only
			// reaches the file log and console.
			EventLog log = null;
			try {
				if ( !EventLog.SourceExists (EVENT_LOG_SOURCE) ) {
					EventLog.CreateEventSource (EVENT_LOG_SOURCE, "");
					Console.WriteLine ("CreatingEventSource");	// also, I'd like to know if this is happening too often
				}

				// OK, this is a little weird, but we have to set our source after we create it.
				// You might think that setting the source to a nonexistant one causes a prob- 
				// lem, but if you put the CreateEventSource() bit after the setting, it doesn't
				// work...
				log = new EventLog();
				log.Source = EVENT_LOG_SOURCE;
				StringBuilder sb = new StringBuilder (128);
				sb.Append ("Exception occurred: ");
				Exception e = inEx;
				// Walks the whole inner-exception chain, appending type and message for each
				// level; only the outermost stack trace is added.
				while (e != null) {
					sb.Append ("\nexcp'n type: ");
					sb.Append (e.GetType());
					sb.Append ("\n excp'n msg: ");
					sb.Append (e.Message);
					e = e.InnerException;
					if (e != null)
						sb.Append ("\nInner exception:");
				}
				if (inEx.StackTrace != null && inEx.StackTrace.Length > 0) {
					sb.Append("\nStackTrace\n");
					sb.Append(inEx.StackTrace);
				} else {
					sb.Append("\nNo stack trace available.");
				}

				log.WriteEntry(sb.ToString(),EventLogEntryType.Error);
				SLogWithConsole ("\nSent exception to EventLog: " + sb.ToString() + "\n");
			} catch (Exception ex) {
				SLogWithConsole ("Got exception: " + ex.ToString ());
			} finally {
				if (log != null)
					log.Dispose ();
			}
		}

		#endregion
	}
}
