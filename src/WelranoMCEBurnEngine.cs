using System;
using System.Collections.Generic;
using SimpleBurnEngineManagedProxy;
using Microsoft.MediaCenter.AddIn;
using System.Timers;

namespace Welrano.MCE.PlugIn
{
    /// <summary>
    /// A region pairs an etBurnPhase value, stored as int, with its share of the overall progress
    /// bar as a fraction of 1.0.
    /// </summary>
    public struct ProgressRegion
    {
        public int regionID;
        public double regionSize;
        public ProgressRegion(int inPhase, double inSize)
        {
            regionID = inPhase;
            regionSize = inSize;
        }
    }

    // this class handles messages from the burning engine, and updates the UI's burn class via callback
    public class BurnProgressHandler : SimpleBurnEngineManagedProxy.DiscBurner.BurnProgressHandler
    {
        private WelranoDiscWriter _welranoDiscWriter;

        // Burning engine messaging
        private string _burnStateText;
        private int _burnStateIDNumber;
        private bool _isComplete;
        private string _errorText;
        private bool _errorOccurred;

        private enum etBurnPhase
        {
            None = 0,
            Preparing = 1,
            BuildingMenus = 2,
            BuildingSlideshows = 3,
            Transcoding = 4,
            DiscImageMapping = 5,
            LegalFileNaming = 6,
            SortingDirectories = 7,
            AddingSecurityInfo = 8,
            BuildingISOMetaData = 9,
            BuildingUDFMetaData = 10,
            SortingEntries = 11,
            PreparingData = 12  ,
            ValidatingMedia = 13,
            LoadingDisc = 14,
            ReadingDiscInfo = 15,
            Formatting = 16,
            Preroll = 17,
            WritingFSDirs = 18,
            WritingFiles = 19,
            WritingTrailingData = 20,
            PostRoll = 21,
            FlushingBuffers = 22,
            VidSS_BurningDisc = 23,
            WritingLeadinControl = 24,
            WritingLeadout = 25,
            EjectingDisc = 26,
            BuildSuccessful = 27,        
            DataCDDVD_Burning = 28,
            AudioCD_Burning = 29,
            BurnCancel = 30,
            EraseDisc = 31
         };

        public enum etBurnType
        {
            // Video and slideshow cd/dvd
            VideoAndSlideshowCDDVD = 0,

            // Audio CD
            AudioCD = 1,

            // Data cd/dvd
            DataCDDVD = 2,

            // Leaving space for other possible burn types we might want to add in the future, also
            // gives us categories for doing asymptotic progress for burn types that we don't have
            // a lot of state transitions for
            Other = 3
        };

        // Burn Progress
        private etBurnType _burnType;
        private int _currBurnPhase;

        // Phase transitions:
        private System.Collections.ArrayList _progressRegions;
        /// <summary>
        /// Counts OnProgress calls since the last phase change. It drives the asymptotic curve.
        /// </summary>
        int _onProgressCallCount;

        private int _progressCoefficient;
        private double _previousProgress;     // the total size of our previous progress regions
        private double _currentRegionSize;    // the size of the region we're currently in
        private bool _useAsymptoticProgress; 

