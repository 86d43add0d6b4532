/*
 * Drives a remote AMT firmware over a shared WS-Management connection. Three nested operation
 * objects poll the power state, the opt-in state and the wireless link settings on thread-pool
 * threads, and raise events that TargetSystem forwards to the LogicLayer. Most TargetSystem
 * methods log the firmware call they make, delegate to one of those objects, and rethrow any
 * failure as a UCTException. All pollers wait on one shared ManualResetEvent, which a power-state
 * change keeps closed for 20 seconds so that no poll runs while the firmware applies it. Polling
 * pauses while the connected flags are false and ends once Dispose sets _disposed.
 */
using Intel.Management.Wsman;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using UCT.Properties;
using UCT.Utils;

namespace UCT
{
    /// <summary>
    /// Owns the three operation objects and the state they share: _disposed ends each polling loop,
    /// and _manualResetEvent gates every poll. The loops only stop through Dispose (or, for
    /// wireless, a newer poller), so an instance that is never disposed keeps them running.
    /// </summary>
    public class TargetSystem : IDisposable
    {
        /// <summary>
        /// Length of each link preference handed to ME by the background link-preference loop; the
        /// loop renews it every 20 seconds, before a 30-second term would run out.
        /// </summary>
        private const uint LinkTimeoutSeconds = 30;
        /// <summary>
        /// Firmware core version from which setting the opt-in code timeout is supported;
        /// CheckOptInTimeoutSupport compares the core version string against it.
        /// </summary>
        private const string SupportOptInTimeout = "6.2.0";
        /// <summary>
        /// Firmware core version from which a third display is supported; below it the default
        /// screen only toggles between 0 and 1.
        /// </summary>
        private const string Support3Displays = "8.0";
        /// <summary>
        /// Firmware core version from which the WLAN link protection level is read; below it
        /// GetLinkProtectionLevel reports 1 without asking the firmware.
        /// </summary>
        private const string SupportLinkProtection = "8.1.0";
        /// <summary>
        /// Taken from Configuration at construction and again in GetConnectionParameters, so a
        /// connection replaced in Configuration is picked up there.
        /// </summary>
        private WsmanConnection _wsmanConnection;
        /// <summary>
        /// Win32 entry point in advapi32 that asks a machine, given by name, to shut down or reboot
        /// after a timeout, optionally forcing applications closed.
        /// </summary>
        [DllImport("AdvAPI32.dll", EntryPoint = "InitiateSystemShutdown")]
        private static extern bool InitiateSystemShutdown(string lpMachineName,
            string lpMessage,
            int dwTimeout,
            bool bForceAppsClosed,
            bool bRebootAfterShutdown);

        /// <summary>
        /// Receives every log line and the state updates raised by the pollers; it is assigned
        /// before any handler is attached or poller started.
        /// </summary>
        private LogicLayer _logicLayer;

        /// <summary>
        /// Read by every polling loop at each wake; once true the loops exit, so a thread can keep
        /// running for up to one sleep interval after Dispose.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Each operation object keeps a back reference to this instance so that it can read
        /// _disposed and wait on _manualResetEvent.
        /// </summary>
        public PowerOperations PowerOperation { get; set; }

        public UCTOperations UctOperation { get; set; }

        public WirelessOperations WirelessOperation { get; set; }

        /// <summary>
        /// Helper reset event to wait in cases the FW needs time to apply an operation
        /// Used when changing power state
        /// </summary>
        public ManualResetEvent _manualResetEvent = new ManualResetEvent(true);

        /// <summary>
        /// The order matters. The operation objects are built first, and the power and opt-in
        /// constructors already fetch service instances from the firmware. Handlers are attached
        /// next, and only then do the pollers start, so their first detected change reaches the
        /// LogicLayer. Failures of those first fetches leave the constructor as they are, not as
        /// UCTException.
        /// </summary>
        public TargetSystem(LogicLayer logicLayer)
        {
            _wsmanConnection = Configuration._wsmanConnection;
            this.PowerOperation = new PowerOperations(this);
            this.UctOperation = new UCTOperations(this);
            this.WirelessOperation = new WirelessOperations(this);
            _logicLayer = logicLayer;
            this.UctOperation.OptInChangedEvent += OptInChangedEvent;
            this.PowerOperation.PowerStateChangedEvent += PowerStateChangedEvent;
            this.WirelessOperation.WirelessLinkChangedEvent += WirelessLinkChangedEvent;
            this.PowerOperation.StartThread();
            this.UctOperation.StartThread();

            // Wireless polling starts here only for the wireless link interface. The
            // WirelessOperations connected flag starts false, so that loop reads nothing until
            // StartPolling(true) sets it.
            if (Configuration.InterfaceSettings.GetInstance().LinkInterface == LinkInterface.Wireless)
                this.WirelessOperation.StartThread();
        }

        /// <summary>
        /// Runs on the wireless poller's thread and forwards both link values it has just stored.
        /// </summary>
        private void WirelessLinkChangedEvent()
        {
            _logicLayer.UpdateWirelessDetails(this.WirelessOperation.LinkControl, this.WirelessOperation.LinkPreference);
        }

