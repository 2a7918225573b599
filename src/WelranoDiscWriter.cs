using System;
using System.Collections;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.AddIn;
using Microsoft.MediaCenter.AddIn.ListMaker;
using System.IO;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using System.Threading;
using SimpleBurnEngineManagedProxy;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;

namespace Welrano.MCE.PlugIn
{
    /// <summary>
    /// This class implements the two COM interfaces Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
    /// which the COM registration requires, along with Microsoft.MediaCenter.AddIn.DiscWriter.DiscWriter.
    /// </summary>
    public partial class WelranoDiscWriter : WelranoListMakerApp, Microsoft.MediaCenter.AddIn.DiscWriter.DiscWriter
    {
        private const string APP_NAME = "Symphony";
        private const string SBE_SERVER_NAME = "SBEServer";
        private BurnProgressHandler _burnProgressHandler = null;

        // For GetCORSystemDirectory
        [DllImport("mscoree.dll", EntryPoint="GetCORSystemDirectory")]
        private static extern int GetCORSystemDirectory( [MarshalAs( UnmanagedType.LPWStr)] StringBuilder pbuffer, 
                                                         int cchBuffer, 
                                                         ref int dwlength );
        // Helper function for getting .NET Framework installation directory
        private static string GetClrInstallationDirectory() 
        {
            // Allocate string buffer
            int bufferSize = 260;
            StringBuilder buffer = new StringBuilder( bufferSize );

            // Get .NET Framework installation directory
            GetCORSystemDirectory( buffer, bufferSize, ref bufferSize );
            return buffer.ToString();
        }	
        #region instance data
        private bool _vcd_enabled = false;
        private bool _forceDVDFormatOnCD = false;
        private DiscFormat _discFormat = DiscFormat.Unknown;
        private DiscBurner _discBurner = null;
        
        private BurnDevice _burnDevice = null;
        private uint _numWriteDevices = 0;	
        /// <summary>
        /// this is the collection of BurnDevices found by findBurnDevices() and pared down by 
        /// checkDevices().
        /// </summary>
        private System.Collections.ArrayList _usableDevicesWithMedia = null;
        private bool _discIsInvalid = false;
        /// <summary>
        /// When this flag is set, other things need to be locked out as DeviceManager Erase() will throw exceptions in some cases.
        /// </summary>
        private bool _eraseInProgress = false;
        private bool _eraseSuccessful = false;
        /// <summary>
        /// This is used to prevent a mid-burn recalculation of remaining capacity to -1 at the end of a burn, when the burner is
        /// in a cleanup state.
        /// </summary>
        private ulong _cachedByteCapacity = 0;

        /// <summary>
        /// This arraylist contains paths to files so we can report overwrite errors to Media Center early rather than
        /// allowing the file names to be modified by the WelranoBurn/Alchemy
        /// </summary>
        private System.Collections.ArrayList _listOfFilePathsFromList = null;
        /// <summary>
        /// Indicates that list processed though List.ProcessList() is in progress.
        /// </summary>
        private bool _processingList = false;

        private bool _ejectSupressedByFlagFile = false;
        private DeviceManager _deviceManager = null;
        //Keeps track of if we are able to create an mpeg video encoder.
        private bool _found_mpeg_video_encoder = false;
        #region DiscWriter specific
        /// <summary>
        /// Used to flag and prevent an infinite loop resulting from NotifyProperty("CurrentStatus")
        /// </summary>
        private bool _inItemAdded = false;
        private bool _FitToDisc = false;
        private bool _isSlideShow = false;
        private double _slideDuration = DEFAULT_SLIDE_DURATION;
        private bool _isDVDSlideshow = true;
        #endregion

        private bool _initializeDeviceManager = false;

        private const double DEFAULT_SLIDE_DURATION = 8.0;
        private const bool ALLOW_SLIDE_AUDIO_FITTING = false;
        private const double MINIMUM_SLIDE_DURATION = 1.2;
        private const double MAXIMUM_SLIDE_DURATION = 8.0;

        #endregion

        public WelranoDiscWriter()
        {
            SLog( "==> WelranoDiscWriter.Constructor" );
            SLog( "..>WelranoDiscWriter.Constructor   mode is Release");
            SLog( "==> WelranoDiscWriter.Constructor - complete" );
        }

        ~WelranoDiscWriter()
        {
            // The finalizer uninitializes only if Uninitialize has not already run;
            // base.Uninitialize sets that flag.
            if( false == _uninitializeCalled )
            {
                Uninitialize();
            }
        }

        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp.Initialize
        /// </summary>
        override public void Initialize( IDictionary dictAppInfo, 
                                         IDictionary dictEntryPointInfo )
        {
            base.Initialize( dictAppInfo, dictEntryPointInfo );

            // We used to shut down the server whenever media was not present, but the bug
            // associated with MCE crashing on detecting a CCC popup led us to not do this
            SLog("..>WelranoDiscWriter.Initialize   - Shutting down server if required");
            // Any server process left running is killed at start, so each session begins with a
            // fresh server.
            ShutDownSBEServer();
            SLog("..>WelranoDiscWriter.Initialize   - Done Checking if SBEServer.exe" + System.DateTime.Now);

            //In MCE 2005.beta3, workflow was to call WelranoDiscWriter.CanProceed w/ no media
            //then create a media when it's inserted.  Problem was, the deviceManager was throwing
            //an exception. We need to recreate the object when it is inserted.
            //This change wouldn't be necessary if CanProceed detected that media had changed
            //and reinitialize the DeviceManager, instead of just querying it. SCR #77586
            SLog("..>WelranoDiscWriter.Initialize   - flagging that DeviceManager needs to be intialized");
            _initializeDeviceManager = true;

            // A flag file in the plug-in folder suppresses ejecting the disc after processing.
            _ejectSupressedByFlagFile = File.Exists(_pluginPath + "\\dont.eject.on.completion");

            _ce = null;

            SLog("..>WelranoDiscWriter.Initialize   - Initialization complete");
        }
        
        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
        /// </summary>
        override public void Uninitialize()
        {
            // A worker thread that is still running is aborted before the devices and burner it
            // may use are disposed.
            if( null != _thread && _thread.IsAlive)
            {
                SLog("Aborting the WelranoListMakerApp._thread");
                _thread.Abort();
            }
            SLog("..>WelranoDiscWriter.Uninitialize   - begin");
            _burnProgressHandler = null;
            if( null != _burnDevice )
            {
                _burnDevice.Dispose();
            }
            _burnDevice = null;
            if( null != _discBurner )
            {
                #region Video and Slideshow
                // Video-format burners also need CloseProject before Dispose. A failure there is
                // logged and disposal still goes ahead.
                if( DiscFormat.VideoDVD == _discFormat ||
                    DiscFormat.VideoCD == _discFormat ||
                    DiscFormat.SVCD == _discFormat ||
                    DiscFormat.HDDVD == _discFormat )
                {
                    // Yet another explicit cleanup workaround for 
                    //SCR #76883 where WelranoBurnEngine.cs remains in memory. CloseProject()
                    //is a method on VideoAndSlideshowBurner added for just this purpose.
                    try
                    {
                        VideoAndSlideshowBurner vasBurner = _discBurner as VideoAndSlideshowBurner;
                        SLog("..>WelranoDiscWriter.Uninitialize   - CloseProject() is called");
                        vasBurner.CloseProject(); 
                    }
                    catch (System.Exception ex)
                    {
                        SLog("!!! ..>WelranoDiscWriter.Uninitialize   - CloseProject() is threw exeption");
                       //do nothing else
                    }   
                }
                #endregion
                _discBurner.Dispose();
                _discBurner = null;
            }

            if( null != _deviceManager )
            {
                _deviceManager.Dispose();
            }
            _deviceManager = null;

            // This call sets _uninitializeCalled to true
            base.Uninitialize();

            // We used to force the server to close any time media wasn't inserted, but we
            // stopped doing that because of the bug where CCC popup crashed eHome. The affect of this fix
            // is that, SBE.NET has a chance to close the SBEServer but, if that doesn't happen, 
            // ShutDownSBEServer (called below) will shut it down
            SLog("..>WelranoDiscWriter.Uninitialize   - Shutting down server if required");
            ShutDownSBEServer();
            SLog("..>WelranoDiscWriter.Uninitialize   - Done Checking if SBEServer.exe" + System.DateTime.Now);

            SLog("..>WelranoDiscWriter.Uninitialize   - end");
        }

        #region simple properties of the DiscWriter class
        public bool EraseInProgress
        {
            get
            {
                return _eraseInProgress;
            }
            set
            {
                _eraseInProgress = value;
            }
        }   // EraseInProgress property

        public bool EraseSuccessful
        {
            get
            {
                return _eraseSuccessful;
            }
            set
            {
                _eraseSuccessful = value;
            }
        }   // EraseSuccessful property
        #endregion   // simple properties of the DiscWriter class

