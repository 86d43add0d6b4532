/*
 * Drives the window for one target system. The constructor fills the choice lists, hooks the log
 * and the logic layer's three state callbacks to labels, and restores the saved connection fields.
 * Connect checks the fields, connects on the window's thread and lists the returned properties.
 * Every later operation goes through RunOperation, which disables the clicked control's group,
 * runs the logic-layer call on a worker and reports its message or error. Callbacks reach the
 * controls only through RunOnWindow, and SetConnected keeps buttons, groups and labels in step
 * with the connection.
 */
using AMT_SW_GUI;
using Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using UCT.Properties;
using UCT.Utils;

namespace UCT.Forms
{
    /// <summary>
    /// The program's window: connection fields, system properties, the live states and every
    /// operation on the connected system.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// One logic layer serves the whole life of the window; its Connected and LinkInterface
        /// values drive which groups SetConnected and RunOperation enable.
        /// </summary>
        private readonly LogicLayer _logicLayer = new LogicLayer();

        public MainForm()
        {
            InitializeComponent();
            // The power choices are listed by hand, so the combo box offers these nine states in
            // this order rather than every value of the enum.
            powerStateComboBox.DataSource = new[] { PowerState.On, PowerState.LightSleep, PowerState.DeepSleep, PowerState.SoftPowerCycle,
                PowerState.HardOff, PowerState.Hibernate, PowerState.SoftOff, PowerState.HardPowerCycle, PowerState.MasterBusReset };
            monitorComboBox.DataSource = Enum.GetValues(typeof(DefaultScreen));
            // Log lines may be written from worker threads, so they are appended to the text box
            // through RunOnWindow; lines written before the window's handle exists reach only the
            // log file.
            LogManager.LineWritten = (line, interaction) => RunOnWindow(() => logTextBox.AppendText(line + Environment.NewLine));
            // The three state callbacks come from the logic layer, possibly off the window's
            // thread, and each only updates its label with the state's enum description.
            _logicLayer.PowerStateChanged = state => RunOnWindow(() => powerStateLabel.Text = state.GetEnumDescription());
            _logicLayer.OptInStateChanged = state => RunOnWindow(() => consentStateLabel.Text = state.GetEnumDescription());
            _logicLayer.WirelessStateChanged = (control, preference) => RunOnWindow(() =>
            {
                linkControlLabel.Text = control.GetEnumDescription();
                linkPreferenceLabel.Text = preference.GetEnumDescription();
            });

            // Restores the connection fields from the saved application settings; the two password
            // boxes are not restored.
            hostTextBox.Text = Settings.Default.HOST_NAME;
            userTextBox.Text = Settings.Default.USER_NAME;
            kerberosCheckBox.Checked = Settings.Default.KRB_ENABLE;
            tlsCheckBox.Checked = Settings.Default.TLS_ENABLE;
            mtlsCheckBox.Checked = Settings.Default.MTLS_ENABLE;
            clientCertificateTextBox.Text = Settings.Default.CLIENT_CERTIFICATE;
            ciraCheckBox.Checked = Settings.Default.USE_CIRA;
            proxyHostTextBox.Text = Settings.Default.PROXY_HOSTNAME;
            proxyPortTextBox.Text = Settings.Default.PROXY_PORT;
            proxyUserTextBox.Text = Settings.Default.PROXY_USERNAME;
            // Starts in the disconnected layout, which also sets the status labels to their
            // not-available texts.
            SetConnected(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Written after base.OnLoad, when the handle exists, so this line appears in the log
            // box as well as the file.
            LogManager.WriteOperation(LogLevel.BASIC, Resources.LOADING_DEFAULT_SETTINGS, LogInteraction.Information);
        }

        private void RunOnWindow(Action action)
        {
            // Queues the action with BeginInvoke instead of running it, so callers on any thread
            // return at once; before the handle exists or after disposal the action is dropped.
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(action);
        }

        private void SetConnected(bool connected)
        {
            connectButton.Enabled = !connected;
            disconnectButton.Enabled = connected;
            consentGroupBox.Enabled = powerGroupBox.Enabled = settingsGroupBox.Enabled = connected;
            // The wireless group needs both a connection and a wireless link interface; on a wired
            // link it stays disabled even while connected.
            wirelessGroupBox.Enabled = connected && _logicLayer.LinkInterface == LinkInterface.Wireless;
            interfaceLabel.Text = "Interface: " + (connected ? _logicLayer.LinkInterface.ToString() : Resources.NOT_AVAILABLE);
            connectionStateLabel.Text = connected ? Resources.CONNECTED_TO + " " + hostTextBox.Text : Resources.DISCONNECT;
            // On disconnect the property list and wireless labels are cleared so nothing from the
            // old system stays on screen.
            if (!connected)
            {
                propertiesListView.Items.Clear();
                linkControlLabel.Text = linkPreferenceLabel.Text = Resources.NOT_AVAILABLE;
            }
        }

        private void ShowProperties(Dictionary<string, string> properties)
        {
            // Clears first so a refresh replaces the list; each entry becomes one row with the key
            // and value as its two columns.
            propertiesListView.Items.Clear();
            foreach (var property in properties)
                propertiesListView.Items.Add(new ListViewItem(new[] { property.Key, property.Value }));
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            // Choosing mTLS also turns TLS on, since the connection is built with TLSEnable set
            // when either box is checked.
            var connection = new Connection
            {
                HostName = hostTextBox.Text.Trim(),
                UserName = userTextBox.Text.Trim(),
                Password = passwordTextBox.Text.ConvertToSecureString(),
                KerberosEnable = kerberosCheckBox.Checked,
                TLSEnable = tlsCheckBox.Checked || mtlsCheckBox.Checked,
                MTLSEnable = mtlsCheckBox.Checked,
                ClientCertificate = clientCertificateTextBox.Text.Trim(),
                CiraEnable = ciraCheckBox.Checked,
                ProxyHost = proxyHostTextBox.Text.Trim(),
                ProxyUserName = proxyUserTextBox.Text.Trim(),
                ProxyPassword = proxyPasswordTextBox.Text.ConvertToSecureString()
            };
            // Validation runs before anything is sent; on the first bad field the error is shown
            // and no connection is attempted, e.g. an empty host name stops here.
            string error = LogicLayer.CheckConnectionFields(connection, proxyPortTextBox.Text.Trim());
            if (error != null)
            {
                MessageManager.ShowErrorMessage(error, Resources.CONNECTION_ERROR);
                return;
            }
            connectionStateLabel.Text = Resources.CONNECTING_TO + " " + connection.HostName;
            Cursor = Cursors.WaitCursor;
            // Connect runs on the window's thread, so the window waits under the wait cursor until
            // it returns; Connect turns its failures into UCTException, which the catch below
            // reports.
            try
            {
                ShowProperties(_logicLayer.Connect(connection));
                SetConnected(true);
            }
            catch (UCTException ex)
            {
                // Resets the layout to disconnected, because a failed Connect leaves no target
                // system behind.
                SetConnected(false);
                MessageManager.ShowErrorMessage(ex.Message, Resources.CONNECTION_ERROR);
            }
            finally
            {
                // Restored in finally so the wait cursor goes away on both success and failure.
                Cursor = Cursors.Default;
            }
        }

        private void disconnectButton_Click(object sender, EventArgs e)
        {
            _logicLayer.Disconnect();
            SetConnected(false);
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            Utilities.DisplayHelpDocument(this);
        }

        /// <summary>
        /// Runs an operation off the window's thread and shows its message; the properties are read
        /// again afterwards when refresh is set.
        /// </summary>
        private void RunOperation(Func<string> operation, bool refresh = false)
        {
            // The group is the parent of the control that has focus, normally the clicked button's
            // group box; it is disabled so the same operation cannot be started twice while it
            // runs.
            Control group = ActiveControl?.Parent;
            if (group != null)
                group.Enabled = false;
            // The operation and any refresh run on the worker; the completion below runs back on
            // the window's thread, where the message boxes are shown.
            _logicLayer.RunInBackground(() =>
            {
                string message = operation();
                // The refresh happens only after the operation succeeded, because a thrown
                // operation skips the rest of this lambda; the list is updated through RunOnWindow
                // since this code is on the worker.
                if (refresh)
                {
                    Dictionary<string, string> properties = _logicLayer.GetSystemProperties();
                    RunOnWindow(() => ShowProperties(properties));
                }
                return message;
            }, (message, error) =>
            {
                // The group is re-enabled only if still connected, so a group does not come back
                // to life after the connection was lost.
                if (group != null)
                    group.Enabled = _logicLayer.Connected;
                if (error != null)
                    MessageManager.ShowErrorMessage(error.Message, Resources.OPERATION_FAILED);
                else
                    MessageManager.ShowInformationMessage(message, Resources.OPERATION_INFORMATION);
            });
        }

        private void startConsentButton_Click(object sender, EventArgs e)
        {
            RunOperation(_logicLayer.StartConsent);
        }

        private void sendCodeButton_Click(object sender, EventArgs e)
        {
            // Control text is read here on the window's thread and only the copied string goes
            // into the worker's lambda; the other handlers follow the same rule for their inputs.
            string code = codeTextBox.Text.Trim();
            RunOperation(() => _logicLayer.SendCode(code));
        }

        private void cancelConsentButton_Click(object sender, EventArgs e)
        {
            RunOperation(_logicLayer.CancelConsent);
        }

        private void changePowerButton_Click(object sender, EventArgs e)
        {
            var state = (PowerState)powerStateComboBox.SelectedItem;
            // Powering on gets its own question text; every other state asks with the state's
            // name, e.g. ending in ": HardOff?".
            string question = state == PowerState.On ? Resources.POWER_ON_MESSAGE_BOX_MESSAGE : Resources.PERFORMING_POWER_OPERATION_LOG + ": " + state + "?";
            // The operation runs only when the user confirms, and the properties are read again
            // afterwards since a power change can alter them.
            if (MessageManager.ShowQuestion(question, Resources.QUESTION_HEADER))
                RunOperation(() => _logicLayer.ChangePowerState(state), true);
        }

        private void gracefulShutdownButton_Click(object sender, EventArgs e)
        {
            if (MessageManager.ShowQuestion(Resources.GRACEFUL_SHUTDOWN_MESSAGE_BOX_MESSAGE, Resources.GRACEFUL_SHUTDOWN_HEADER))
                RunOperation(() => _logicLayer.GracefulShutdown(false), true);
        }

        private void gracefulRebootButton_Click(object sender, EventArgs e)
        {
            if (MessageManager.ShowQuestion(Resources.EXECUTE_GRACEFUL_RESET_MESSAGE + "?", Resources.GRACEFUL_REBOOT_HEADER))
                RunOperation(() => _logicLayer.GracefulShutdown(true), true);
        }

        private void nextMonitorButton_Click(object sender, EventArgs e)
        {
            RunOperation(_logicLayer.SetNextDefaultMonitor, true);
        }

        private void setMonitorButton_Click(object sender, EventArgs e)
        {
            var screen = (DefaultScreen)monitorComboBox.SelectedItem;
            RunOperation(() => _logicLayer.SetDefaultMonitor(screen), true);
        }

        private void displayTimeoutButton_Click(object sender, EventArgs e)
        {
            string minutes = displayTimeoutTextBox.Text.Trim();
            RunOperation(() => _logicLayer.SetDisplayTimeout(minutes), true);
        }

        private void codeTimeoutButton_Click(object sender, EventArgs e)
        {
            string seconds = codeTimeoutTextBox.Text.Trim();
            RunOperation(() => _logicLayer.SetCodeTimeout(seconds), true);
        }

        private void linkMeButton_Click(object sender, EventArgs e)
        {
            RunOperation(() => _logicLayer.SetLinkPreference(LinkControl.ME));
        }

        private void linkHostButton_Click(object sender, EventArgs e)
        {
            RunOperation(() => _logicLayer.SetLinkPreference(LinkControl.Host));
        }

        private void restoreLinkButton_Click(object sender, EventArgs e)
        {
            RunOperation(_logicLayer.RestoreLinkProtection);
        }

        private void wirelessChecksButton_Click(object sender, EventArgs e)
        {
            RunOperation(_logicLayer.GetWirelessDetails);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Disconnect writes its log line while the handle still exists; clearing LineWritten
            // afterwards keeps later log lines from reaching the closing window.
            _logicLayer.Disconnect();
            LogManager.LineWritten = null;
        }
    }
}
