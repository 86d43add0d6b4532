/*
 * Carries out every job the main window asks for on one connected system and turns results into
 * the messages the window shows. Connect builds the connection, loads the interface settings,
 * checks the certificate, creates the TargetSystem and starts its polling; Disconnect stops the
 * threads, pushes default states and drops the system. Each other operation goes through Run,
 * which refuses when nothing is connected and rewrites any failure as a UCTException with a logged
 * message, and CheckReturnValue turns a non-zero firmware code into such a failure. The window
 * calls these operations through RunInBackground, and the Update methods forward state changes
 * through the three delegates the window sets.
 */
using Common.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UCT.Properties;
using UCT.Utils;

namespace UCT
{
    /// <summary>
    /// Between the main window and TargetSystem: turns each job into firmware calls, gives back the
    /// Resources messages for results and errors, and passes the pollers' changes to the window.
    /// </summary>
    public class LogicLayer
    {
        /// <summary>
        /// Passed as the timeout argument of every SetLinkPreference call made by this layer.
        /// </summary>
        private const uint LinkPreferenceTimeout = 30;
        /// <summary>
        /// Null means not connected; Connected, Run and Disconnect all test it, and Disconnect sets
        /// it back to null.
        /// </summary>
        private TargetSystem _targetSystem;
        /// <summary>
        /// Kept from the last Connect so the connect and disconnect log lines and error messages
        /// can name the host.
        /// </summary>
        private string _hostName;

        /// <summary>
        /// Set by the window; each is invoked with ?. so an unset delegate is skipped.
        /// </summary>
        public UpdatePowerStateDelegate PowerStateChanged;
        public UpdateOptInStateLabel OptInStateChanged;
        public UpdateWirelessStateLabel WirelessStateChanged;

        public bool Connected
        {
            get { return _targetSystem != null; }
        }

        public LinkInterface LinkInterface
        {
            // Read from the InterfaceSettings instance that Connect loads, so the value belongs to
            // the current connection only after Connect has loaded it.
            get { return Configuration.InterfaceSettings.GetInstance().LinkInterface; }
        }

        public void WriteLog(LogLevel level, string message, LogInteraction interaction)
        {
            // Every line goes through LogManager, so it reaches both the log file and the window's
            // log box.
            LogManager.WriteOperation(level, message, interaction);
        }

        public void UpdatePowerState(PowerState state)
        {
            PowerStateChanged?.Invoke(state);
        }

        public void UpdateOptInState(OptInState state)
        {
            // On the wireless link the firmware needs the link while the user is asked for consent.
            if (state == OptInState.Requested && LinkInterface == LinkInterface.Wireless && _targetSystem != null)
                _targetSystem.StartLinkPreferenceThread(true);
            // The window is told after the link thread is started, so the label changes only once
            // the request has been acted on.
            OptInStateChanged?.Invoke(state);
        }

        public void UpdateWirelessDetails(LinkControl linkControl, LinkControl linkPreference)
        {
            WirelessStateChanged?.Invoke(linkControl, linkPreference);
        }

        /// <summary>
        /// Checks the connection fields; returns the message for the first bad one, or null. Sets
        /// ProxyPort from proxyPort, also for the saved settings when the proxy is not used.
        /// </summary>
        public static string CheckConnectionFields(Connection connection, string proxyPort)
        {
            // Checks run in a fixed order and the first failure wins; e.g. an empty host reports
            // the host field even when the password is also empty.
            if (string.IsNullOrEmpty(connection.HostName))
                return string.Format(Resources.EMPTY_FIELD_ERROR, Resources.HOST_STRING);
            Address address = Utilities.CheckAddressFormat(connection.HostName);
            // A host that is neither an IPv4 nor an IPv6 literal must be a valid fully qualified
            // name.
            if (address == Address.other && !Utilities.IsValidFQDN(connection.HostName))
                return Resources.ILLEGAL_ADDRESS_ERROR;
            if (connection.KerberosEnable)
            {
                if (address == Address.IPV4 || address == Address.IPV6)
                    return Resources.ILLEGAL_KERBEROS_HOST_NAME;
            }
            else
            {
                if (string.IsNullOrEmpty(connection.UserName))
                    return string.Format(Resources.EMPTY_FIELD_ERROR, Resources.USER_NAME_STRING);
                if (!Utilities.IsValidUserName(connection.UserName))
                    return string.Format(Resources.ILLEGAL_USERNAME_ERROR, Resources.USER_NAME_STRING);
                if (connection.Password == null || connection.Password.Length == 0)
                    return string.Format(Resources.EMPTY_FIELD_ERROR, Resources.PASSWORD_STRING);
                // The secure password is turned back into a string only for the strength check.
                if (!Utilities.IsStrongPassword(connection.Password.ConvertToString()))
                    return string.Format(Resources.ILLEGAL_PASSWORD_ERROR, Resources.PASSWORD_STRING);
            }
            if (connection.MTLSEnable && string.IsNullOrEmpty(connection.ClientCertificate))
                return string.Format(Resources.EMPTY_FIELD_ERROR, Resources.CLIENT_CERTIFICATE_STRING);
            // The proxy fields are checked only when CIRA is chosen.
            if (connection.CiraEnable)
            {
                if (string.IsNullOrEmpty(connection.ProxyHost))
                    return string.Format(Resources.EMPTY_FIELD_ERROR, Resources.PROXY_HOST_NAME_STRING);
                if (Utilities.CheckAddressFormat(connection.ProxyHost) == Address.other && !Utilities.IsValidFQDN(connection.ProxyHost))
                    return Resources.ILLEGAL_ADDRESS_ERROR;
                if (string.IsNullOrEmpty(proxyPort))
                    return string.Format(Resources.EMPTY_FIELD_ERROR, Resources.PROXY_PORT_STRING);
                // The port must fit an unsigned 16-bit number: "8080" passes, while "70000" or
                // "80a" fails.
                if (!ushort.TryParse(proxyPort, out _))
                    return Resources.ILLEGAL_PORT_FORMAT;
            }
            // Without CIRA a bad or empty port is not an error, and ProxyPort is then left
            // unchanged; a valid one such as "3128" is still stored.
            if (ushort.TryParse(proxyPort, out ushort port))
                connection.ProxyPort = port;
            return null;
        }