        #region simple properties of the ListMakerApp class

        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
        /// CanProceed called (by MCE?) as a sanity check before proceeding to ProcessList()
        /// </summary>
        public override bool CanProceed
        {
            get
            {
                SLog("..>WelranoDiscWriter.CanProceed");

                // The DeviceManager is created here on first query, not in Initialize, so that it
                // sees media inserted after Initialize. The flag stays clear until the next
                // Initialize.
                if (_initializeDeviceManager)
                {
                    SLog("..>WelranoDiscWriter.CanProceed - initializing device manager");
                    _deviceManager = DeviceManager.GetDeviceManager();
                    _deviceManager.Initialize();

                    _initializeDeviceManager = false;
                }

                SLogFrag( "==> WelranoDiscWriter.CanProceed.get: " );

                // check for presence of flag file to override vcd disabled by default.
                //join the flag files from v8.0 and v8.1 in one
                //makefile. SCR #101979
                _forceDVDFormatOnCD = File.Exists(_pluginPath + "\\force.dvd.format.on.cd");
                if (_forceDVDFormatOnCD)
                {
                    _vcd_enabled = true;
                }

                // Per-job state is reset on each CanProceed, so the checks that follow and the
                // later burn start from Unknown format and empty usage.
                _discFormat = DiscFormat.Unknown;
                _isSlideShow = false;
                _slideDuration = DEFAULT_SLIDE_DURATION;
                _cancelRequested = false;
                _byteUsed = 0;
                _itemUsed = 0;
                _timeUsed = TimeSpan.Zero;
                _FitToDisc = false;

                System.Collections.ArrayList listOfFilePaths = _listOfFilePathsFromList;
                if( null != listOfFilePaths )
                {
                    listOfFilePaths.Clear();
                }

                bool foundDevice = FindUsableDevicesWithMedia();
                
                //BEGIN this code is to avoid any exception showing up in Windows Event Viewer
                VideoAndSlideshowBurner videoBurner = new VideoAndSlideshowBurner( VideoAndSlideshowBurner.DiscType.SVCD,
                    VideoAndSlideshowBurner.VideoStandard.NTSC );
                _found_mpeg_video_encoder = videoBurner.MPEGVideoEncoderPresent;
                videoBurner.Dispose();
                videoBurner = null;
                //END

                if( _numWriteDevices > 0 )
                {
                    if( foundDevice )
                    {
                        SLog("true");
                        _discIsInvalid = false;
                        return true;
                    }
                }

                if( 0 == _numWriteDevices )
                {
                    ThrowLMException( ExceptionType.eNoDeviceException,
                                          null,
                                         "Can Proceed found no devices",
                                         "" );
                    return false;
                }
                else
                {
                    ThrowLMException( ExceptionType.eNoMediaException,
                                          null,
                                         "CanProceed found no media",
                                         "" );
                    return false;
                }
            }
        }   // CanProceed property

        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
        /// </summary>
        public override void Launch( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce )
        {
            SLog("==> WelranoDiscWriter.Launch");

            base.Launch( lml, pce, ce );
        }   // Launch method
        #endregion   // simple properties of the ListMakerApp class

        /// <summary>
        /// Whenever this method is called, it maintains the contents of _listOfFilePathsFromList
        /// </summary>
        private void PreProcessListForDataJob()
        {
            if( null != _listOfFilePathsFromList )
            {
                _listOfFilePathsFromList.Clear();
            }
            else
            {
                _listOfFilePathsFromList = new System.Collections.ArrayList();
            }

            RemoveAllItems();
            foreach( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerItem item in _lml.Items )
            {
                AddItem( item );
            }
        }
        // PreProcessListForDataJob method

        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
        /// </summary>
        public override void ProcessList()
        {
            SLog("==> WelranoListMakerApp.ProcessList");

            // Note: MCE itself uses the returned exception to limit erase operations, which we 
            // can support now via the CanEraseBeforeRecord property.
            Microsoft.MediaCenter.AddIn.ListMaker.ListMakerException lme = null;
            _processingList = true;

            // Each time this is called inplace of CoInitialize, it ups the reference count
            // so ProcessList must call LocalCoUninitialize for each
            _discBurner.LocalCoInitialize();
            try
            {
                // Media and format are rechecked before burning, because the disc may have been
                // swapped since CanProceed.
                RecheckMediaAndFormat();
                try
                {
                    Burn();
                }
                catch( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerException lm_ex )
                {
                    // SCR #77058 require a recheck of media after burning fails for any reason
                    if( _burnDevice.MediaIsBlank == false )	_discIsInvalid = true;

                    SendToEventLog( lm_ex );
                    lme = lm_ex;
                }   // AssetAddException
            }
            catch( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerException lm_ex )
            {
                SendToEventLog( lm_ex );
                lme = lm_ex;
            }
            catch( System.Exception ex )
            {
                // SCR #77058 require a recheck of media after burning fails for any reason
                if ( _burnDevice.MediaIsBlank == false)
                    _discIsInvalid = true;

                SLogWithConsole("==> WelranoListMakerApp.ProcessList   caught exception: "+ex.ToString()+", re-throwing as a ListMakerException");
                lme = this.MakeLMException( ExceptionType.eBaseLMException, ex, ex.Message );
                SendToEventLog( lme );
            }
            finally
            {
                SLogWithConsole( "..> WelranoDiscWriter.ProcessList complete   progress indicator was: "+
                    this.ProgressPercentage+" setting to 1.0" );
                // the progressCompleted event is still not actually stopping the progress indicator from doing the progress pop up
                this.ProgressPercentage = 1.0f;

                _processingList = false;

                // The device is unlocked and, unless the flag file suppresses it, ejected here.
                // Burn disables the burner's own eject so that this happens after cleanup.
                _burnDevice.Lock( false );
                if( false == _ejectSupressedByFlagFile )
                {
                    _burnDevice.Eject();
                }

                _discBurner.EjectOnCompletion = true;


                #region Burn Cleanup
                try
                {
                    if( DiscFormat.VideoDVD == _discFormat ||
                        DiscFormat.VideoCD == _discFormat ||
                        DiscFormat.SVCD == _discFormat ||
                        DiscFormat.HDDVD == _discFormat )
                    {
                        VideoAndSlideshowBurner vasBurner = _discBurner as VideoAndSlideshowBurner;
                        SLog("..>WelranoDiscWriter.ProcessList   - CleanupProject() is called");
                        vasBurner.CleanupProject();
                    }
                }   // try
                catch (System.Exception ex)
                {
                    SLog("!!! ..>WelranoDiscWriter.ProcessList   - CleanupProject() is threw exeption");
                    //do nothing else
                }
                #endregion  //Burn Cleanup

                _discBurner.LocalCoUninitialize();

                // The completion handler always fires, carrying null on success or the captured
                // exception on failure.
                if( null != _ce )
                {
                    CompletionEventArgs cea = new CompletionEventArgs( lme );
                    _ce( this, cea );
                }
            }
        }   // ProcessList method