        public BurnProgressHandler( WelranoDiscWriter inWriter, etBurnType inBurnType, int inProgressCoefficient )
        {
            _welranoDiscWriter = inWriter;
            _burnType = inBurnType;
            _progressCoefficient = inProgressCoefficient;
            _isComplete = false;

            // Set up our progress regions.  Each region needs to be less than 1 percent breakdowns.
            // Our initial idea for these regions were that they could be used for initial estimates, and
            // then we couldcheck how linear our percentages were for different burn benchmarks if we wanted
            // to refine these estimates even more.
            _progressRegions = new System.Collections.ArrayList(6);
            // Region sizes for video/slideshow add up to 1.0 in total. Changing one size needs a
            // matching change elsewhere, or the bar will end short of or past full. Phases with no
            // region, such as BuildingSlideshows, fall into the 0.90 fallback in OnMessage.
            if (_burnType == etBurnType.VideoAndSlideshowCDDVD)
            {
                _useAsymptoticProgress = true;
                _currBurnPhase = (int)etBurnPhase.None;
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.None, 0.01));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.Preparing, 0.025));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.BuildingMenus, 0.025));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.Transcoding, 0.300));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.DiscImageMapping, 0.025));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.LegalFileNaming, 0.025));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.Formatting, 0.190));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.WritingFiles, 0.300));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.WritingLeadout, 0.099));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.EjectingDisc, 0.001));
            }
            else if (_burnType == etBurnType.AudioCD)
            {
                _useAsymptoticProgress = false;
                _currBurnPhase = (int)etBurnPhase.None;
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.None, 0.0 ));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.AudioCD_Burning, 1.0 ));
            }
            else if (_burnType == etBurnType.DataCDDVD)
            {
                _useAsymptoticProgress = false;
                _currBurnPhase = (int)etBurnPhase.None;
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.None, 0.0));
                _progressRegions.Add(new ProgressRegion((int)etBurnPhase.DataCDDVD_Burning, 1.0));
            }
        }

        public bool IsComplete()
        {
            return _isComplete;
        }

        public bool GetErrorOccurred()
        {
            return _errorOccurred;
        }

        public String GetErrorText()
        {
            return _errorText;
        }

        public Int32 GetBurnStateIDNumber()
        {
            return _burnStateIDNumber;
        }

        // New callback implementations
        public override void OnMessage(WelranoTextManagedProxy welranoText)
        {
            _welranoDiscWriter.SLog("OnMessage: [" + welranoText.Text + "] #" + welranoText.Number);

            _burnStateText = welranoText.Text;

            // if this message is the same as the last, don't waste cycles working on it!
            if (_burnStateIDNumber == welranoText.Number) return;

            _burnStateIDNumber = welranoText.Number;

            // change phase if necessary.  Returns true if we changed phases
            bool phaseChanged = OnMessage_PhaseChanger(welranoText);

            if (phaseChanged)
            {
                // The call count restarts at each phase change, so the asymptotic curve starts
                // again from zero inside the new region.
                _onProgressCallCount = 0;
                _previousProgress = 0;
                _currentRegionSize = 0;
                // Regions are summed in list order up to the matching ID. The ArrayList order must
                // therefore follow the actual burn sequence, not the enum values. For Transcoding
                // the sum is 0.01 + 0.025 + 0.025 = 0.06.
                foreach (ProgressRegion region in _progressRegions)
                {
                    if (region.regionID == _currBurnPhase)
                    {
                        _currentRegionSize = region.regionSize;
                        break;
                    }
                    _previousProgress += region.regionSize;
                }

                // When the phase has no region, every size is added and the total reaches about
                // 1.0. Holding at 0.90 keeps the bar from sitting at or past full. Floating-point
                // summation could land just under 1.0 and slip past this check.
                if (_previousProgress >= 1.0)
                {
                    _welranoDiscWriter.SLog("**Error: OnMessage.OnProgress OnProgress did not find _currBurnPhase" + _currBurnPhase +" in _progressRegions"); 
                    _previousProgress = 0.90;
                }                
            }
        }

        bool OnMessage_PhaseChanger(WelranoTextManagedProxy welranoText)
        {
            bool changedPhase = false;
            // Once the phase is BurnCancel, no message can move it. Nothing shown sets BurnCancel,
            // though, so this only holds if it is assigned elsewhere.
            if ((Int32)etBurnPhase.BurnCancel == _currBurnPhase) return false;

            Int32 newPhase = (Int32)etBurnPhase.None;

            // Audio, Data, and customer burn states are special cases because they have significantly
            // different burn state text than all our video/ss cd/dvd burns.  This should be cleaned up
            // so that each burn type has it's own BurnProgressHandler derivation so that we don't have
            // multiple if/then/else/switch types to indicate the current state.
            if (_burnType == etBurnType.VideoAndSlideshowCDDVD)
            {
                // Switches on the field that OnMessage has just set from welranoText.Number, not on
                // the parameter. The caller must assign _burnStateIDNumber before calling this.
                switch (_burnStateIDNumber)
                {
                    case -90603:
                        newPhase = (Int32)etBurnPhase.Preparing;
                        break;
                    case -58000:
                    case -46003:
                        newPhase = (Int32)etBurnPhase.BuildingMenus;
                        break;
                    case -3000:
                        newPhase = (Int32)etBurnPhase.Transcoding;
                        break;
                    case -1014:
                        newPhase = (Int32)etBurnPhase.DiscImageMapping;
                        break;
                    case -1048:
                    case -1047:
                    case -1053:
                    case -1054:
                    case -1049:
                    case -1051:
                    case -1050:
                    // Several engine IDs fold into one region, so moving between them causes no
                    // phase change and no progress reset.
                    case -1020:		// SIZE ESTIMATOR - At this point we know the job size and time - we can calculate progress bar increments.
                    case -1016:
                    case -1001:
                        newPhase = (Int32)etBurnPhase.LegalFileNaming;
                        break;

                    case -1056:
                        newPhase = (Int32)etBurnPhase.Formatting;
                        break;

                    case -1060:
                    case -1034:
                    case -1036:
                    case -1002:
                        newPhase = (Int32)etBurnPhase.WritingFiles;
                        break;

                    case -1038:
                    case -1033:
                    case -1024:
                    case -1003:
                        newPhase = (Int32)etBurnPhase.WritingLeadout;
                        break;

                    case -1025:
                        newPhase = (Int32)etBurnPhase.EjectingDisc;
                        break;

                    // Unknown IDs leave the phase unchanged rather than resetting it to None.
                    default:
                        return false;
                }
            }
            else if (_burnType == etBurnType.AudioCD)
            {
                switch (_burnStateIDNumber)
                {
                    case -90601:
                        newPhase = (Int32)etBurnPhase.AudioCD_Burning;
                        break;
                    default:
                        return false;
                }
            }
            else if (_burnType == etBurnType.DataCDDVD)
            {
                switch (_burnStateIDNumber)
                {
                    case -90601:
                        newPhase = (Int32)etBurnPhase.DataCDDVD_Burning;
                        break;
                    default:
                        return false;
                }
            }

            // A message that maps back to the current phase does not count as a change, so
            // progress keeps climbing within that region.
            if (newPhase != _currBurnPhase)
            {
                _welranoDiscWriter.SLog("==>OnMessage_PhaseChanger\tchanging phase to " + newPhase + " based on burn-state ID: " + _burnStateIDNumber);
                _currBurnPhase = newPhase;
                changedPhase = true;
            }

            return changedPhase;
        }

        //  overriden method to update progress
        public override void OnProgress(double progress)
        {
            if (_useAsymptoticProgress)
            {
                ++_onProgressCallCount;
                // Asymptotic curve n/(n+k) climbs toward 1 without reaching it, so the bar keeps
                // moving inside a region of unknown length. With k=9 the first call gives 0.1, the
                // ninth gives 0.5 and the ninety-first gives 0.91 of the region. A coefficient of
                // zero gives 1.0 from the first call, and a negative one can make the fraction
                // exceed 1 or divide by zero.
                double region = ((double)(_onProgressCallCount)) / (_onProgressCallCount + (double)_progressCoefficient);

                // Scales the fraction into the current region and offsets it by the regions
                // already passed. In Transcoding, for example, 0.06 + 0.5 * 0.300 = 0.21 overall.
                region = _previousProgress + (region * _currentRegionSize);

                progress = region;
            }

            _burnStateText = "Progress is " + progress;
           
            // let the app know how we're doing 
            _welranoDiscWriter.ProgressPercentage = (float)progress;
        }

       
        // original callbacks...
        public override void OnComplete(SimpleBurnEngineManagedProxy.DiscBurner.BurnProgressHandler.CompletionCode code)
        {
            _burnStateText = "Finished";
            _isComplete = true;            
        }

        public override void OnError(SimpleBurnEngineManagedProxy.WelranoTextManagedProxy welranoText)
        {
            _errorText = welranoText.Text;
            // The error number overwrites the last state ID. A later message with that same number
            // is then treated as a duplicate in OnMessage.
            _burnStateIDNumber = welranoText.Number;
            _errorOccurred = true;
        }

        public override void OnInsertMedia()
        {
            _welranoDiscWriter.SLog("==>BurnProgressHandler.OnInsertMedia was called.");
        }
    }

    // the following class is required in each add-in. The entry point info is
    // referenced in the AddInManifest.xml file.
    public class WelranoExtensibilityEntryPointInfo : MarshalByRefObject, IAddInModule
    {
        public void Initialize(System.Collections.IDictionary dictAppInfo,
          System.Collections.IDictionary dictEntryPoint)
        {
            // typically the add-in constructor code would be placed here
        }

        public void Uninitialize()
        {
            // typically the add-in destructor code would be placed here
        }
    }
}