        /// <summary>
        /// Connects, asks the user about a certificate issued to another address, starts polling,
        /// saves the settings and returns the system properties.
        /// </summary>
        public Dictionary<string, string> Connect(Connection connection)
        {
            // Set before the try so the failure message in the catch can name the host.
            _hostName = connection.HostName;
            WriteLog(LogLevel.BASIC, Resources.TRYING_TO_CONNECT + " " + _hostName, LogInteraction.Information);
            try
            {
                Configuration.CreateConnection(connection);
                // The interface settings are loaded from the new WS-Man connection, which is what
                // LinkInterface returns from here on.
                Configuration.InterfaceSettings.GetInstance().Load(Configuration._wsmanConnection);
                if (connection.TLSEnable && !CertificateUtils.ValidateCertificate())
                {
                    // The connection is dropped before throwing so a refused certificate leaves
                    // nothing usable behind.
                    Configuration._wsmanConnection = null;
                    throw new UCTException(Resources.CANCEL_CONNECTION_BY_USER);
                }
                _targetSystem = new TargetSystem(this);
                // Polling starts before the properties are read, so state updates flow to the
                // window from this point.
                _targetSystem.StartPolling(true);
                Dictionary<string, string> parameters = _targetSystem.GetConnectionParameters();
                WriteLog(LogLevel.BASIC, Resources.SAVING_PARAMETER_FOR_NEXT_EXECUTION, LogInteraction.Information);
                // The settings are saved only after every step above succeeded, so a failed
                // attempt never overwrites them.
                Utilities.SaveConfigFile(connection);
                WriteLog(LogLevel.BASIC, Resources.SUCCESSFULLY_CONNECTED_TO + " " + _hostName, LogInteraction.Information);
                return parameters;
            }
            catch (Exception ex)
            {
                // Disconnect returns at once when the failure came before the target system was
                // created; otherwise it stops its threads and disposes it.
                Disconnect();
                // A UCTException keeps its own message, such as the user cancelling over the
                // certificate; any other error is wrapped with the host name and the inner
                // exception's message when there is one.
                string message = ex is UCTException ? ex.Message
                    : Resources.FAILED_TO_CONNECT + " " + _hostName + ". " + (ex.InnerException ?? ex).Message;
                WriteLog(LogLevel.BASIC, message, LogInteraction.Error);
                throw new UCTException(message);
            }
        }

        public void Disconnect()
        {
            // Returns when not connected, so the disconnect button and closing the window can both
            // call it.
            if (_targetSystem == null)
                return;
            WriteLog(LogLevel.BASIC, Resources.CANCEL_CONNECTION_PROGRESS_BAR_MESSAGE + _hostName, LogInteraction.Information);
            // Both background threads are stopped before the states are reset, so a poll cannot
            // overwrite the defaults afterwards.
            _targetSystem.StartLinkPreferenceThread(false);
            _targetSystem.StartPolling(false);
            _targetSystem.SetDefaultOptInState();
            _targetSystem.SetDefaultPowerState();
            // The default states are pushed through the delegates so the window's labels show them
            // after disconnecting.
            UpdatePowerState(_targetSystem.GetPowerState());
            UpdateOptInState(_targetSystem.GetOptInState());
            _targetSystem.Dispose();
            // Cleared after Dispose so Connected becomes false and Run refuses further operations.
            _targetSystem = null;
        }