        /// <summary>
        /// Burn performs the final operations required to write the previously specified list of items
        /// onto the optical disc.
        /// @throw ListMakerException 
        /// </summary>
        public override void Burn()
        {
            SLog( "==> WelranoDiscWriter.Burn" );
            _cancelRequested = false;

            // Progress scale grows with the job size: 100 plus 100 for every 1.0737418e+9 bytes
            // (one GiB) already used. For example, 0 bytes gives 100 and 2 GiB gives 300. The
            // integer cast truncates, so 0.5 GiB gives 150.
            int _progressCoefficient = 100 + (int)(100.0f * ((float)_byteUsed / (float)1.0737418e+9));
            SLog( "..> WelranoDiscWriter.Burn\t_progressCoefficient: " + _progressCoefficient );

            #region handle the higher-level formats specifically
            if( DiscFormat.VideoDVD == _discFormat ||
                DiscFormat.VideoCD == _discFormat ||
                DiscFormat.SVCD == _discFormat ||
                DiscFormat.HDDVD == _discFormat )
            {
                SLog("..> WelranoDiscWriter.Burn\t_discFormat: " + ( DiscFormat.VideoDVD == _discFormat ? "VideoDVD" : "VideoCD" ) );
                VideoAndSlideshowBurner videoBurner = _discBurner as VideoAndSlideshowBurner;
                videoBurner.PreferredChapterPoints = 600.0;
                videoBurner.ApplicationType = VideoAndSlideshowBurner.AuthorScriptAppType.ASType_MediaCenter;

                string styleSetName = APP_NAME;
                //PAL is not actually handled at the moment, and always returns NTSC, hence the code
                //that follows this declaration
                VideoAndSlideshowBurner.VideoStandard videoStandard = VideoAndSlideshowBurner.GetCurrentLocaleVideoStandard();
                string		verboseVideoStandard = ( VideoAndSlideshowBurner.VideoStandard.NTSC == videoStandard ? "NTSC" : "PAL" );
                //_stylesLocation is the path up to but not including "NTSC" or "PAL"
                //AddIn.config specifies that we should look in (PluginPath)\Media for this, but our PAL
                //code does not function (actually this needs to be verified for current code)
                string		stylesetPath = _stylesLocation + verboseVideoStandard + "\\" 
                    + APP_NAME + "\\" + styleSetName + ".dvd";

                string styleName = APP_NAME;

                SLog("..> WelranoDiscWriter.Burn    setting styleset: " + 
                    styleSetName + ", stylename: " + styleName + 
                    ", _stylesLocation: " + _stylesLocation );
                if( false == File.Exists( stylesetPath ) )
                {
                    ThrowLMException( ExceptionType.eInstallationException,
                                                              null,
                                                              stylesetPath, "" );
                }				
                try
                {
                    videoBurner.LoadStylesets( _stylesLocation );
                    videoBurner.SetStyle( styleSetName, styleName );
                }
                catch( System.Exception ex )
                {
                    ThrowLMException( ExceptionType.eInstallationException,
                                                                  ex,
                                                                  stylesetPath,
                                                                  "..> WelranoDiscWriter.Burn    exception loading styleset: "+ex.Message );
                }

                // The burner is emptied and refilled from the list in list order, so the disc
                // order matches the host list rather than the order items were added in.
                if( this.OrderIsImportant ) // NOTE this is always true in the current discwriter - filtering may want this to be false
                {
                    SLog( "..> WelranoDiscWriter.Burn   order was important, so re-adding items." );
                    this.RemoveAllItems();
                    foreach( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerItem item in _lml.Items )
                    {
                        this.AddItem( item );
                    }
                }

                string discLabel = "[Unknown]";
                if( 0 < _lml.ListTitle.Length )
                {
                    discLabel = _lml.ListTitle;
                }
                videoBurner.DiscName = discLabel;
                //SVCD tries once more on the SimpleBurnEngine side if the title doesn't fit into the stricter stylemenu requirement
                string resizedDiscLabel = discLabel.ToUpper();
                // The menu title is upper-cased and cut to 16 characters; for example, "Summer
                // Holiday Photos" becomes "SUMMER HOLIDAY P". The disc name keeps the full title.
                videoBurner.StyleMenuTitle = resizedDiscLabel.Length > 16 ? resizedDiscLabel.Substring( 0, 16 ) : resizedDiscLabel;

                if( _isSlideShow )
                {
                    videoBurner.SlideshowTitle = discLabel;
                    _slideDuration = DEFAULT_SLIDE_DURATION;
                    videoBurner.FitSlidesToAudio = ALLOW_SLIDE_AUDIO_FITTING;
                    videoBurner.LoopSlideAudio = true;
                }

                _burnProgressHandler = new BurnProgressHandler( this, BurnProgressHandler.etBurnType.VideoAndSlideshowCDDVD, _progressCoefficient );
                videoBurner.SetBurnProgressHandler( _burnProgressHandler );
                videoBurner.EjectOnCompletion = false;

                _burnDevice.Lock( true );
                SLog( "..> WelranoDiscWriter.Burn   calling burner.BeginBurn() for disc titled " + videoBurner.DiscName );
                videoBurner.BeginBurn();

                // fire a message on every pass, progress on every sixth pass
                int progInterval = 5;
                int progCounter = progInterval;

                while( true )
                {
                    videoBurner.AutoFireMessage();
                    if( 0 == progCounter-- )
                    {
                        progCounter = progInterval;
                        videoBurner.AutoFireProgress();
                    }

                    bool is_complete = videoBurner.IsBurnComplete();
                    if( is_complete )
                    {
                        // Completion is polled, and errors surface only after the burner reports
                        // that it has finished.
                        if( _burnProgressHandler.GetErrorOccurred() )
                        {
                            #region error messages
                            int exNum = _burnProgressHandler.GetBurnStateIDNumber();

                            string msg = "WelranoDiscWriter.Burn error occured. handler.GetBurnStateIDNumber(): "
                                + exNum + ", text: '"+
                                _burnProgressHandler.GetErrorText();

                            // Unsupported files are reported with their own exception type.
                            if( 11 == exNum )
                            {
                                ThrowLMException( ExceptionType.eUnsupportedFileException,
                                                                          null,
                                                                         _burnProgressHandler.GetErrorText(),
                                                                         "..> " + msg + ". throwing ListMakerException" );
                            }
                            else
                            {
                                ThrowLMException( ExceptionType.eBaseLMException,
                                                                          null,
                                                                         _burnProgressHandler.GetErrorText(),
                                                                         "..> " + msg + ". throwing ListMakerException" );
                            }
                            #endregion
                        }
                        return;
                    }
                    Thread.Sleep( 400 );
                }
            }   // higher-level formats
                #endregion   // higher-level formats
                #region AUDIO CD
            else if( DiscFormat.AudioCD == _discFormat )
            {
                SLog("..> WelranoDiscWriter.Burn _discFormat: AudioCD");
                AudioCDBurner cdDARBurner = _discBurner as AudioCDBurner;

                string discLabel = "[Unknown]";
                if( 0 < _lml.ListTitle.Length )
                {
                    discLabel = _lml.ListTitle;
                }
                if( this.OrderIsImportant ) // NOTE this is always true in the current discwriter - filtering may want this to be false
                {
                    SLog( "..> WelranoDiscWriter.Burn   order was important, so re-adding items." );
                    this.RemoveAllItems();
                    foreach( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerItem item in _lml.Items )
                    {
                        this.AddItem( item );
                    }
                }
                cdDARBurner.DiscName = discLabel;
                _burnProgressHandler = new BurnProgressHandler( this, BurnProgressHandler.etBurnType.AudioCD, _progressCoefficient );
                cdDARBurner.SetBurnProgressHandler( _burnProgressHandler );
                cdDARBurner.EjectOnCompletion = false;

                SLog( "..> WelranoDiscWriter.Burn   calling burner.BeginBurn() for disc titled " + cdDARBurner.DiscName );
                cdDARBurner.BeginBurn();

                // fire a message on every pass, progress on every sixth pass
                int progCounter = 5;
                int progInterval = progCounter;
                while( true )
                {
                    cdDARBurner.AutoFireMessage();
                    if( 0 == progCounter-- )
                    {
                        progCounter = progInterval;
                        cdDARBurner.AutoFireProgress();
                    }

                    bool is_complete = cdDARBurner.IsBurnComplete();
                    if( is_complete )
                    {
                        if( _burnProgressHandler.GetErrorOccurred() )
                        {
                            string msg = "WelranoDiscWriter.Burn failed -" + _burnProgressHandler.GetErrorText();
                            ThrowLMException( ExceptionType.eBaseLMException,
                                                                      null,
                                                                     msg,
                                                                     msg + "- throwing ListMakerException" );
                        }
                        return;
                    }
                    Thread.Sleep( 400 );
                }
            }
                #endregion
                #region DATA
            else if( DiscFormat.DataCD == _discFormat ||
                     DiscFormat.DataDVD == _discFormat )
            {
                SLog("..> WelranoDiscWriter.Burn _discFormat: " + ( DiscFormat.DataCD == _discFormat ? "DataCD" : "DataDVD" ) );

                // Data jobs always rebuild the burner contents and the duplicate-path list from
                // the host list before burning.
                PreProcessListForDataJob();

                DataBurner dataCDBurner = _discBurner as DataBurner;
                // Append is set, so data is added to the existing disc contents.
                dataCDBurner.Append = true;

                string discLabel = "[Unknown]";
                if( 0 < _lml.ListTitle.Length )
                {
                    discLabel = _lml.ListTitle;
                }
                dataCDBurner.DiscName = discLabel;
                _burnProgressHandler = new BurnProgressHandler( this, BurnProgressHandler.etBurnType.DataCDDVD, _progressCoefficient );
                dataCDBurner.SetBurnProgressHandler( _burnProgressHandler );
                dataCDBurner.EjectOnCompletion = false;

                SLog( "..> WelranoDiscWriter.Burn   calling burner.BeginBurn() for disc titled " + dataCDBurner.DiscName );
                dataCDBurner.BeginBurn();

                // fire a message on every pass, progress on every sixth pass
                int progCounter = 5;
                int progInterval = progCounter;
                while( true )
                {
                    dataCDBurner.AutoFireMessage();
                    if( 0 == progCounter-- )
                    {
                        progCounter = progInterval;
                        dataCDBurner.AutoFireProgress();
                    }

                    bool is_complete = dataCDBurner.IsBurnComplete();
                    if( is_complete )
                    {
                        if( _burnProgressHandler.GetErrorOccurred() )
                        {
                            string msg = "WelranoDiscWriter.Burn failed -" + _burnProgressHandler.GetErrorText();
                            ThrowLMException( ExceptionType.eBaseLMException,
                                                                      null,
                                                                     msg,
                                                                     msg + "- throwing ListMakerException" );
                        }
                        return;
                    }
                    Thread.Sleep( 400 );
                }
            }
                #endregion
                #region Unknown format type
            else
            {
                string msg = "Burn(): unsupported format (" + _discFormat + ")";
                ThrowLMException( ExceptionType.eBaseLMException,
                                                          null,
                                                         msg,
                                                         "..>WelranoDiscWriter.Burn   failed: '" + msg + "', throwing ListMakerException" );

            }
            #endregion
        }   // Burn() method

        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
        /// About Cancel on the ListMakerApp
        /// This will only be called in response to a request to 
        /// cancel the operation in which the substrate would 
        /// be invalid. ProcessList will be waiting to be notified.
        /// </summary>
        public override void Cancel()
        {
            // A second Cancel is ignored, so CancelBurn and the unlock run once per job. The flag
            // is reset by CanProceed, Burn and Erase.
            if( true == _cancelRequested )
            {
                return;
            }

            SLog("==>WelranoDiscWriter.Cancel()");
            _cancelRequested = true;

            if( null != _discBurner )
            {
                _discBurner.CancelBurn();
            }
            if( null != _burnDevice )
            {
                _burnDevice.Lock( false );
            }
        }

        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
        /// </summary>
        public override float ProgressPercentage
        {
            get
            {
                // After a cancel, progress reads as zero even though the stored value is kept.
                if( true == _cancelRequested )
                {
                    return 0.0f;
                }
                return _progressPercentage;
            }
            set
            {
                _progressPercentage = value;
                OnProgressUpdate(null, null);
            }
        }
        public DiscFormat SupportedFormat
        {
            get
            {
                SLog( "==> WelranoDiscWriter.SupportedFormat.get" );
                DiscFormat formats = DiscFormat.Unknown;
                // This iterates _usableDevicesWithMedia, which is null until
                // FindUsableDevicesWithMedia has run once, as it does in CanProceed.
                foreach( BurnDevice bd in _usableDevicesWithMedia )
                {
                    BurnDevice.Type bdMediaType = bd.MediaType;
                    bool erasableMedia = false;
                    // Blank media leaves erasableMedia false; written media that is erasable or still
                    // writable (a rewritable disc) sets it true, which limits it to data formats.
                    // Media with none of the three flags is skipped.
                    if( true == bd.MediaIsBlank )
                    {
                        erasableMedia = false;
                    }
                    else if( true == bd.MediaIsErasable || true == bd.MediaIsWritable )
                    {
                        erasableMedia = true;
                    }
                    else
                    {	// there is media but it isn't erasable, blank, or writable - unknown what its capabilities are.
                        continue;
                    }
                    #region Storage type is DVD
                    if( bdMediaType == BurnDevice.Type.DVD_ROM ||
                        bdMediaType == BurnDevice.Type.DVD_R_DL ||
                        bdMediaType == BurnDevice.Type.DVD_R ||
                        bdMediaType == BurnDevice.Type.DVD_RW ||
                        bdMediaType == BurnDevice.Type.DVD_PLUS_RW ||
                        bdMediaType == BurnDevice.Type.DVD_PLUS_R )
                    {
                        // only add format types we are certain the media supports
                        // MCE will allow formatting of media that doesn't actually support
                        // that format.
                        // _found_mpeg_video_encoder may not be set yet
                        if( true == erasableMedia || false == _found_mpeg_video_encoder || 
                            bdMediaType == BurnDevice.Type.DVD_ROM )	// trying to fix DVDROM problem
                        {                 
                            formats |= (DiscFormat.DataDVD);
                        }
                        else
                        {
                            formats |= (DiscFormat.DataDVD | DiscFormat.VideoDVD | DiscFormat.HDDVD );
                        }
                    }
                        #endregion
                        #region Storage type is CD
                    else if( bdMediaType == BurnDevice.Type.CD_ROM ||
                             bdMediaType == BurnDevice.Type.CD_R ||
                             bdMediaType == BurnDevice.Type.CD_RW )
                    {
                        // CD formats are ORed in, so CD devices accumulate. VideoCD and SVCD
                        // appear only when both the flag file and an MPEG-1-capable encoder are
                        // present.
                        if( true == erasableMedia )
                        {
                            // if media is erasable, it could
                            // be only a datajob and not accessable for reading by other players
                            formats |= (DiscFormat.DataCD);
                        }
                        else
                        {
                            // _vcd_enabled   - has flag file been set to enable VCD burning
                            // _found_mpeg_video_encoder  - has this version of the WelranoBurnEngine.NET.dll
                            //    	found a command line encoder that will successfully encode MPEG-1, the 
                            //		required format for for VCDs
                            if( _vcd_enabled && _found_mpeg_video_encoder )
                            {
                                formats |= (DiscFormat.DataCD | DiscFormat.AudioCD | DiscFormat.VideoCD | DiscFormat.SVCD);
                            }
                            else
                            {
                                formats |= (DiscFormat.DataCD | DiscFormat.AudioCD );
                            }
                        }
                    }
                        #endregion
                }
                SLog("..> WelranoDiscWriter.SupportedFormat  returning: " + formats );
                return formats;
            }
        }	// SupportedFormat property