        /// <summary>
        /// Builds a name-to-text map of system properties. It holds the power value cached by the
        /// power poller, the opt-in and screen values fetched again by GetUCTParameters, and the
        /// core version, build number and host name read fresh here. Any failure becomes a
        /// UCTException.
        /// </summary>
        public Dictionary<string, string> GetConnectionParameters()
        {
            try
            {
                // Re-reads the shared connection in case Configuration has replaced it; the
                // operation objects keep the copies they took when they were built.
                _wsmanConnection = Configuration._wsmanConnection;
                // Merge lets the last dictionary win on a shared key, but the power key and the
                // five UCT keys differ, so all six entries survive.
                Dictionary<string, string> initParams = Merge(this.PowerOperation.GetPowerParameters(), this.UctOperation.GetUCTParameters());
                _logicLayer.WriteLog(LogLevel.DETAILED, "Getting system properties.", LogInteraction.FWOperation);
                IManagedInstance softwareIdentityCore = _wsmanConnection.NewReference("SELECT * FROM CIM_SoftwareIdentity WHERE InstanceID='AMT FW Core Version'").Get();
                // Add throws on a duplicate key; the three names added here differ from the six
                // merged ones.
                initParams.Add("CodeVersion", softwareIdentityCore.GetProperty("VersionString").ToString());
                softwareIdentityCore = _wsmanConnection.NewReference("SELECT * FROM CIM_SoftwareIdentity WHERE InstanceID='Build Number'").Get();
                initParams.Add("VersionString", softwareIdentityCore.GetProperty("VersionString").ToString());
                IManagedInstance generalSettings = _wsmanConnection.NewReference("AMT_GeneralSettings").Get();
                initParams.Add("HostName", generalSettings.GetProperty("HostName").ToString());
                return initParams;
            }
            catch (Exception ex)
            {
                // Unwraps one level: a failure with an inner exception reports the inner message,
                // otherwise its own.
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Runs on the power poller's thread and passes the state the poller has just stored, which
        /// is Unknown after three counted read failures.
        /// </summary>
        public void PowerStateChangedEvent()
        {
            _logicLayer.UpdatePowerState(this.PowerOperation.PowerState);
        }

        /// <summary>
        /// Runs on the opt-in poller's thread; the state passed on is Unknown after three counted
        /// failures or a refused connection.
        /// </summary>
        public void OptInChangedEvent()
        {
            _logicLayer.UpdateOptInState(this.UctOperation.OptInState);
        }

        /// <summary>
        /// Copies entries in argument order through the indexer, so a key found in several
        /// dictionaries keeps the value from the last one: merging {A:1} with {A:2, B:3} gives
        /// {A:2, B:3}. With no arguments the result is empty.
        /// </summary>
        private static Dictionary<TKey, TValue> Merge<TKey, TValue>(params Dictionary<TKey, TValue>[] dictionaries)
        {
            var result = new Dictionary<TKey, TValue>();

            foreach (var dictionary in dictionaries)
            {
                foreach (var item in dictionary)
                {
                    result[item.Key] = item.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Resets the cached opt-in state to Unknown, so the next successful poll that reads any
        /// other value raises OptInChangedEvent even if the firmware value has not changed.
        /// </summary>
        internal void SetDefaultOptInState()
        {
            if (this.UctOperation != null)
                this.UctOperation.OptInState = OptInState.Unknown;
        }

        /// <summary>
        /// Resets the cached power state the same way: the next poll that reads a state other than
        /// Unknown raises PowerStateChangedEvent.
        /// </summary>
        internal void SetDefaultPowerState()
        {
            if (this.UctOperation != null)
                this.PowerOperation.PowerState = PowerState.Unknown;
        }

        /// <summary>
        /// Casts the OptInRequired value held in the opt-in instance last fetched by the poller or
        /// GetUCTParameters; no new request is made, and failures propagate unwrapped.
        /// </summary>
        internal OptInPolicy GetOptInPolicy()
        {
            _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke IPS_OptInService.Get( OptInRequired property )", LogInteraction.FWOperation);
            return (OptInPolicy)this.UctOperation.GetOptInPolicy();
        }

        /// <summary>
        /// Returns the state last stored by the opt-in poller without a firmware call.
        /// </summary>
        internal OptInState GetOptInState()
        {

            return this.UctOperation.OptInState;
        }

        /// <summary>
        /// Returns the firmware ReturnValue of StartOptIn; this method does not check it.
        /// </summary>
        internal uint StartConsent()
        {
            try
            {
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke IPS_OptInService.StartOptIn", LogInteraction.FWOperation);
                return this.UctOperation.StartOptIn();
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Passes the code on as decimal text and returns the firmware ReturnValue unchecked.
        /// </summary>
        internal uint SendCode(uint code)
        {
            try
            {
                // The code is masked as *** so that it does not appear in the log.
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke IPS_OptInService.SendOptInCode( code = *** )", LogInteraction.FWOperation);
                return this.UctOperation.SendCode(code);
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Returns the ReturnValue of the CancelOptIn call unchecked.
        /// </summary>
        internal uint CancelConsent()
        {
            try
            {
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke IPS_OptInService.CancelOptIn", LogInteraction.FWOperation);
                return this.UctOperation.CancelOptIn();
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }

        }

        /// <summary>
        /// Moves the default screen on from the value held in the cached SecIO instance;
        /// UCTOperations.ChangeDefaultScreen does the rotation. Nothing is logged, unlike the
        /// overload that sets a given screen.
        /// </summary>
        internal void SetDefaultMonitor()
        {
            try
            {
                this.UctOperation.ChangeDefaultScreen();
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Writes the chosen screen's numeric enum value as DefaultScreen through a Put of the
        /// cached SecIO instance.
        /// </summary>
        internal void SetDefaultMonitor(DefaultScreen screen)
        {
            try
            {
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke IPS_SecIOService.Put( DefaultScreen = " + screen.GetEnumDescription() + " )", LogInteraction.FWOperation);
                this.UctOperation.SetNewScreen((byte)screen);
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Converts minutes to seconds before passing them on, so 5 becomes 300; the ushort range
        /// keeps the product within int (65535 * 60 = 3932100). The log line shows the minutes, not
        /// the converted value.
        /// </summary>
        internal void SetDefaultTimeout(ushort minutes)
        {
            try
            {
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke IPS_OptInService.Put( OptInDisplayTimeout = " + minutes.ToString() + " )", LogInteraction.FWOperation);
                this.UctOperation.SetDefaultTimeout(minutes * 60);
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Returns the state cached by the power poller, with no firmware call of its own; it stays
        /// Unknown until the first successful poll and after three counted failures.
        /// </summary>
        internal PowerState GetPowerState()
        {
            _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke CIM_PowerManagementService.Get()", LogInteraction.FWOperation);
            return this.PowerOperation.PowerState;
        }

        /// <summary>
        /// Blocks the caller for about 20 seconds after the firmware call, because
        /// PowerOperations.ChangePowerState keeps every poller paused for that time before it
        /// returns the ReturnValue.
        /// </summary>
        internal uint ChangePowerState(PowerState powerState)
        {
            try
            {
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke CIM_PowerManagementService.RequestPowerStateChange( state = " + powerState.GetEnumDescription() + " )", LogInteraction.FWOperation);
                return this.PowerOperation.ChangePowerState(powerState);
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Writes OptInCodeTimeout as given, with no unit conversion, and lets failures propagate
        /// unwrapped.
        /// </summary>
        internal void SetOptInTimeout(uint time)
        {
            _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke IPS_OptInService.Put( OptInCodeTimeout = " + time.ToString() + " )", LogInteraction.FWOperation);
            this.UctOperation.SetOptInTimeout(time);
        }

        /// <summary>
        /// Returns true only when the firmware answers the graceful reset or power-off request with
        /// return code 0.
        /// </summary>
        internal bool PerformGracefulShutdown(bool reboot)
        {
            try
            {
                return this.PowerOperation.GracefulShutdown(reboot);
            }
            catch (Exception ex)
            {
                // This wrapper keeps the outer message, unlike the others, which use the inner
                // exception's message when there is one.
                throw new UCTException(ex.Message);
            }
        }

        /// <summary>
        /// Sets all three connected flags in one chained assignment. False makes each loop skip its
        /// firmware reads and only sleep; true resumes the reads at each loop's next wake.
        /// </summary>
        internal void StartPolling(bool connected)
        {
            this.UctOperation.connected = this.PowerOperation.connected = this.WirelessOperation.connected = connected;
            // Wireless polling starts only on reconnect with the wireless interface selected, and
            // the port reference is set up before the loop needs it; the new poller replaces any
            // earlier one.
            if (connected && Configuration.InterfaceSettings.GetInstance().LinkInterface == LinkInterface.Wireless)
            {
                this.WirelessOperation.InitWirelessService();
                this.WirelessOperation.StartThread();
            }
        }

        /// <summary>
        /// Asks the firmware to give the link to the requested side for the given timeout and
        /// returns its ReturnValue.
        /// </summary>
        internal uint SetLinkPreference(LinkControl link, uint timeout)
        {
            try
            {
                return this.WirelessOperation.SetLinkPreference(link, timeout);
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Both log lines are written before the check. The result comes from
        /// WirelessOperations.CheckAMTWirelessLink, which returns true at once when link protection
        /// is at level 2 and otherwise needs both values to equal ME.
        /// </summary>
        internal bool CheckAMTWirelessLink()
        {
            try
            {
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke AMT_EthernetPortSettings.Get( LinkControl property )", LogInteraction.FWOperation);
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke AMT_EthernetPortSettings.Get( LinkPreference property )", LogInteraction.FWOperation);
                return this.WirelessOperation.CheckAMTWirelessLink();
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// The result only reflects whether Configuration holds a non-empty LanID; the wireless
        /// object makes no firmware call for it.
        /// </summary>
        internal bool CheckConnectionBetweenProfiles()
        {
            try
            {
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke CIM_WiFiEndpoint.Get( LANID property )", LogInteraction.FWOperation);
                return this.WirelessOperation.CheckConnectionBetweenProfiles();
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Classifies the stored wireless profiles as none, IT only, user only, or both.
        /// </summary>
        internal WirelessProfilesState GetWirelessProfilesState()
        {
            try
            {
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke CIM_WiFiEndpointSettings.Enumerate()", LogInteraction.FWOperation);
                return this.WirelessOperation.GetWirelessProfilesState();
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Returns the level from WirelessOperations.GetLinkProtectionLevel, which falls back to 1
        /// for older firmware or an unreachable port.
        /// </summary>
        internal uint GetLinkProtectionLevel()
        {
            try
            {
                _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke AMT_EthernetPortSettings.Get()", LogInteraction.FWOperation);
                return this.WirelessOperation.GetLinkProtectionLevel();
            }
            catch (Exception ex)
            {
                throw new UCTException((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Controls the background link-preference loop. StartLinkPreferenceThread writes it, and
        /// the loop clears it itself when consent is no longer pending or a call fails.
        /// </summary>
        private bool _requested = true;
        /// <summary>
        /// With true, queues a new loop on every call. With false, stops any running loop at its
        /// next check, which comes after its current 20-second sleep.
        /// </summary>
        public void StartLinkPreferenceThread(bool start)
        {
            _requested = start;
            if (start)
                ThreadPool.QueueUserWorkItem(SetLinkPreference, null);
        }

        /// <summary>
        /// While the opt-in state stored by the poller stays Requested, gives the link to ME for
        /// LinkTimeoutSeconds and then waits 20 seconds, so each grant is renewed before it lapses.
        /// The first check that finds any other state ends the loop. So does the first failure,
        /// which is logged with its message and the method that threw.
        /// </summary>
        private void SetLinkPreference(object stateInfo)
        {
            while (_requested)
            {
                if (this.UctOperation.OptInState == OptInState.Requested)
                {
                    try
                    {
                        _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke AMT_EthernetPortSettings.SetLinkPreference()", LogInteraction.FWOperation);
                        this.WirelessOperation.SetLinkPreference(LinkControl.ME, LinkTimeoutSeconds);
                        Thread.Sleep(20000);
                    }
                    catch (Exception ex) 
                    {
                        _requested = false;
                        _logicLayer.WriteLog(LogLevel.DETAILED, String.Format(Resources.EXCEPTION_OCCURED_ERROR_CODE, ex.Message, ex.TargetSite.ToString()), LogInteraction.Error);
                    }
                }
                else
                    _requested = false;
            }

        }

        /// <summary>
        /// Returns the ReturnValue of RestoreLinkProtection; exceptions pass through unwrapped.
        /// </summary>
        internal uint RestoreLinkProtection()
        {
            _logicLayer.WriteLog(LogLevel.DETAILED, "Invoke AMT_EthernetPortSettings.RestoreLinkProtection()", LogInteraction.FWOperation);
            return this.WirelessOperation.RestoreLinkProtection();
        }

        /// <summary>
        /// Calling this more than once only detaches the handlers again, which has no effect, and
        /// sets the flag again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Unsubscribes the event handlers and ends the polling threads at their next wake.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Only the managed path detaches the handlers; the flag that the loops watch is set
            // either way.
            if (disposing)
            {
                this.UctOperation.OptInChangedEvent -= OptInChangedEvent;
                this.PowerOperation.PowerStateChangedEvent -= PowerStateChangedEvent;
                this.WirelessOperation.WirelessLinkChangedEvent -= WirelessLinkChangedEvent;
            }
            _disposed = true;
        }

        /// <summary>
        /// Polls the firmware's associated power-management instance about once a second and
        /// requests power state changes. PowerState is written by the poller and read from other
        /// threads without a lock.
        /// </summary>
        public class PowerOperations
        {
            public TargetSystem _parent;

            /// <summary>
            /// Held around each poll pass; no other member of this class takes it.
            /// </summary>
            private Mutex _powerMutex;

            public event PowerStateChanged_D PowerStateChangedEvent;

            /// <summary>
            /// Holds current power state
            /// </summary>
            public PowerState PowerState { get; set; }

            /// <summary>
            /// Copy of the shared connection taken at construction; later changes in Configuration
            /// are not seen here.
            /// </summary>
            private IWsmanConnection _wsmanConnection;

            /// <summary>
            /// The constructor fills it so that GetPowerParameters works before the first poll, and
            /// each successful poll replaces it.
            /// </summary>
            private IManagedInstance associatedPowerManagementServiceInstance;

            private IManagedReference associatedPowerManagementServiceRef;

            /// <summary>
            /// Only this class reads it, to decide whether a pass contacts the firmware.
            /// </summary>
            public bool connected { private get; set; }

            /// <summary>
            /// Fetches the association instance at once, so a failure there leaves the TargetSystem
            /// constructor. PowerState starts Unknown, so the first successful poll that reads
            /// another value raises the change event.
            /// </summary>
            public PowerOperations(TargetSystem targetSystem)
            {
                _parent = targetSystem;
                connected = true;
                _wsmanConnection = Configuration._wsmanConnection;
                associatedPowerManagementServiceRef = _wsmanConnection.NewReference("CIM_AssociatedPowerManagementService");
                associatedPowerManagementServiceInstance = associatedPowerManagementServiceRef.Get();
                _powerMutex = new Mutex();
                this.PowerState = PowerState.Unknown;
            }

            /// <summary>
            /// Each call queues another loop; any such loops share the mutex and the PowerState
            /// property.
            /// </summary>
            public void StartThread()
            {
                ThreadPool.QueueUserWorkItem(GetPowerState);
            }

            /// <summary>
            /// Each pass waits on the shared event, fetches the power state, and raises
            /// PowerStateChangedEvent only when the state differs. logErrors rises by one per
            /// failure and falls by one per success, never below zero. With fail, fail, ok, fail,
            /// fail it goes 1, 2, 1, 2, 3; the state then becomes Unknown, the event is raised and
            /// counting starts again. A connected pass sleeps 1 s in total, a disconnected pass 0.5
            /// s.
            /// </summary>
            public void GetPowerState(object stateinfo)
            {
                uint logErrors = 0;
                while (!_parent._disposed)
                {
                    if (connected)
                    {
                        _powerMutex.WaitOne();
                        try
                        {
                            // Blocks while ChangePowerState has reset the event, so no read falls
                            // into the 20-second settle time; the mutex stays held during that
                            // wait.
                            _parent._manualResetEvent.WaitOne();
                            IManagedReference powerServiceRef = _wsmanConnection.NewReference("CIM_AssociatedPowerManagementService");
                            associatedPowerManagementServiceInstance = powerServiceRef.Get();
                            // A successful fetch steps the count down by one rather than to zero,
                            // so failures scattered among successes can still reach three.
                            logErrors = logErrors == 0 ? logErrors : --logErrors;
                            // The value is parsed from its decimal text and cast straight to the
                            // enum; a non-numeric value throws and counts as a failure.
                            PowerState newPowerState = (PowerState)Convert.ToUInt32(associatedPowerManagementServiceInstance.GetProperty("PowerState").ToString());
                            if (this.PowerState != newPowerState)
                            {
                                this.PowerState = newPowerState;
                                if (PowerStateChangedEvent != null)
                                    PowerStateChangedEvent();
                            }

                        }
                        catch (Exception)
                        {
                            // After the third counted failure the power state falls back to
                            // Unknown.
                            if ((++logErrors) == 3)
                            {
                                this.PowerState = PowerState.Unknown;
                                logErrors = 0;
                                if (PowerStateChangedEvent != null)
                                    PowerStateChangedEvent();
                            }
                        }
                        // Released after the try and catch, on both the success and the failure
                        // path.
                        _powerMutex.ReleaseMutex();
                        Thread.Sleep(500);
                    }
                    Thread.Sleep(500);
                }
            }

            /// <summary>
            /// Sends RequestPowerStateChange for the managed computer system, with the state as its
            /// numeric enum value. Afterwards it resets the shared event, sleeps 20 seconds and
            /// sets it again, holding every poller waiting on it, and this caller, for that time.
            /// If the invoke or the parse throws, the exception leaves before the event is reset.
            /// </summary>
            public uint ChangePowerState(PowerState state)
            {
                IManagedReference powerManagementServiceRef = _wsmanConnection.NewReference("SELECT * FROM CIM_PowerManagementService WHERE Name='Intel(r) AMT Power Management Service'");
                IManagedInstance powerManagementInstance = powerManagementServiceRef.Get();
                IManagedReference computerSystemEPR = _wsmanConnection.NewReference("SELECT * FROM CIM_ComputerSystem WHERE Name='ManagedSystem'");
                powerManagementInstance = powerManagementServiceRef.CreateMethodInput("RequestPowerStateChange");
                powerManagementInstance.SetProperty("PowerState", Convert.ToUInt32(state).ToString());
                powerManagementInstance.SetProperty("ManagedElement", computerSystemEPR);
                powerManagementInstance = powerManagementServiceRef.InvokeMethod(powerManagementInstance);
                uint returnValue = uint.Parse(powerManagementInstance.GetProperty("ReturnValue").ToString());
                _parent._manualResetEvent.Reset();
                Thread.Sleep(20000);
                _parent._manualResetEvent.Set();
                return returnValue;
            }

            /// <summary>
            /// Logs through LogManager directly, not through the parent's LogicLayer, then relies
            /// on ChangePowerState for the request and the 20-second pause.
            /// </summary>
            public bool GracefulShutdown(bool reboot)
            {
                LogManager.WriteOperation(LogLevel.DETAILED, "Attempting graceful shutdown", LogInteraction.FWOperation);
                PowerState state = reboot ? PowerState.GracefulReset : PowerState.GracefulOff;
                return ChangePowerState(state) == 0;
            }

            /// <summary>
            /// Reads PowerState from the cached association instance rather than a fresh request,
            /// and returns its enum description under the key PowerState.
            /// </summary>
            public Dictionary<string, string> GetPowerParameters()
            {
                return new Dictionary<string, string>{{"PowerState", ((PowerState)Convert.ToUInt32(associatedPowerManagementServiceInstance.GetProperty("PowerState").ToString())).GetEnumDescription()}};
            }
        }

        /// <summary>
        /// Handles the opt-in service and the SecIO screen service. It polls the opt-in state about
        /// once a second, invokes StartOptIn, SendOptInCode and CancelOptIn, and writes display and
        /// timeout settings. The cached instances are replaced by the poller and by several methods
        /// without a lock, so a Put sends whichever instance was fetched last.
        /// </summary>
        public class UCTOperations
        {
            public TargetSystem _parent;
            private IWsmanConnection _wsmanConnection;
            private IManagedReference optInServiceRef;
            private IManagedReference secIOServiceRef;
            /// <summary>
            /// Replaced by each successful poll and by GetUCTParameters and GetOptInTimeout;
            /// SetOptInTimeout and SetDefaultTimeout modify this shared copy and Put it.
            /// </summary>
            private IManagedInstance optInServiceInstance;
            /// <summary>
            /// Fetched only at construction and in GetUCTParameters, so ChangeDefaultScreen and
            /// GetNumberOfScreens read the values from the last of those fetches.
            /// </summary>
            private IManagedInstance secIOServiceInstance;
            /// <summary>
            /// Taken only by the opt-in poller, around each pass.
            /// </summary>
            private Mutex _optInMutex;
            public bool connected { private get; set; }

            public event StateChanged_D OptInChangedEvent;

            /// <summary>
            /// Holds the OptIn state
            /// </summary>
            public OptInState OptInState { get; set; }

            /// <summary>
            /// Fetches the SecIO and opt-in instances at once; a failure of either leaves the
            /// TargetSystem constructor. OptInState starts Unknown.
            /// </summary>
            public UCTOperations(TargetSystem targetSystem)
            {
                _parent = targetSystem;
                connected = true;
                _wsmanConnection = Configuration._wsmanConnection;
                secIOServiceRef = _wsmanConnection.NewReference("SELECT * FROM IPS_SecIOService WHERE Name='SecIO'");
                secIOServiceInstance = secIOServiceRef.Get();
                optInServiceRef = _wsmanConnection.NewReference("SELECT * FROM IPS_OptInService WHERE Name='Intel(r) AMT OptIn Service'");
                optInServiceInstance = optInServiceRef.Get();
                this.OptInState = OptInState.Unknown;
                _optInMutex = new Mutex();
            }

            /// <summary>
            /// Each call queues one more polling loop on the thread pool.
            /// </summary>
            public void StartThread()
            {
                ThreadPool.QueueUserWorkItem(GetOptInState);
            }

            /// <summary>
            /// Invokes CancelOptIn method on optin service.
            /// </summary>
            public uint CancelOptIn()
            {
                IManagedInstance input = optInServiceRef.CreateMethodInput("CancelOptIn");
                IManagedInstance output = optInServiceRef.InvokeMethod(input);
                // uint.Parse throws on a ReturnValue that is not numeric.
                return uint.Parse(output.GetProperty("ReturnValue").ToString());
            }

            /// <summary>
            /// Invokes StartOptIn method on optin service
            /// </summary>
            /// <returns>FW return code</returns>
            public uint StartOptIn()
            {
                IManagedInstance input = optInServiceRef.CreateMethodInput("StartOptIn");
                IManagedInstance output = optInServiceRef.InvokeMethod(input);
                return uint.Parse(output.GetProperty("ReturnValue").ToString());
            }

            /// <summary>
            /// Invokes Put method on SecIO service
            /// </summary>
            public void ChangeDefaultScreen(byte currentScreen)
            {
                byte defaultScreen;
                // Firmware below the three-display version has only screens 0 and 1, so 0 becomes
                // 1 and any other value becomes 0. From that version the next screen wraps around
                // the screen count: with 3 screens, 0 goes to 1, 1 to 2 and 2 to 0.
                if (Utilities.CompareVersions(GetCoreVersion(), Support3Displays) < 0)
                    defaultScreen = (byte)((currentScreen == 0) ? 1 : 0);
                else
                    defaultScreen = (byte)((currentScreen + 1) % GetNumberOfScreens());

                SetNewScreen(defaultScreen);
            }

            /// <summary>
            /// Puts the whole cached SecIO instance, so its other cached property values are sent
            /// back as well.
            /// </summary>
            public void SetNewScreen(byte newScreen)
            {
                secIOServiceInstance.SetProperty("DefaultScreen", newScreen.ToString());
                secIOServiceRef.Put(secIOServiceInstance);
            }

            public uint SendCode(uint code)
            {
                IManagedInstance input = optInServiceRef.CreateMethodInput("SendOptInCode");
                input.SetProperty("OptInCode", code.ToString());
                IManagedInstance output = optInServiceRef.InvokeMethod(input);
                return uint.Parse(output.GetProperty("ReturnValue").ToString());
            }

            	/// <summary>
            	/// Refreshes both cached instances first, so these values and later Puts use
            	/// current data. Timeouts are returned as raw text; policy, state and default
            	/// monitor as enum descriptions of their numeric values.
            	/// </summary>
            	public Dictionary<string, string> GetUCTParameters()
		        {
                    optInServiceInstance = optInServiceRef.Get();
                    secIOServiceInstance = secIOServiceRef.Get();
                    return new Dictionary<string, string>
                    {
						{"DisplayTimeout", optInServiceInstance.GetProperty("OptInDisplayTimeout").ToString()},
						{"CodeTimeout", optInServiceInstance.GetProperty("OptInCodeTimeout").ToString()},
						{"OptInPolicy", ((OptInPolicy) Convert.ToUInt32(optInServiceInstance.GetProperty("OptInRequired").ToString())).GetEnumDescription()},
						{"OptInState", ((OptInState) Convert.ToUInt32(optInServiceInstance.GetProperty("OptInState").ToString())).GetEnumDescription()},
						{"DefaultMonitor", ((DefaultScreen)Convert.ToUInt32(secIOServiceInstance.GetProperty("DefaultScreen").ToString())).GetEnumDescription()}
					};
		        }

            /// <summary>
            /// Has the same shape as the power poller: wait on the shared event, fetch, raise
            /// OptInChangedEvent only when the numeric state differs, about 1 s per connected pass.
            /// The error count falls by one per success, and the third counted failure sets the
            /// state to Unknown and resets the count.
            /// </summary>
            public void GetOptInState(object stateinfo)
            {
                uint logErrors = 0;
                while (!_parent._disposed)
                {
                    if (connected)
                    {
                        _optInMutex.WaitOne();
                        try
                        {
                            _parent._manualResetEvent.WaitOne();
                            optInServiceInstance = optInServiceRef.Get();
                            logErrors = logErrors == 0 ? logErrors : --logErrors;

                            // Compares numbers, so a firmware value with no matching enum member
                            // still counts as a change.
                            if ((uint)this.OptInState != Convert.ToUInt32(optInServiceInstance.GetProperty("OptInState").ToString()))
                            {
                                this.OptInState = (OptInState)Convert.ToUInt32(optInServiceInstance.GetProperty("OptInState").ToString());
                                if (OptInChangedEvent != null)
                                    OptInChangedEvent();
                            }

                        }
                        catch (Exception ex)
                        {
                            // A connection failure resets the state at once without waiting for
                            // three errors, and the change event lets the application see Unknown.
                            if ((++logErrors) == 3 || ex.Message == "Unable to connect to the remote server")
                            {
                                this.OptInState = OptInState.Unknown;
                                logErrors = 0;
                                if (OptInChangedEvent != null)
                                    OptInChangedEvent();
                            }
                        }
                        _optInMutex.ReleaseMutex();
                        Thread.Sleep(500);
                    }
                    Thread.Sleep(500);
                }
            }

            /// <summary>
            /// Reads the numeric state from the cached instance without a new request.
            /// </summary>
            public uint GetOptInState()
            {
                return Convert.ToUInt32(optInServiceInstance.GetProperty("OptInState").ToString());
            }

            /// <summary>
            /// Numeric OptInRequired from the cached instance; TargetSystem.GetOptInPolicy casts it
            /// to OptInPolicy.
            /// </summary>
            public uint GetOptInPolicy()
            {
                return Convert.ToUInt32(optInServiceInstance.GetProperty("OptInRequired").ToString());
            }

            /// <summary>
            /// Unlike the two getters above, fetches the instance again before reading, which also
            /// replaces the shared cached copy.
            /// </summary>
            public uint GetOptInTimeout()
            {
                optInServiceInstance = optInServiceRef.Get();
                return Convert.ToUInt32(optInServiceInstance.GetProperty("OptInCodeTimeout").ToString());
            }

            /// <summary>
            /// True when Utilities.CompareVersions ranks the core version at or above
            /// SupportOptInTimeout; each call makes one firmware request.
            /// </summary>
            public bool CheckOptInTimeoutSupport()
            {
                return Utilities.CompareVersions(GetCoreVersion(), SupportOptInTimeout) >= 0;
            }

            /// <summary>
            /// Same check against Support3Displays.
            /// </summary>
            public bool CheckThirdScreenSupport()
            {
                return Utilities.CompareVersions(GetCoreVersion(), Support3Displays) >= 0;
            }

            internal void SetOptInTimeout(uint time)
            {
                // Writes to the instance cached by the last Get, the poller's or GetUCTParameters'.
                optInServiceInstance.SetProperty("OptInCodeTimeout", time.ToString());
                optInServiceRef.Put(optInServiceInstance);
            }

            /// <summary>
            /// Reads the current screen from the cached SecIO instance and passes its numeric value
            /// to the rotating overload.
            /// </summary>
            internal void ChangeDefaultScreen()
            {
                DefaultScreen currentScreen = (DefaultScreen)Convert.ToUInt32(secIOServiceInstance.GetProperty("DefaultScreen").ToString());
                ChangeDefaultScreen((byte)currentScreen);
            }

            /// <summary>
            /// Stores the value as a uint OptInDisplayTimeout; coming from TargetSystem it is
            /// already minutes * 60.
            /// </summary>
            internal void SetDefaultTimeout(int minutes)
            {
                optInServiceInstance.SetProperty("OptInDisplayTimeout", ((uint)minutes));
                optInServiceRef.Put(optInServiceInstance);
            }

            /// <summary>
            /// Nothing is cached, so each version check makes a fresh firmware request.
            /// </summary>
            private string GetCoreVersion()
            {
                IManagedReference softwareIdentityEPR = _wsmanConnection.NewReference("SELECT * FROM CIM_SoftwareIdentity WHERE InstanceID='AMT FW Core Version'");
                IManagedInstance amtFWCoreSoftwareIdentityInstance = softwareIdentityEPR.Get();
                return amtFWCoreSoftwareIdentityInstance.GetProperty("VersionString").ToString();
            }

            /// <summary>
            /// Uses the firmware's NumberOfScreens from the cached SecIO instance when it is not
            /// null. Otherwise it takes 3 screens from the three-display version on and 2 before
            /// it.
            /// </summary>
            private int GetNumberOfScreens()
            {
                IWsmanItem screenCount = secIOServiceInstance.GetProperty("NumberOfScreens");

                if (!screenCount.IsNull)
                    return int.Parse(screenCount.ToString());

                if (Utilities.CompareVersions(GetCoreVersion(), Support3Displays) >= 0)
                    return 3;

                return 2;
            }
        }

        /// <summary>
        /// Manages the port's link control and link preference for wireless. It polls both values
        /// every 80 seconds, hands the link over with SetLinkPreference, reads the WLAN link
        /// protection level and classifies wireless profiles. Most members need _ethernetPortEPR,
        /// which InitWirelessService or GetLinkProtectionLevel sets.
        /// </summary>
        public class WirelessOperations
        {
            /// <summary>
            /// Substring that marks a profile's InstanceID as a user profile in
            /// GetWirelessProfilesState.
            /// </summary>
            private const string InstanceIDUser = "WiFi Endpoint User Settings";

            public TargetSystem _parent;

            /// <summary>
            /// Held around each wireless poll pass; no other member takes it.
            /// </summary>
            private Mutex _wirelessMutex;

            public event WirelessLinkChanged_D WirelessLinkChangedEvent;

            private IWsmanConnection _wsmanConnection;

            /// <summary>
            /// Cached port settings, replaced by the poller, InitWirelessService,
            /// CheckAMTWirelessLink and GetLinkProtectionLevel.
            /// </summary>
            private IManagedInstance _ethernetPortService;

            /// <summary>
            /// Port settings reference taken from the interface configuration, or built by
            /// GetLinkProtectionLevel while it is still null.
            /// </summary>
            private IManagedReference _ethernetPortEPR;

            /// <summary>
            /// Not set in the constructor, so it stays false until StartPolling assigns it.
            /// </summary>
            public bool connected { private get; set; }

            /// <summary>
            /// Set in a pass when either link value moved, so one event covers both.
            /// </summary>
            private bool _changed;

            public LinkControl LinkControl { get; private set; }

            public LinkControl LinkPreference { get; private set; }

            /// <summary>
            /// Unlike the other operation objects, makes no firmware call; the port reference stays
            /// null until InitWirelessService or GetLinkProtectionLevel sets it.
            /// </summary>
            public WirelessOperations(TargetSystem targetSystem)
            {
                _parent = targetSystem;
                _wsmanConnection = Configuration._wsmanConnection;
                _wirelessMutex = new Mutex();
            }

            /// <summary>
            /// Only for the wireless interface: takes the port reference from configuration,
            /// fetches the current settings and resets both link values to None. The next poll then
            /// reports any firmware value other than None as a change. For other interfaces it
            /// returns false and changes nothing.
            /// </summary>
            public bool InitWirelessService()
            {
                if (Configuration.InterfaceSettings.GetInstance().LinkInterface == LinkInterface.Wireless)
                {
                    this._ethernetPortEPR = Configuration.InterfaceSettings.GetInstance().EthernetPortServiceEPR;
                    this._ethernetPortService = _ethernetPortEPR.Get();
                    this.LinkPreference = LinkControl.None;
                    this.LinkControl = LinkControl.None;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Counts the wireless pollers started; only the newest polls, an older one ends at its
            /// next wake.
            /// </summary>
            private int _pollers;

            public void StartThread()
            {
                // The incremented count becomes the new loop's identity, passed as the thread-pool
                // state object.
                ThreadPool.QueueUserWorkItem(GetWirelessLinkState, ++_pollers);
            }

            /// <summary>
            /// With link protection at level 2 on supporting firmware, returns true without reading
            /// the link values. Otherwise it refreshes the port settings and returns true only when
            /// LinkControl and LinkPreference both equal ME, compared as numbers.
            /// </summary>
            public bool CheckAMTWirelessLink()
            {
                if (CheckLinkProtectionSupport())
                    return true;

                _ethernetPortService = _ethernetPortEPR.Get();
                return (int)Convert.ToUInt32(_ethernetPortService.GetProperty("LinkControl").ToString()) == (int)LinkControl.ME &&
                       (int)Convert.ToUInt32(_ethernetPortService.GetProperty("LinkPreference").ToString()) == (int)LinkControl.ME;
            }

            /// <summary>
            /// Checks configuration only: true when the interface settings hold a non-null,
            /// non-empty LanID.
            /// </summary>
            public bool CheckConnectionBetweenProfiles()
            {
                return (!string.IsNullOrEmpty(Configuration.InterfaceSettings.GetInstance().LanID));
            }

            /// <summary>
            /// Sends the preference as its numeric ushort value and the timeout as decimal text,
            /// and returns ReturnValue parsed as uint; _ethernetPortEPR must already be set.
            /// </summary>
            public uint SetLinkPreference(LinkControl link, uint timeout)
            {
                IManagedInstance input = _ethernetPortEPR.CreateMethodInput("SetLinkPreference");
                input.SetProperty("LinkPreference", Convert.ToUInt16(link).ToString());
                input.SetProperty("Timeout", timeout.ToString());
                IManagedInstance output = _ethernetPortEPR.InvokeMethod(input);
                return Convert.ToUInt32(output.GetProperty("ReturnValue").ToString());
            }

            /// <summary>
            /// Enumerates all wireless endpoint settings with the selector filter dialect and no
            /// filter; an empty enumeration returns None at once.
            /// </summary>
            public WirelessProfilesState GetWirelessProfilesState()
            {
                int countIT = 0;
                int countUser = 0;
                IWsmanEnumeration it = _wsmanConnection.NewReference("CIM_WiFiEndpointSettings").Enumerate("http://schemas.dmtf.org/wbem/wsman/1/wsman/SelectorFilter", null);
                if (!it.HasNext)
                    return WirelessProfilesState.None;

                foreach (IWsmanItem item in it)
                {
                    // Profiles whose InstanceID contains the user-settings marker go into countUser;
                    // all others go into countIT.
                    if (item.Object.GetProperty("InstanceID").ToString().Contains(InstanceIDUser))
                        countUser++;
                    else
                        countIT++;
                }
                // With no IT profiles the result is UserProfiles, since the enumeration was not
                // empty. With both kinds, such as 2 IT and 1 user, it is BothITAndUserProfiles;
                // with IT profiles only, ITProfiles.
                if (countIT == 0)
                    return WirelessProfilesState.UserProfiles;
                else if (countUser != 0)
                    return WirelessProfilesState.BothITAndUserProfiles;
                else
                    return WirelessProfilesState.ITProfiles;
            }

            /// <summary>
            /// Runs while its identity still matches _pollers and the parent is not disposed. A
            /// connected pass waits on the shared event, fetches the port settings and raises
            /// WirelessLinkChangedEvent once if either value moved. Errors are counted as in the
            /// other pollers, and the third sets both values to None and raises the event. Every
            /// pass, connected or not, sleeps 80 seconds, so a replaced or disposed loop can linger
            /// that long.
            /// </summary>
            public void GetWirelessLinkState(object poller)
            {
                uint logErrors = 0;
                while ((int)poller == _pollers && !_parent._disposed)
                {
                    // Cleared at the start of every pass so that a change is reported only in the
                    // pass that sees it.
                    _changed = false;
                    if (connected)
                    {
                        _wirelessMutex.WaitOne();
                        try
                        {
                            _parent._manualResetEvent.WaitOne();
                            _ethernetPortService = _ethernetPortEPR.Get();
                            logErrors = logErrors == 0 ? logErrors : --logErrors;

                            if ((int)this.LinkControl != (int)Convert.ToUInt32(_ethernetPortService.GetProperty("LinkControl").ToString()))
                            {
                                this.LinkControl = (LinkControl)Convert.ToUInt32(_ethernetPortService.GetProperty("LinkControl").ToString());
                                _changed = true;
                            }
                            if ((int)LinkPreference != (int)Convert.ToUInt32(_ethernetPortService.GetProperty("LinkPreference").ToString()))
                            {
                                LinkPreference = (LinkControl)Convert.ToUInt32(_ethernetPortService.GetProperty("LinkPreference").ToString());
                                _changed = true;
                            }
                            if (_changed && WirelessLinkChangedEvent != null)
                                WirelessLinkChangedEvent();

                        }
                        catch (Exception)
                        {
                            if ((++logErrors) == 3)
                            {
                                this.LinkControl = LinkControl.None;
                                LinkPreference = LinkControl.None;
                                logErrors = 0;
                                if (WirelessLinkChangedEvent != null)
                                    WirelessLinkChangedEvent();
                            }
                        }
                        _wirelessMutex.ReleaseMutex();
                    }
                    Thread.Sleep(80000);
                }
            }

            /// <summary>
            /// Returns true only when the firmware is at or past the link-protection version and
            /// its level reads exactly 2. It can make three requests, since GetLinkProtectionLevel
            /// repeats the version check.
            /// </summary>
            internal bool CheckLinkProtectionSupport()
            {
                if (Utilities.CompareVersions(
                    SupportLinkProtection,
                    GetCoreVersion()) > 0)
                    return false;

                if (GetLinkProtectionLevel() != 2)
                    return false;

                return true;
            }

            /// <summary>
            /// Returns 1 without asking the firmware when CompareVersions ranks
            /// SupportLinkProtection above the core version. It builds the port reference on first
            /// use when none was configured. A null fetch result or the WS-Addressing routing error
            /// also gives 1, and any other failure is rethrown.
            /// </summary>
            internal uint GetLinkProtectionLevel()
            {
                if (Utilities.CompareVersions(
                    SupportLinkProtection,
                    GetCoreVersion()) > 0)
                    return 1;

                if (this._ethernetPortEPR == null)
                    _ethernetPortEPR = _wsmanConnection.NewReference(
                        "SELECT * FROM AMT_EthernetPortSettings WHERE InstanceID='Intel(r) AMT Ethernet Port Settings 1'");

                try
                {
                    _ethernetPortService = _ethernetPortEPR.Get();
                    if (_ethernetPortService == null)
                        return 1;
                    
                    return uint.Parse(_ethernetPortService.GetProperty("WLANLinkProtectionLevel")
                        .ToString());
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("No route can be determined to reach the destination role defined by the WSAddressing To."))
                        return 1;

                    // A bare throw keeps the original stack trace for the caller's UCTException
                    // wrapper.
                    throw;
                }
            }

            /// <summary>
            /// Needs _ethernetPortEPR to be set; returns the ReturnValue of RestoreLinkProtection
            /// parsed as uint.
            /// </summary>
            internal uint RestoreLinkProtection()
            {
                IManagedInstance input = _ethernetPortEPR.CreateMethodInput("RestoreLinkProtection");
                IManagedInstance output = _ethernetPortEPR.InvokeMethod(input);
                return Convert.ToUInt32(output.GetProperty("ReturnValue").ToString());
            }

            /// <summary>
            /// Makes the same firmware request as UCTOperations.GetCoreVersion, once per call.
            /// </summary>
            private string GetCoreVersion()
            {
                IManagedReference softwareIdentityEPR = _wsmanConnection
                    .NewReference("SELECT * FROM CIM_SoftwareIdentity WHERE InstanceID='AMT FW Core Version'");

                IManagedInstance amtFWCoreSoftwareIdentityInstance = softwareIdentityEPR
                    .Get();

                return amtFWCoreSoftwareIdentityInstance
                    .GetProperty("VersionString").ToString();
            }
        }
    }
}