        public Dictionary<string, string> GetSystemProperties()
        {
            return Run(() => _targetSystem.GetConnectionParameters());
        }

        public string StartConsent()
        {
            return Run(() =>
            {
                WriteLog(LogLevel.BASIC, Resources.STARTING_USER_CONSENT_LOG_MESSAGE, LogInteraction.Information);
                // Consent is refused when the policy needs none, and also when it was already
                // received or is in session.
                if (_targetSystem.GetOptInPolicy() == OptInPolicy.None)
                    throw new UCTException(Resources.USER_CONSENT_NOT_REQUIRED);
                OptInState state = _targetSystem.GetOptInState();
                if (state == OptInState.Received || state == OptInState.InSession)
                    throw new UCTException(Resources.USER_CONSENT_ALREADY_OBTAINED);
                // A non-zero return code fails the operation with the code put into the message.
                CheckReturnValue(_targetSystem.StartConsent(), Resources.STARTING_USER_CONSENT_FAILED_ERROR_CODE);
                return Resources.USER_CONSENT_SUCCESS_MESSAGE;
            });
        }

        public string SendCode(string code)
        {
            return Run(() =>
            {
                if (string.IsNullOrEmpty(code))
                    throw new UCTException(string.Format(Resources.EMPTY_FIELD_ERROR, "Code"));
                // The code must parse as an unsigned 32-bit number before it is sent.
                if (!uint.TryParse(code, out uint value))
                    throw new UCTException(Resources.ILLEGAL_PORT_FORMAT);
                CheckReturnValue(_targetSystem.SendCode(value), Resources.OPERATION_FAILED_ERROR_MESSAGE);
                return Resources.USER_CONSENT_SUCCESS_MESSAGE;
            });
        }

        public string CancelConsent()
        {
            return Run(() =>
            {
                WriteLog(LogLevel.BASIC, Resources.CANCELING_USER_CONSENT_LOG_MESSAGE, LogInteraction.Information);
                if (_targetSystem.GetOptInPolicy() == OptInPolicy.None)
                    throw new UCTException(Resources.USER_CONSNET_LOG_NOT_REQUIRED);
                if (_targetSystem.GetOptInState() == OptInState.NotStarted)
                    throw new UCTException(Resources.CANCEL_USER_CONSENT_IN_SESSION_MESSAGE);
                // The link preference thread, started when consent is requested on a wireless
                // link, is stopped before the cancel is sent.
                _targetSystem.StartLinkPreferenceThread(false);
                CheckReturnValue(_targetSystem.CancelConsent(), Resources.CANCEL_USER_CONSENT_FAILURE_ERROR_CODE);
                return string.Format(Resources.CANCEL_USER_CONSENT_SUCCESS, OptInState.NotStarted.GetEnumDescription());
            });
        }

        public string ChangePowerState(PowerState state)
        {
            return Run(() =>
            {
                WriteLog(LogLevel.BASIC, Resources.PERFORMING_POWER_OPERATION_LOG + ": " + state, LogInteraction.Information);
                CheckReturnValue(_targetSystem.ChangePowerState(state), Resources.OPERATION_FAILED_ERROR_MESSAGE);
                return Resources.OPERATION_COMPLETED_SUCCESSFULLY;
            });
        }

        public string GracefulShutdown(bool reboot)
        {
            return Run(() =>
            {
                WriteLog(LogLevel.BASIC, reboot ? Resources.GRACEFUL_REBOOT_LOG_MESSAGE : Resources.GRACEFUL_SHUTDOWN_LOG_MESSAGE, LogInteraction.Information);
                if (!_targetSystem.PerformGracefulShutdown(reboot))
                    throw new UCTException(string.Format(Resources.GRACEFUL_SHUTDOWN_FAILED, string.Empty));
                return Resources.OPERATION_COMPLETED_SUCCESSFULLY;
            });
        }

        /// <summary>
        /// Moves the consent code to the next screen.
        /// </summary>
        public string SetNextDefaultMonitor()
        {
            return Run(() =>
            {
                _targetSystem.SetDefaultMonitor();
                return Resources.OPERATION_COMPLETED_SUCCESSFULLY;
            });
        }

        public string SetDefaultMonitor(DefaultScreen screen)
        {
            return Run(() =>
            {
                // Only the third screen is checked for support before the call; the other screens
                // go straight to the firmware.
                if (screen == DefaultScreen.Third && !_targetSystem.UctOperation.CheckThirdScreenSupport())
                    throw new UCTException(Resources.THIRDSCREEN_NOTSUPPORTED_ERROR);
                _targetSystem.SetDefaultMonitor(screen);
                return Resources.OPERATION_COMPLETED_SUCCESSFULLY;
            });
        }