        /// <summary>
        /// This sets the BurnDevice.DesiredMediaType property to the correct type for DVD or CD or recognizes
        /// Blank media.
        /// @throw ListMakerException
        /// </summary>
        public void RecheckMediaAndFormat()
        {
            SLog("==> WelranoDiscWriter.RecheckMediaAndFormat");

            BurnDevice.Type mt = _burnDevice.MediaType;
            bool formatInvalidForMedia = true;
            bool noMedia = false;
            // The media type is reread from the device and the selected format is checked against
            // it. CD_ROM and any other type fall to the default case and count as missing media.
            switch( _burnDevice.MediaType )
            {
                case BurnDevice.Type.DVD_ROM:
                case BurnDevice.Type.DVD_R:
                case BurnDevice.Type.DVD_RW:
                case BurnDevice.Type.DVD_PLUS_RW:
                case BurnDevice.Type.DVD_PLUS_R:
                    if( _discFormat == DiscFormat.VideoDVD ||
                        _discFormat == DiscFormat.SVCD ||
                        _discFormat == DiscFormat.HDDVD ||
                        _discFormat == DiscFormat.DataDVD )
                    {
                        formatInvalidForMedia = false;
                    }
                    break;

                case BurnDevice.Type.CD_R:
                case BurnDevice.Type.CD_RW:
                    if( _discFormat == DiscFormat.AudioCD ||
                        _discFormat == DiscFormat.VideoCD ||
                        _discFormat == DiscFormat.SVCD ||
                        _discFormat == DiscFormat.HDDVD ||
                        _discFormat == DiscFormat.DataCD )
                    {
                        formatInvalidForMedia = false;
                    }
                    break;

                default:
                    noMedia = true;
                    break;
            }
            string bdName = _burnDevice.Name;
            if( noMedia )
            {
                string msg = "Media missing in " + bdName;
                ThrowLMException( ExceptionType.eNoMediaException,
                                                          null,
                         										  msg,
                         										  "..> WelranoDiscWriter.RecheckMediaAndFormat.set:    error: '" + msg + "', throwing NoMediaListMakerException" 
                         										);
            }
            else if ( formatInvalidForMedia )
            {
                string msg = "Media changed in " + bdName;
                ThrowLMException( ExceptionType.eWrongMediaTypeException,
                             										  null,          					 										
             										  msg,
             										  "..> WelranoDiscWriter.RecheckMediaAndFormat.set:    error: '" + msg + "', throwing WrongMediaTypeException" 
             										  );
            }
            // turning off check as MCE 2005 FormatDiscDialog seems 
            // to mishandle the blank media
            bool erasableMedia = _burnDevice.MediaIsBlank;
            if (erasableMedia == false)				
            {
                if (  _discFormat == DiscFormat.DataDVD ||
                    _discFormat == DiscFormat.DataCD )
                {
                    erasableMedia = _burnDevice.MediaIsWritable;
                }
            }
            // Can't reset the format, but we can set desiredMediaType to something,
            // so it may be able to test any job type.
            if( erasableMedia == false )
            {
                string msg = "Media not blank, not erasable "+bdName;
                ThrowLMException( ExceptionType.eWrongMediaTypeException,
                                         										  null,          					 										
             										  msg,
             										  "..> WelranoDiscWriter.RecheckMediaAndFormat.set:    error: '" + msg + "', throwing WrongMediaTypeException" 
             										  );
            }
        }	// RecheckMediaAndFormat

        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
        /// </summary>
        public DiscFormat SelectedFormat
        {
            get
            {
                SLog("==> WelranoDiscWriter.SelectedFormat.get: " + _discFormat );
                return _discFormat;
            }
            set
            {
                SLog("==> WelranoDiscWriter.SelectedFormat.set: " + value );
                _discFormat = value;
                if( null != _discBurner )
                {
                    _discBurner.Dispose();
                }
                VideoAndSlideshowBurner.VideoStandard videoStandard = VideoAndSlideshowBurner.GetCurrentLocaleVideoStandard();
                switch( _discFormat )
                {
                    case DiscFormat.VideoDVD :
                        _discBurner = new VideoAndSlideshowBurner( VideoAndSlideshowBurner.DiscType.DVD, videoStandard );
                        break;
                    case DiscFormat.VideoCD :
                        _discBurner = new VideoAndSlideshowBurner( VideoAndSlideshowBurner.DiscType.VCD, videoStandard );
                        break;
                    case DiscFormat.SVCD :
                        _discBurner = new VideoAndSlideshowBurner( VideoAndSlideshowBurner.DiscType.SVCD, videoStandard );
                        break;
                    case DiscFormat.HDDVD :
                        _discBurner = new VideoAndSlideshowBurner( VideoAndSlideshowBurner.DiscType.HDDVD, videoStandard );
                        break;
                    case DiscFormat.AudioCD :
                        _discBurner = new AudioCDBurner();
                        break;
                    default :	// DataCD, DataDVD
                        _discBurner = new DataBurner();
                        break;
                }
                // SelectedDrive is unsupported, so the burner writes to the drive CanProceed found.
                _discBurner.Device = _burnDevice;
                // See PreferredStatusFormat: SVCD and HDDVD are counted in items.
                _itemCap = ( DiscFormat.SVCD == _discFormat || DiscFormat.HDDVD == _discFormat ) ? 240 : 0;
                // Reading ByteCapacity stores the disc's capacity in _byteCap before items arrive.
                SLog("..> WelranoDiscWriter.SelectedFormat.set   byte capacity: " + ByteCapacity );
            }
        }

        public bool FitToDisc
        {
            get
            {
                return _FitToDisc;
            }
            set
            {	// actually this is the DVD and SVCD remux setting same as in MCE 2004.
                VideoAndSlideshowBurner vasBurner = _discBurner as VideoAndSlideshowBurner;
                // This casts to the video burner, so setting it with a non-video burner fails
                // because vasBurner is null.
                vasBurner.FitToDisc = _FitToDisc = value;
                SLog("==> WelranoDiscWriter.FitToDisc.set: " + vasBurner.FitToDisc );
            }
        }
        public bool SupportsFitToDisc
        {
            get
            {
                VideoAndSlideshowBurner vasBurner = _discBurner as VideoAndSlideshowBurner;
                bool supportsFit = (vasBurner != null);
                SLogFrag("==> WelranoDiscWriter.SupportsFitToDisc.get: ");
                SLog(supportsFit ? "true" : "false" );
                return supportsFit;
            }
        }
        private void dumpItem( ListMakerItem item )
        {
            SLog( "Logging Item:" );
            SLog( "  Title=" + item.Title );
            SLog( "  Filename=" + item.Filename );
            SLog( "  ByteSize=" + item.ByteSize );
            SLog( "  MediaType=" + item.MediaType );
            SLog( "  Duration=" + item.Duration );
            SLog( "  Name=" + item.Name );
            SLog( "  ChildCount=" + item.ChildCount );
        }
        #region IDiscWriter (S.MCE.PlugIn.ListMakerApp) methods
        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
        /// </summary>
        /// <param name="item"></param>
        public override void ItemAdded( ListMakerItem item )
        {
            SLog("==> WelranoDiscWriter.ItemAdded:   Enter");
            if ( true == _inItemAdded )
            {
                // if this happens, it means that add item was called long before the first was finished
                // and there is likely a threading issue in the host
                SLog("==> WelranoDiscWriter.ItemAdded:   Re-entered");
            }
            try
            {
                _inItemAdded = true;
                SLog("==> WelranoDiscWriter.ItemAdded:   calling AddItem");
                this.AddItem( item );
                SLog("==> WelranoDiscWriter.ItemAdded:   AddItem returned");
            }
            finally
            {
                _inItemAdded = false;
                SLog("==> WelranoDiscWriter.ItemAdded:   Exit");
            }
        }	// ItemAdded
        #endregion  // IDiscWriter methods

        public MediaType DetermineAssetType( string path )
        {
            // common code
            DirectoryInfo dirInfo = new DirectoryInfo( path );
            // A directory path is classed as Data whatever its name.
            if( 0 != (dirInfo.Attributes & FileAttributes.Directory ) )	// a bitmask
            {
                return MediaType.Data;
            }
            // file common code
            MediaType valueToReturn = MediaType.Unknown;

            FileInfo fileInfo = new FileInfo( path );
            // Matching is case-insensitive because the extension is upper-cased. A file with no
            // extension falls to the default case.
            string extensionFound = fileInfo.Extension.ToUpper();

            // defer to having an extension
            switch( extensionFound )
            {
                case ".JPG"	:	// currently fall through
                case ".JPEG"	:
                case ".TIF"		:
                case ".TIFF"	:
                case ".BMP"		:
                case ".GIF"		:
                case ".PNG"		:
                case ".TGA"		:
                case ".PICT"	:
                    valueToReturn = MediaType.Picture;
                    break;
                case ".MPG"		:
                case ".MPE"		:
                case ".MPEG"	:
                case ".AVI"		:
                case ".WMV"		:
                case ".M1V"		:
                case ".M2V"		:
                case ".QT"		:
                    valueToReturn = MediaType.Video;
                    break;
                case ".WAV"		:
                case ".WMA"		: 
                case ".MP3"		:
                    valueToReturn = MediaType.Audio;
                    break;
                case ".DVR-MS" :  // MCE DVRMS is transcoded to M2V/WAV, so this will never be seen by the MP in practice
                    valueToReturn = MediaType.Package;
                    break;
                // Unknown extensions throw, so valueToReturn is returned as Unknown only if
                // ThrowLMException returns without throwing.
                default :
                    string msg = "DetermineAssetType got unknown asset type: "+
                        extensionFound+", throwing UnSupportedFileListMakerException";
                    ThrowLMException( ExceptionType.eUnsupportedFileException, 
                                                              null, 
                                                             msg,
                                                             msg );
                    break;
            }
            return valueToReturn;
        }	// DetermineAssetType method
        /// <summary>
        /// Used to verify data jobs don't overwrite a file
        /// MCE and Alchemy silently overwrite a file if add two with the same name
        /// </summary>
        /// <param name="filePathOnDisc"></param>
        private bool FileAlreadyInList( string filePathOnDisc )
        {
            if( null == _listOfFilePathsFromList )
            {
                return false;
            }
            if( _listOfFilePathsFromList.IndexOf( filePathOnDisc ) < 0 )
            {
                return false;
            }
            return true;
        }

        private void AddDataItem( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerItem item,
            string parentDirPrefix )
        {
            SLog("==> WelranoDiscWriter.AddDataItem: "+item.Filename );
            DataBurner dataBurner = _discBurner as DataBurner;
            DataBurner.FileInfo fileInfo = new DataBurner.FileInfo();
            string resultantFilePath;
            // A non-empty prefix means the item is a child of a folder item. It keeps its source
            // file but is placed under the folder path on the disc.
            if( 0 < parentDirPrefix.Length )
            {
                fileInfo.SourcePath = item.Filename;
                fileInfo.Path = Path.Combine( parentDirPrefix, Path.GetFileName( item.Filename ) );
                resultantFilePath = _burnDevice.Name + ":\\" + fileInfo.Path;
            }
            else
            {
                fileInfo.Path = item.Filename;
                // NOTE file must be standard 8:3 name
                resultantFilePath = _burnDevice.Name + ":\\" + Path.GetFileName( fileInfo.Path );
            }

            // Duplicate destination paths are rejected only while ProcessList is running. Outside
            // of that, an item with the same name is accepted.
            if( _processingList ) // MCE won't allow this, but Alchemy will overwrite the file with the subsequently named file
            {
                if( System.IO.File.Exists( resultantFilePath ) || FileAlreadyInList( resultantFilePath ) )
                {
                    string msg = "Duplicate destination file path " + resultantFilePath + " rejected";
                    ThrowLMException( ExceptionType.eFileAlreadyExistsException,
                                                                 null,
                                                                msg,
                                                                "..> WelranoDiscWriter.AddDataItem   error: '" + msg + "', removing file, throwing FileAlreadyExistsListMakerException" );
                }
            }
            // The path is recorded before AddFile. If the capacity check then throws, the path
            // stays in the list until the next PreProcessListForDataJob clears it.
            if( null != _listOfFilePathsFromList )
            {
                _listOfFilePathsFromList.Add( resultantFilePath );
            }

            dataBurner.AddFile( fileInfo );
            // The file is added first and only then checked against _byteCap, the value last
            // computed by ByteCapacity. If the estimate exceeds it, the file is removed again
            // before throwing, so the burner never keeps an item that overflows.
            if ( dataBurner.EstimatedByteSize > (ulong)_byteCap )
            {
                dataBurner.RemoveFile(item.Filename);
                string msg = "Adding " + item.Name + " would exceed disc capacity";
                ThrowLMException( ExceptionType.eDiscSpaceException,
                                         										  null,            												
             										  msg,
             										  "..> WelranoDiscWriter.AddDataItem   error: '" + msg + "', removing file, throwing DiscSpaceListMakerException" 
             										  );
            }
            // _byteUsed is replaced by the burner's running estimate rather than incremented, so
            // it always reflects the whole data set.
            _byteUsed = (long)dataBurner.EstimatedByteSize;
        }   // AddDataItem method

        private void AddVideoItem( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerItem item )
        {
            SLog("==> WelranoDiscWriter.AddVideoItem: "+item.Filename );
            VideoAndSlideshowBurner vasBurner = _discBurner as VideoAndSlideshowBurner;
            switch( DetermineAssetType( item.Filename ) )
            {
                case MediaType.Picture :
                    // A picture makes the disc a slideshow, each slide shown for _slideDuration seconds.
                    _isSlideShow = true;
                    vasBurner.AddSlide( item.Filename, _slideDuration );
                    _timeUsed += TimeSpan.FromSeconds( _slideDuration );
                    break;
                case MediaType.Audio :
                    vasBurner.AddSlideshowAudio( item.Filename );
                    break;
                default :	// Video and Package
                    vasBurner.AddTitle( item.Filename, MakeMovieTitle( item.Title ) );
                    _timeUsed += item.Duration;
                    break;
            }
            _byteUsed = (long)vasBurner.EstimatedByteSize;
        }   // AddVideoItem method

        private void AddRedBookAudioItem( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerItem item )
        {
            SLog("==> WelranoDiscWriter.AddRedBookAudioItem: "+item.Filename );
            AudioCDBurner cdDARBurner = _discBurner as AudioCDBurner;
            cdDARBurner.AddTrack( item.Filename );
            // As in AddDataItem, a track that overflows the disc is taken out again before throwing.
            if ( cdDARBurner.EstimatedByteSize > (ulong)_byteCap )
            {
                cdDARBurner.RemoveTrack( item.Filename );
                string msg = "Adding " + item.Name + " would exceed disc capacity";
                ThrowLMException( ExceptionType.eDiscSpaceException,
                                  null,
                                  msg,
                                  "..> WelranoDiscWriter.AddRedBookAudioItem   error: '" + msg + "', removing track, throwing DiscSpaceListMakerException" );
            }
            _timeUsed += item.Duration;
            _byteUsed = (long)cdDARBurner.EstimatedByteSize;
        }   // AddRedBookAudioItem method