        public string SetDisplayTimeout(string minutes)
        {
            return Run(() =>
            {
                // The minutes must fit an unsigned 16-bit number, 0 to 65535; anything else fails
                // before any firmware call.
                if (!ushort.TryParse(minutes, out ushort value))
                    throw new UCTException(Resources.ILLEGAL_PORT_FORMAT);
                _targetSystem.SetDefaultTimeout(value);
                return Resources.OPERATION_COMPLETED_SUCCESSFULLY;
            });
        }

        public string SetCodeTimeout(string seconds)
        {
            return Run(() =>
            {
                // The text is parsed before the support check, so a bad value fails without asking
                // the firmware.
                if (!uint.TryParse(seconds, out uint value))
                    throw new UCTException(Resources.ILLEGAL_PORT_FORMAT);
                if (!_targetSystem.UctOperation.CheckOptInTimeoutSupport())
                    throw new UCTException(Resources.SET_TIMEOUT_NOTSUPPRTED_ERROR);
                _targetSystem.SetOptInTimeout(value);
                return Resources.OPERATION_COMPLETED_SUCCESSFULLY;
            });
        }

        public string SetLinkPreference(LinkControl link)
        {
            return Run(() =>
            {
                // Logged at the detailed level as a firmware operation, naming the chosen link.
                WriteLog(LogLevel.DETAILED, "Invoke AMT_EthernetPortSettings.SetLinkPreference( " + link.GetEnumDescription() + " )", LogInteraction.FWOperation);
                CheckReturnValue(_targetSystem.SetLinkPreference(link, LinkPreferenceTimeout), Resources.OPERATION_FAILED_ERROR_MESSAGE);
                return Resources.OPERATION_COMPLETED_SUCCESSFULLY;
            });
        }

        public string RestoreLinkProtection()
        {
            return Run(() =>
            {
                CheckReturnValue(_targetSystem.RestoreLinkProtection(), Resources.OPERATION_FAILED_ERROR_MESSAGE);
                return Resources.OPERATION_COMPLETED_SUCCESSFULLY;
            });
        }

        /// <summary>
        /// The firmware's wireless checks: link protection level, profiles, connection between
        /// profiles and whether the firmware holds the wireless link.
        /// </summary>
        public string GetWirelessDetails()
        {
            // Four queries run in this order and the answers form four lines joined by CR LF; if
            // any query throws, Run reports the failure and no text is returned.
            return Run(() => string.Format("Link protection level: {0}\r\nProfiles: {1}\r\nConnection between profiles: {2}\r\nFirmware wireless link: {3}",
                _targetSystem.GetLinkProtectionLevel(), _targetSystem.GetWirelessProfilesState(),
                _targetSystem.CheckConnectionBetweenProfiles(), _targetSystem.CheckAMTWirelessLink()));
        }

        /// <summary>
        /// Runs a long operation off the window's thread; completed is called on the window's thread
        /// with the result or the error.
        /// </summary>
        public void RunInBackground(Func<string> operation, Action<string, Exception> completed)
        {
            var worker = new BackgroundWorker();
            // An exception thrown by the operation is caught by BackgroundWorker and handed to
            // RunWorkerCompleted as e.Error.
            worker.DoWork += (sender, e) => e.Result = operation();
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // Result is read only when there is no error, because reading Result of a failed
                // run throws; completed therefore gets a null message on failure.
                completed(e.Error == null ? (string)e.Result : null, e.Error);
                // Each worker serves one run and is disposed after its completion callback.
                worker.Dispose();
            };
            // Completion is raised through the synchronization context of the calling thread,
            // which is the window's thread when the window calls this.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A non-zero firmware return value fails the operation with the message that names it.
        /// </summary>
        private static void CheckReturnValue(uint returnValue, string message)
        {
            // Zero means success; any other value, e.g. 1, is formatted into the message and
            // thrown.
            if (returnValue != 0)
                throw new UCTException(string.Format(message, returnValue));
        }

        /// <summary>
        /// Runs one operation on the connected system; any failure comes back as a UCTException
        /// with its message, written to the log.
        /// </summary>
        private T Run<T>(Func<T> operation)
        {
            // Fails before running anything when not connected, with the unable-to-connect
            // message.
            if (_targetSystem == null)
                throw new UCTException(Resources.UNABLE_TO_CONNECT);
            try
            {
                return operation();
            }
            catch (Exception ex)
            {
                // A UCTException keeps its text; any other error uses the failed-operation message
                // with the inner exception's text when present, and the result is logged as an
                // error before being thrown again.
                string message = ex is UCTException ? ex.Message
                    : string.Format(Resources.OPERATION_FAILED_ERROR_MESSAGE, (ex.InnerException ?? ex).Message);
                WriteLog(LogLevel.BASIC, message, LogInteraction.Error);
                throw new UCTException(message);
            }
        }
    }
}