        private void AddItem( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerItem item )
        {
            AddItem( item, string.Empty );
        }
        private void AddItem( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerItem item, string parentDirPrefix )
        {
            string dirPrefix = parentDirPrefix;
            SLog("==> WelranoDiscWriter.AddItem: "+item.Filename );
            dumpItem( item );
            if(item.Filename != null && item.Filename.Length > 0)
            {
                // Files on shared network volumes are refused as unsupported before any other
                // processing.
                bool bIsNetworkPath = DeviceManager.GetDeviceManager().IsOnSharedVolume(item.Filename);
                if(bIsNetworkPath)
                {
                    ThrowLMException( ExceptionType.eUnsupportedFileException,
                        null,            												
                        item.Filename,
                        "!!>AddItem found file added is on a network drive"
                        );
                }
            }
            ListMakerItemCollection childItems = item.ChildItems;
            // Folder items recurse into their children first, each child getting this item's name
            // appended to the prefix. The folder's own file, if it has one, is then added with the
            // original parent prefix.
            if( 0 < item.ChildCount )
            {
                dirPrefix = parentDirPrefix + item.Name + "\\";
                SLogWithConsole( "..> WelranoDiscWriter.AddItem - dirPrefix:"+dirPrefix+", fileName:"+item.Filename+", adding" + item.ChildCount + "children" );
                foreach( ListMakerItem childItem in childItems )
                {
                    AddItem( childItem, dirPrefix );
                }
            }
            // An item with no filename is a container only; nothing more is added or counted for
            // it.
            if( null == item.Filename )
            {
                return;
            }
            if( 0 == item.Filename.Length )
            {
                return;
            }
            if( !File.Exists( item.Filename ) )
            {
                ThrowLMException( ExceptionType.eFileNotFoundException,
                                                          null,
                                         												item.Filename,
                                         												"..> WelranoDiscWriter.AddItem   file not extant, throwing FileNotFoundListMakerException"
                                         												);
            }

            switch ( _discFormat )
            {
                case DiscFormat.VideoDVD    :
                case DiscFormat.VideoCD :
                case DiscFormat.SVCD  :
                case DiscFormat.HDDVD :
                    AddVideoItem( item );
                    break;
                case DiscFormat.AudioCD :
                    AddRedBookAudioItem( item );
                    break;
                case DiscFormat.DataDVD	:
                case DiscFormat.DataCD	:
                    AddDataItem( item, parentDirPrefix );
                    break;
                case DiscFormat.Unknown :
                {
                    string msg = "The disc format is 'Unknown'.";
                    ThrowLMException( ExceptionType.eBaseLMException,
                                                              null,            												
                             										  msg,
                             										  "..> WelranoDiscWriter.AddItem   error: '" + msg + "'. Throwing ListMakerException" 
                             										  );
                    break;
                }				
                default :
                {
                    string msg = "The disc format is not a recognized type: " + _discFormat;
                    ThrowLMException( ExceptionType.eBaseLMException,
                                              null,             												
         											  "Unknown _discFormat: "+_discFormat,
         											  "..> WelranoDiscWriter.AddItem   error: '" + msg + "'. Throwing ListMakerException" 
         											  );
                    break;
                }		
            }       // switch(_discFormat)

            _itemUsed++;

            // We didn't really add an item (except to the disc burner),
            // but don't count slideshow audio against MCE
            if( _isSlideShow && ( MediaType.Audio == DetermineAssetType( item.Filename ) ) )
            {				
                _itemUsed--;
            }
            SLog("..> WelranoDiscWriter.AddItem   _byteUsed:\t" + _byteUsed + " [" + _byteUsed/(1024.0*1024.0*1024.0)+"Gig]" );
            SLog("..> WelranoDiscWriter.AddItem   _timeUsed:\t" + _timeUsed );
            SLog("..> WelranoDiscWriter.AddItem   _itemUsed:\t" + _itemUsed );
            ulong temp_storage_bytes_required = _discBurner.EstimatedTempStorageBytes;
            SLog("..> WelranoDiscWriter.AddItem    estimated temp storage:\t" + temp_storage_bytes_required + " [" + temp_storage_bytes_required/(1024.0*1024.0*1024.0)+"Gig]" );
            ulong diskFreeSpaceInBytes = 0;

            // If free disk space cannot be read, the temp-storage check is skipped and the item
            // stays added.
            try
            {
                diskFreeSpaceInBytes = GetFreeHDSpace();  
            }
            catch( System.Exception ex )
            {
                SLogWithConsole( "==> WelranoListMakerApp.AddItem   caught exception: " + ex.ToString() + ": we were not able to get disk free space" );
                return;
            }

            // do we have enough space?
            if( diskFreeSpaceInBytes < temp_storage_bytes_required )
            {
                SLog("==> WelranoListMakerApp.AddItem:  GetDiskFreeSpaceEx() returned: " + diskFreeSpaceInBytes + " free bytes in " + Directory.GetCurrentDirectory());
                string msg = "Estimated temp storage required [" + temp_storage_bytes_required + "] would " +
                    "exceed free space [" + diskFreeSpaceInBytes + "]";
                ThrowLMException( ExceptionType.eNotEnoughDiskForStashException,
                                         										  null,            												
                             										  msg,
                             										  "..> WelranoDiscWriter.AddItem   error: '" + msg + "'. Throwing eNotEnoughDiskForStashException"
                             										  );
            }            

        }   // AddItem

        public override void RemoveAllItems()
        {							  
            SLog("==> WelranoDiscWriter.RemoveAllItems");
            if( _discFormat == DiscFormat.VideoDVD ||
                _discFormat == DiscFormat.VideoCD ||
                _discFormat == DiscFormat.SVCD ||
                _discFormat == DiscFormat.HDDVD )
            {
                VideoAndSlideshowBurner vasBurner = _discBurner as VideoAndSlideshowBurner;
                vasBurner.RemoveAllAssets();
            }
            else
            {
                _discBurner.RemoveAllAssets();
            }
            _byteUsed = 0;
            _timeUsed = TimeSpan.Zero;
            _itemUsed = 0;
        }	// RemoveAllItems()

        override public int ItemCapacity
        {	
            get
            {
                SLog("==> WelranoDiscWriter.ItemCapacity.get: " + _itemCap );
                return _itemCap;
            }
        }


        /// <summary>
        /// This method uses the WelranoBurnEngineManagedProxy.BurnDevice object to 
        /// collect device names, device indexes, and whether they can burn each
        /// type of disc.
        /// 
        /// Precondition: _burnDevice is null, _numWriteDevices is 0, _usableDevicesWithMedia is null
        /// Postcondition: _burnDevice is a valid device, if found, otherwise null
        /// IFF the return value is true, _numWriteDevices > 0 and there is at least one 
        /// device found with media of the proper type.
        /// </summary>
        /// <returns></returns> true if a usable drive was found, false if not, throws an 
        /// exception if there was an underlying exception.
        private bool FindUsableDevicesWithMedia()
        {
            SLog("==> WelranoDiscWriter.FindUsableDevicesWithMedia");
            try
            {
                if( null == _usableDevicesWithMedia )
                {
                    _usableDevicesWithMedia = new System.Collections.ArrayList();
                }
                else
                {
                    _usableDevicesWithMedia.Clear();
                }

                uint OpticalDeviceCount = _deviceManager.DeviceCount;
                _numWriteDevices = 0;
                SLogWithConsole("..> WelranoDiscWriter.FindUsableDevicesWithMedia found "+
                    OpticalDeviceCount + " optical device(s)" );
                // Devices that can burn neither CD nor DVD are not counted. A device already added
                // as DVD skips the CD test through continue, so no device is listed twice.
                for( uint i=0; i < OpticalDeviceCount; i++)
                {
                    BurnDevice bd = _deviceManager.GetDevice( i ); 
                    BurnDevice.Type bdType = bd.MediaType;
                    bool mediaUsable = ( bd.MediaIsWritable || bd.MediaIsErasable || bd.MediaIsBlank );

                    // Can write to DVD or CD, is usable type of DVD or data
                    if( ( bd.CanBurnDVD || bd.CanBurnCD) )
                    {
                        _numWriteDevices++;
                        // Unknown format accepts both DVD and CD media, so at CanProceed time,
                        // before a format is chosen, any writable disc qualifies.
                        if( _discFormat == DiscFormat.VideoDVD ||
                            _discFormat == DiscFormat.DataDVD ||
                            _discFormat == DiscFormat.Unknown	)
                        {
                            // Media type is DVD
                            if( bdType == BurnDevice.Type.DVD_ROM ||
                                bdType == BurnDevice.Type.DVD_R ||
                                bdType == BurnDevice.Type.DVD_RW ||
                                bdType == BurnDevice.Type.DVD_PLUS_R ||
                                bdType == BurnDevice.Type.DVD_PLUS_RW )
                            {
                                if( mediaUsable && bd.CanBurnDVD )
                                {
                                    _usableDevicesWithMedia.Add( bd );
                                    continue;	// this device is OK, add it
                                }
                            }
                        }
                        // Can write to DVD or CD, is usable type of DVD or data
                        if( _discFormat == DiscFormat.AudioCD ||
                            _discFormat == DiscFormat.VideoCD ||
                            _discFormat == DiscFormat.DataCD ||
                            _discFormat == DiscFormat.Unknown )
                        {
                            // Media type is CD
                            if( bdType == BurnDevice.Type.CD_R ||
                                bdType == BurnDevice.Type.CD_RW )
                            {
                                if( mediaUsable && bd.CanBurnCD )
                                {
                                    _usableDevicesWithMedia.Add( bd );
                                }
                            }
                        }
                    }
                }	// look through all available devices
                SLogWithConsole( "..> WelranoDiscWriter.FindUsableDevicesWithMedia found " + _usableDevicesWithMedia.Count + " drives w/ project compatible media.");
                _burnDevice = ( 0 == _usableDevicesWithMedia.Count ? null : _usableDevicesWithMedia[0] as BurnDevice );
                return ( 0 == _usableDevicesWithMedia.Count ? false : true );
            }	// try		
            catch( Microsoft.MediaCenter.AddIn.ListMaker.ListMakerException lme )
            {
                SendToEventLog( lme );
                throw lme;
            }
            catch( System.Exception ex )
            {
                ThrowLMException( 
                                      ExceptionType.eBaseLMException,
                                      ex,
                                      ex.Message,
                                      "..> WelranoDiscWriter.FindUsableDevicesWithMedia   caught exception: "+ex.ToString()+", '" + ex.Message + ", " + ex.Message + ", rethrowing as ListMakerException"
                                      );
                return false;
            }
        }	// FindUsableDevicesWithMedia method
        #region  internal device management properties/methods  


        /// <summary>
        /// Returns the drive being used, current for ProcessList (Record), or as set by AlternateDrive_set
        /// </summary>
        public string InUseDriveLetter
        {
            get
            {
                if( null == _burnDevice )
                {
                    ThrowLMException( ExceptionType.eNoDeviceException,
                                                              null, 
                                                             "_burnDevice is null.",
                                                             "==> WelranoDiscWriter.InUseDriveLetter.get:   _burnDevice is null. Throwing NoDeviceListMakerException" );
                }
                // The drive letter is the first character of the device name.
                string drive = new string( _burnDevice.Name.Substring( 0, 1).ToCharArray()) ;
                SLog("==> WelranoDiscWriter.InUseDriveLetter.get: '"+drive+"'");
                return drive;
            }
        }

        public System.Collections.ArrayList AvailableDrives
        {
            get
            {
                SLog("==> WelranoDiscWriter.AvailableDrives.get");
                try
                {
                    // this throws exceptions on error
                    bool deviceFound = FindUsableDevicesWithMedia();
                    System.Collections.ArrayList validDrives = new System.Collections.ArrayList();
                    if( false == deviceFound )
                    {
                        SLog("..> WelranoDiscWriter.AvailableDrives.get   no usable devices with media found.");
                        return validDrives;
                    }
                    foreach( BurnDevice bd in _usableDevicesWithMedia ) 
                    {
                        string driveName = new string( bd.Name.Substring( 0, 1).ToCharArray()) ;
                        validDrives.Add( driveName );
                    }
                    SLog("..> WelranoDiscWriter.AvailableDrives.get   returning: " +validDrives.ToString());
                    return validDrives;
                }
                catch( ListMakerException lmex )
                {
                    throw lmex;
                }
                catch( System.Exception ex )
                {
                    ThrowLMException( ExceptionType.eBaseLMException,
                                                              ex,
                                         												ex.Message,
                                         												"..> WelranoDiscWriter.AvailableDrives.get   caught exception: '" + ex.ToString() + ", '"+ex.Message+", " + ex.Message + "', rethrowing as ListMakerException" );
                    return new System.Collections.ArrayList();
                }
            }
        }   // AvailableDrives property

        public string SelectedDrive
        {
            set
            {
                SLog("==> WelranoDiscWriter.SelectedDrive.set: "+ value );
                
                try
                {
                    ThrowLMException( ExceptionType.eBaseLMException,
                                                              null,
                                         												"SelectedDrive.set is unsupported",
                                         												"" );
                }
                catch( ListMakerException lmex )
                {
                    throw lmex;
                }
                catch( System.Exception ex )
                {
                    ThrowLMException( ExceptionType.eBaseLMException,
                                                              ex,
                                         												ex.Message,
                                         												"..> WelranoDiscWriter.SelectedDrive.set   caught exception: "+ ex.ToString()+", '"+ex.Message+", '" + ex.Message + "', rethrowing as ListMakerException" );
                }
            }	// SelectedDrive property
        }   // SelectedDrive

        #endregion  // internal device management methods and pro
        #region erase methods

        private void EraseAction()
        {
            DateTime dtStart = DateTime.Now;
            SLog( "==> WelranoDiscWriter.EraseAction" );
            ListMakerException lmEx = null;
            _eraseInProgress = true;
            try
            {
                // Do the work
                _burnDevice.Lock( true );
                _burnDevice.Erase();
                _eraseSuccessful = true;
                // 050407 this code is believed to be working around an interval of time where the temp dir is locked, MCE isn't checking this correctly.
                // this issue was not reproducable
                BurnDevice.State bds = _burnDevice.DeviceState;
                if( false == _burnDevice.MediaIsBlank )
                {
                    SLog( "==> WelranoDiscWriter.EraseAction - WARNING - _burnDevice.MediaIsBlank reported disc is not blank after otherwise sucessful Erase" );
                }
                _eraseSuccessful = true;
            }
            catch( System.Exception ex )
            {
                // On failure both _discIsInvalid and _eraseSuccessful are cleared. The exception
                // is reported through the completion handler rather than thrown.
                _discIsInvalid = _eraseSuccessful = false;
                {
                    SLogWithConsole("..> WelranoDiscWriter.EraseAction   caught exception: '" + ex.ToString() + ", '"+ex.Message+"', rethrowing as ListMakerException");
                    lmEx = this.MakeLMException( ExceptionType.eBaseLMException, ex, ex.Message );
                    SendToEventLog( lmEx );
                }
            }	// finally, invoke the provided completion event handler
            finally
            {	// the mutual exclusion processes, the unlock the device
                // The erase flag and the device lock are released on every path before the handler
                // is notified.
                _eraseInProgress = false;
                _burnDevice.Lock( false );
                TimeSpan tsDuration = DateTime.Now - dtStart;
                SLogWithConsole( "..> WelranoDiscWriter.EraseThreadProc   duration in seconds: " + tsDuration.TotalSeconds );
                if( null != _ce )
                {
                    CompletionEventArgs cea = new CompletionEventArgs( lmEx );
                    _ce( this, cea );
                }
            }
        }	// eraseAction method

        public bool Erase( CompletionEventHandler inCompletionEventHandler )
        {
            SLog( "==> WelranoDiscWriter.Erase" );

            _ce = inCompletionEventHandler;
            _cancelRequested = false;
            bool returnCode = true;

            // Erase is refused up front when the device is in use, in a new state, or has no
            // medium. The handler is told synchronously and false is returned.
            BurnDevice.State mplayerBDState = _burnDevice.DeviceState;
            if( BurnDevice.State.eDevice_inUse == mplayerBDState ||   
                BurnDevice.State.eNewDeviceState == mplayerBDState ||
                BurnDevice.State.eNoMediumPresent == mplayerBDState )
            {
                string msg = "Error. Erase() found that the recording device ";
                if( BurnDevice.State.eDevice_inUse == mplayerBDState)
                {
                    msg += "was in use.";
                }
                else if( BurnDevice.State.eNewDeviceState == mplayerBDState )
                {
                    msg += "busy.";
                }
                else if( BurnDevice.State.eNoMediumPresent == mplayerBDState )
                {
                    msg += "had no media.";
                }

                ListMakerException lsmea = new ListMakerException(msg);
                SLogWithConsole("..> WelranoDiscWriter.Erase   threw exception: '" + lsmea.ToString() + ", '"+lsmea.Message+ 
                    "', rethrowing as ListMakerException");
                SendToEventLog( lsmea );
                CompletionEventArgs cea = new CompletionEventArgs( lsmea );
                _ce( this, cea );
                return false;
            }
            try
            {
                _eraseInProgress = true;
                _burnDevice.Lock( true );
                // cache this value, it seems to get reported incorrectly in subsquent calls into SBE.NET
                // in the C# DiscFormat.DataCD case, it seems an appropriate double of the proper value.
                _cachedByteCapacity = _burnDevice.MediaCapacity;									

                SLog("..>EraseAction started");
                // EraseAction runs synchronously on this thread and calls the completion handler
                // itself.
                EraseAction();
            }
            catch( System.Exception ex )
            {
                _eraseSuccessful = false;
                SLogWithConsole(
                    "..> WelranoDiscWriter.EraseThreadProc   caught exception: '" + ex.ToString() + ", '"+ex.Message+", '" + ex.Message + 
                    "', rethrowing as ListMakerException");

                ListMakerException myLMException = new ListMakerException(ex.Message, ex);
                SendToEventLog( myLMException );						
                CompletionEventArgs cea = new CompletionEventArgs( myLMException );
                _ce( this, cea );	
                returnCode = false;
            }		

            return returnCode;
        }   // Erase method
        #endregion  // Erase methods
        #region methods for informing the MCE UI of the state of the media
        /// <summary>
        /// Used by MCE to know if the drive must be erased before the disc can be used again.
        /// </summary>
        public bool IsErasable
        {
            get
            {
                SLogFrag("==> WelranoDiscWriter.IsErasable: " );
                #region prevent threading issues with ItemAdded
                // While ItemAdded is running this returns false without querying the device, to
                // avoid reentrant calls from the host.
                if( _inItemAdded )
                {
                    SLogFrag("==> WelranoDiscWriter.IsErasable: Dummy false return to avoid thread issues with ItemAdded");
                    return false;
                }
                #endregion
                try
                {
                    // A try-catch is needed since the device change events can produce a case where this
                    // is called after a Shutdown, at which point _burnDevice is null.
                    bool returnCode = _burnDevice.MediaIsErasable;

                    if( false == returnCode )
                    {	// not erasable
                        SLog( "false" );
                        return false;
                    }
                    SLog( "true" );
                    return true;
                }
                catch( System.Exception ex )
                {
                    ThrowLMException( ExceptionType.eWrongMediaTypeException,
                                              ex,
                                             ex.Message,
                                             "..> WelranoDiscWriter.IsErasable.get   caught exception: '" + ex.ToString() + ", '"+ex.Message+"', rethrowing as ListMakerException" );
                    return false;
                }
            }
        }	// isErasable method
        /// <summary>
        /// Used to tell the host application if the current media inserted is blank.
        /// </summary>
        public bool IsBlank
        {
            get
            {
                #region prevent threading issues with ItemAdded
                if( _inItemAdded )
                {
                    SLogFrag("==> WelranoDiscWriter.IsBlank: Dummy false return to avoid thread issues with ItemAdded");
                    return false;
                }
                #endregion
                // A try-catch is needed since the device change events can produce a case where this
                // is called after a Shutdown, at which point _burnDevice is null.
                try
                {
                    if( null == _burnDevice )
                    {
                        ThrowLMException( ExceptionType.eNoDeviceException,
                                                                  null,
                                                                 "",
                                                                 ""
                                                                 );
                    }

                    bool returnCode = _burnDevice.MediaIsBlank;

                    SLog( "==> WelranoDiscWriter.IsBlank.get: " + returnCode );
                    return returnCode;
                }
                catch( System.Exception ex )
                {
                    ThrowLMException( ExceptionType.eBaseLMException,
                                              ex,
                                             ex.Message,
                                             "..> WelranoDiscWriter.IsBlank.get caught exception: '" + ex.ToString() + ", '"+ex.Message+"', rethrowing as ListMakerException" );
                    return false;
                }
            }
        }	// IsBlank method 
        /// <summary>
        /// Used to keep the host app from going into a loop asking for 
        /// media to be formatted
        /// </summary>
        public bool IsInvalid
        {
            get
            {					
                return _discIsInvalid;
            }
        }
        #endregion  // methods for informing the MCE UI of the state of the media
        #region format/capacity
        /// <summary>
        /// Used by MCE to request that the data job cannot overflow by too much
        /// </summary>
        public bool IsDiscViable
        { 
            get
            {
                if( IsInvalid )
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// See Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
        /// </summary>
        public override MediaType SupportedMediaTypes
        {
            get
            {
                MediaType mediaTypesValue = MediaType.Unknown;
                if( _discFormat == DiscFormat.AudioCD ||
                    _discFormat == DiscFormat.DataCD ||
                    _discFormat == DiscFormat.DataDVD ||
                    _discFormat == DiscFormat.SVCD ||
                    _discFormat == DiscFormat.HDDVD )
                {
                    mediaTypesValue |= MediaType.Audio;
                }
                if( _discFormat == DiscFormat.VideoCD ||
                    _discFormat == DiscFormat.DataCD ||
                    _discFormat == DiscFormat.VideoDVD ||
                    _discFormat == DiscFormat.DataDVD )
                {
                    // recorded packages and videos
                    mediaTypesValue |= MediaType.Package;
                    mediaTypesValue |= MediaType.Video;
                }
                if( _discFormat == DiscFormat.DataDVD ||
                    _discFormat == DiscFormat.DataCD ||
                    _discFormat == DiscFormat.SVCD ||
                    _discFormat == DiscFormat.HDDVD )
                {
                    mediaTypesValue |= MediaType.Picture;
                }

                SLog( "==> WelranoDiscWriter.SupportedMediaTypes.get: " + mediaTypesValue );
                return mediaTypesValue;
            }
        }   // SupportedMediaTypes property


        override public StatusFormat PreferredStatusFormat
        {
            get
            {
                StatusFormat preferredStatusFormat;
                string sfName = "==> WelranoDiscWriter.PreferredStatusFormat.get:\tStatusFormat.";
                // For HDDVD and SVCD the status is counted in items, because there is no
                // byte-count mapping for them.
                if( _discFormat == DiscFormat.HDDVD || 
                    _discFormat == DiscFormat.SVCD )  //  Issue is that there is no byte count mapping on HD DVD - the burner has no way to detect the correct byte counts
                {
                    // display remove based on remaining hdddvd time:
                    preferredStatusFormat = StatusFormat.Item; // NOTE - ItemCapacity of 240 and <= return for TimeCapacity, TO make this work.
                    sfName += "Item";
                }
                else if( 	_discFormat == DiscFormat.AudioCD ||
                    _discFormat == DiscFormat.VideoCD ||
                    _discFormat == DiscFormat.VideoDVD ||
                    FitToDisc
                    )
                {
                    // Note previous unconfirmed observation suggested that MCE represented DateTime values with seconds and everything
                    // a 1 or less seconds left show as 99:99 from the toString() method.
                    preferredStatusFormat = StatusFormat.Time;
                    sfName += "Time";
                }
                else
                {
                    // display remove based on remaining DVD byte count:
                    preferredStatusFormat = StatusFormat.Byte;
                    sfName += "Byte";
                } 
                sfName += "; (FitToDisc: "+(FitToDisc ? "true" : "false")+")";
                SLog( sfName );
                return preferredStatusFormat;
            }
        }   // PreferredStatusFormat property


        override public bool OrderIsImportant
        {
            get
            {
                // MCE2005 can produce odd hybrids
                bool isImportant = ( _discFormat == DiscFormat.Unknown ||
                    _discFormat == DiscFormat.HDDVD ||
                    _discFormat == DiscFormat.SVCD ||
                    _discFormat == DiscFormat.AudioCD ||
                    _discFormat == DiscFormat.VideoCD ||
                    _discFormat == DiscFormat.VideoDVD 
                    );

                SLog("==> WelranoDiscWriter.OrderIsImportant.get: " + ( isImportant ? "true" : "false" ));
                return isImportant;
            }
        }

        // NOTE - does not appear to be used by MCE2005, which gets the actual value elsewhere
        override public Int64 ByteCapacity
        {
            get
            {
                // Store _byteCap here for others to use
                if( _inItemAdded )
                {
                    SLog("==> WelranoDiscWriter.ByteCapacity.get: returning old value during call to ItemAdded");
                    return (Int64)_cachedByteCapacity;
                }
                _byteCap = 0;
                if( null == _burnDevice )
                {
                    SLog("==> WelranoDiscWriter.ByteCapacity.get: _burnDevice is null, returning 0.");
                    return _byteCap;
                }
                _byteCap = (long)_burnDevice.MediaCapacity;
                // A zero capacity during an erase is treated as a transient reading, so the value
                // cached by Erase is used instead.
                if( 0 == _byteCap && _eraseInProgress )
                {	// use the cached byte capacity
                    _byteCap = (long)_cachedByteCapacity;
                }
                // Continue looking until found
                if( 0 == _byteCap )
                {
                    if( _discFormat == DiscFormat.AudioCD ||
                        _discFormat == DiscFormat.DataCD || 
                        _discFormat == DiscFormat.VideoCD )
                    {
                        // With no capacity reported for a CD format, a fixed sector count is
                        // assumed. At 2048 bytes per sector that is 681,981,952 bytes; for
                        // AudioCD, at 2352 bytes per sector, it is 783,213,648 bytes.
                        uint used_sectors = 332999; // BUG TRIAGE FIX -- Build 594                   
                        _byteCap = used_sectors * 2048; // byte always 
                        // convert from M2F1 (2048) to CDDA (2352) bytes/sector if an audio disc
                        if( _discFormat == DiscFormat.AudioCD )	// only if an audio disc
                        {
                            _byteCap = used_sectors * 2352;
                        }	
                    }
                }
                else if( DiscFormat.AudioCD == _discFormat )
                {
                    // The device reports capacity in 2048-byte data sectors, but audio sectors
                    // carry 2352 bytes. The capacity is rescaled: 700,000,000 gives 341,796
                    // blocks, which becomes 803,904,192 bytes. Any partial block is dropped by the
                    // integer division.
                    Int64 blocks = _byteCap / 2048;
                    _byteCap = blocks * 2352;
                }
                if( _byteCap < 1024 * 1024 * 1024 )
                {
                    SLog("==> WelranoDiscWriter.ByteCapacity.get: " + _byteCap + " [" + _byteCap/(1024.0*1024.0) + " Meg]" );
                }
                else
                {
                    SLog("==> WelranoDiscWriter.ByteCapacity.get: " + _byteCap + " [" + _byteCap/(1024.0*1024.0*1024.0) + " Gig]" );
                }
                // cache the value;
                _cachedByteCapacity = (ulong)_byteCap;
                return _byteCap;
            }
        }	// ByteCapacity

        override public bool StatusIsRemaining
        {
            get
            {
                bool isRemaining = true;
                // Only VideoDVD reports used amounts; every other format reports what remains.
                if( _discFormat == DiscFormat.VideoDVD )
                {
                    isRemaining = false;
                }
                SLogFrag("==> WelranoDiscWriter.StatusIsRemaining.get: ");
                SLog( isRemaining ? "true" : "false" );
                return isRemaining;
            }
        }	// StatusIsRemaining

        override public bool StatusAsPercentage
        {
            get
            {
                bool percentage = false;
                SLogFrag("==> WelranoDiscWriter.StatusAsPercentage.get: ");
                SLog(percentage ? "true" : "false" );
                return percentage;
            }
        }	// StatusAsPercentage
        #endregion  // format/capacity
        #region misc - miscellaneous
        protected string MakeMovieTitle( string inTitle )
        {
            string outTitle = inTitle;
            if( 0 == outTitle.Length )
            {
                outTitle = "[unknown]";
            }
            return outTitle;
        }
        #endregion  // misc - miscellaneous
        #region code to load library
        /// This is used by constructors and diagnostics the first time a video encode session
        /// is created - used to support more than two ways of finding dlls referenced by libLoad
        private void LoadLibAndLog( LibLoader loader, string libPath, bool absolute )
        {
            SLog( "-> " +     libPath	);
            bool dllFound = false;
            if( absolute )
            {
                dllFound = loader.LoadAbsolute( libPath );
            }
            else
            {
                dllFound = loader.LoadRelative( libPath );
            }
            if( !dllFound )
            {
                SLog( "-> dll missing" );
            }
        }	// LoadLibAndLog
        #endregion  // code to load library

        #region ShutDomwSBEServer

        private void ShutDownSBEServer()
        {
            SLog("..>WelranoDiscWriter.ShutDownSBEServer   - shutting down server");
            try
            {           
                SLog("..>WelranoDiscWriter.ShutDownSBEServer   - Checking if SBEServer.exe is running" + System.DateTime.Now);
                // Every process with this name is killed and waited on; any failure is only
                // logged.
                Process[] processes = Process.GetProcessesByName( SBE_SERVER_NAME );

                foreach (Process proc in processes)
                {
                    SLog("..>WelranoDiscWriter.ShutDownSBEServer - Killing running SBEServer.exe" + System.DateTime.Now);
                    proc.Kill();
                    proc.WaitForExit();
                }
            }
            catch( System.Exception ex )
            {
                SLog("!!>WelranoDiscWriter.ShutDownSBEServer   - Exception occurred when checking for SBEServer process: " + ex.Message + " " + System.DateTime.Now);
            }
        }
        #endregion  // ShutDomwSBEServer
    }	// class WelranoDiscWriter
}	// Welrano.MCE.PlugIn namespace
