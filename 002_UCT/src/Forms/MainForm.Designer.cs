namespace UCT.Forms
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox connectionGroupBox;
        private System.Windows.Forms.Label hostLabel;
        private System.Windows.Forms.TextBox hostTextBox;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.TextBox userTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.CheckBox tlsCheckBox;
        private System.Windows.Forms.CheckBox kerberosCheckBox;
        private System.Windows.Forms.CheckBox mtlsCheckBox;
        private System.Windows.Forms.Label clientCertificateLabel;
        private System.Windows.Forms.TextBox clientCertificateTextBox;
        private System.Windows.Forms.CheckBox ciraCheckBox;
        private System.Windows.Forms.Label proxyHostLabel;
        private System.Windows.Forms.TextBox proxyHostTextBox;
        private System.Windows.Forms.Label proxyPortLabel;
        private System.Windows.Forms.TextBox proxyPortTextBox;
        private System.Windows.Forms.Label proxyUserLabel;
        private System.Windows.Forms.TextBox proxyUserTextBox;
        private System.Windows.Forms.Label proxyPasswordLabel;
        private System.Windows.Forms.TextBox proxyPasswordTextBox;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.Button disconnectButton;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Label connectionStateLabel;
        private System.Windows.Forms.GroupBox propertiesGroupBox;
        private System.Windows.Forms.ListView propertiesListView;
        private System.Windows.Forms.GroupBox stateGroupBox;
        private System.Windows.Forms.Label powerStateCaptionLabel;
        private System.Windows.Forms.Label powerStateLabel;
        private System.Windows.Forms.Label consentStateCaptionLabel;
        private System.Windows.Forms.Label consentStateLabel;
        private System.Windows.Forms.Label linkControlCaptionLabel;
        private System.Windows.Forms.Label linkControlLabel;
        private System.Windows.Forms.Label linkPreferenceCaptionLabel;
        private System.Windows.Forms.Label linkPreferenceLabel;
        private System.Windows.Forms.GroupBox consentGroupBox;
        private System.Windows.Forms.Button startConsentButton;
        private System.Windows.Forms.Button cancelConsentButton;
        private System.Windows.Forms.TextBox codeTextBox;
        private System.Windows.Forms.Button sendCodeButton;
        private System.Windows.Forms.GroupBox powerGroupBox;
        private System.Windows.Forms.ComboBox powerStateComboBox;
        private System.Windows.Forms.Button changePowerButton;
        private System.Windows.Forms.Button gracefulShutdownButton;
        private System.Windows.Forms.Button gracefulRebootButton;
        private System.Windows.Forms.GroupBox settingsGroupBox;
        private System.Windows.Forms.Button nextMonitorButton;
        private System.Windows.Forms.ComboBox monitorComboBox;
        private System.Windows.Forms.Button setMonitorButton;
        private System.Windows.Forms.Label displayTimeoutLabel;
        private System.Windows.Forms.TextBox displayTimeoutTextBox;
        private System.Windows.Forms.Button displayTimeoutButton;
        private System.Windows.Forms.Label codeTimeoutLabel;
        private System.Windows.Forms.TextBox codeTimeoutTextBox;
        private System.Windows.Forms.Button codeTimeoutButton;
        private System.Windows.Forms.GroupBox wirelessGroupBox;
        private System.Windows.Forms.Button linkMeButton;
        private System.Windows.Forms.Button linkHostButton;
        private System.Windows.Forms.Button restoreLinkButton;
        private System.Windows.Forms.Button wirelessChecksButton;
        private System.Windows.Forms.Label interfaceLabel;
        private System.Windows.Forms.TextBox logTextBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.connectionGroupBox = new System.Windows.Forms.GroupBox();
            this.hostLabel = new System.Windows.Forms.Label();
            this.hostTextBox = new System.Windows.Forms.TextBox();
            this.userLabel = new System.Windows.Forms.Label();
            this.userTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.tlsCheckBox = new System.Windows.Forms.CheckBox();
            this.kerberosCheckBox = new System.Windows.Forms.CheckBox();
            this.mtlsCheckBox = new System.Windows.Forms.CheckBox();
            this.clientCertificateLabel = new System.Windows.Forms.Label();
            this.clientCertificateTextBox = new System.Windows.Forms.TextBox();
            this.ciraCheckBox = new System.Windows.Forms.CheckBox();
            this.proxyHostLabel = new System.Windows.Forms.Label();
            this.proxyHostTextBox = new System.Windows.Forms.TextBox();
            this.proxyPortLabel = new System.Windows.Forms.Label();
            this.proxyPortTextBox = new System.Windows.Forms.TextBox();
            this.proxyUserLabel = new System.Windows.Forms.Label();
            this.proxyUserTextBox = new System.Windows.Forms.TextBox();
            this.proxyPasswordLabel = new System.Windows.Forms.Label();
            this.proxyPasswordTextBox = new System.Windows.Forms.TextBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.disconnectButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.connectionStateLabel = new System.Windows.Forms.Label();
            this.propertiesGroupBox = new System.Windows.Forms.GroupBox();
            this.propertiesListView = new System.Windows.Forms.ListView();
            this.stateGroupBox = new System.Windows.Forms.GroupBox();
            this.powerStateCaptionLabel = new System.Windows.Forms.Label();
            this.powerStateLabel = new System.Windows.Forms.Label();
            this.consentStateCaptionLabel = new System.Windows.Forms.Label();
            this.consentStateLabel = new System.Windows.Forms.Label();
            this.linkControlCaptionLabel = new System.Windows.Forms.Label();
            this.linkControlLabel = new System.Windows.Forms.Label();
            this.linkPreferenceCaptionLabel = new System.Windows.Forms.Label();
            this.linkPreferenceLabel = new System.Windows.Forms.Label();
            this.consentGroupBox = new System.Windows.Forms.GroupBox();
            this.startConsentButton = new System.Windows.Forms.Button();
            this.cancelConsentButton = new System.Windows.Forms.Button();
            this.codeTextBox = new System.Windows.Forms.TextBox();
            this.sendCodeButton = new System.Windows.Forms.Button();
            this.powerGroupBox = new System.Windows.Forms.GroupBox();
            this.powerStateComboBox = new System.Windows.Forms.ComboBox();
            this.changePowerButton = new System.Windows.Forms.Button();
            this.gracefulShutdownButton = new System.Windows.Forms.Button();
            this.gracefulRebootButton = new System.Windows.Forms.Button();
            this.settingsGroupBox = new System.Windows.Forms.GroupBox();
            this.nextMonitorButton = new System.Windows.Forms.Button();
            this.monitorComboBox = new System.Windows.Forms.ComboBox();
            this.setMonitorButton = new System.Windows.Forms.Button();
            this.displayTimeoutLabel = new System.Windows.Forms.Label();
            this.displayTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.displayTimeoutButton = new System.Windows.Forms.Button();
            this.codeTimeoutLabel = new System.Windows.Forms.Label();
            this.codeTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.codeTimeoutButton = new System.Windows.Forms.Button();
            this.wirelessGroupBox = new System.Windows.Forms.GroupBox();
            this.linkMeButton = new System.Windows.Forms.Button();
            this.linkHostButton = new System.Windows.Forms.Button();
            this.restoreLinkButton = new System.Windows.Forms.Button();
            this.wirelessChecksButton = new System.Windows.Forms.Button();
            this.interfaceLabel = new System.Windows.Forms.Label();
            this.logTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // connectionGroupBox
            this.connectionGroupBox.Location = new System.Drawing.Point(10, 10);
            this.connectionGroupBox.Size = new System.Drawing.Size(310, 460);
            this.connectionGroupBox.Text = "Connection";
            this.Controls.Add(this.connectionGroupBox);
            // hostLabel
            this.hostLabel.Location = new System.Drawing.Point(10, 25);
            this.hostLabel.Size = new System.Drawing.Size(110, 20);
            this.hostLabel.Text = "Host Name / IP";
            this.connectionGroupBox.Controls.Add(this.hostLabel);
            // hostTextBox
            this.hostTextBox.Location = new System.Drawing.Point(125, 22);
            this.hostTextBox.Size = new System.Drawing.Size(170, 22);
            this.connectionGroupBox.Controls.Add(this.hostTextBox);
            // userLabel
            this.userLabel.Location = new System.Drawing.Point(10, 55);
            this.userLabel.Size = new System.Drawing.Size(110, 20);
            this.userLabel.Text = "Username";
            this.connectionGroupBox.Controls.Add(this.userLabel);
            // userTextBox
            this.userTextBox.Location = new System.Drawing.Point(125, 52);
            this.userTextBox.Size = new System.Drawing.Size(170, 22);
            this.connectionGroupBox.Controls.Add(this.userTextBox);
            // passwordLabel
            this.passwordLabel.Location = new System.Drawing.Point(10, 85);
            this.passwordLabel.Size = new System.Drawing.Size(110, 20);
            this.passwordLabel.Text = "Password";
            this.connectionGroupBox.Controls.Add(this.passwordLabel);
            // passwordTextBox
            this.passwordTextBox.Location = new System.Drawing.Point(125, 82);
            this.passwordTextBox.Size = new System.Drawing.Size(170, 22);
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.connectionGroupBox.Controls.Add(this.passwordTextBox);
            // tlsCheckBox
            this.tlsCheckBox.Location = new System.Drawing.Point(10, 112);
            this.tlsCheckBox.Size = new System.Drawing.Size(90, 22);
            this.tlsCheckBox.Text = "TLS";
            this.connectionGroupBox.Controls.Add(this.tlsCheckBox);
            // kerberosCheckBox
            this.kerberosCheckBox.Location = new System.Drawing.Point(100, 112);
            this.kerberosCheckBox.Size = new System.Drawing.Size(100, 22);
            this.kerberosCheckBox.Text = "Kerberos";
            this.connectionGroupBox.Controls.Add(this.kerberosCheckBox);
            // mtlsCheckBox
            this.mtlsCheckBox.Location = new System.Drawing.Point(205, 112);
            this.mtlsCheckBox.Size = new System.Drawing.Size(90, 22);
            this.mtlsCheckBox.Text = "mTLS";
            this.connectionGroupBox.Controls.Add(this.mtlsCheckBox);
            // clientCertificateLabel
            this.clientCertificateLabel.Location = new System.Drawing.Point(10, 145);
            this.clientCertificateLabel.Size = new System.Drawing.Size(110, 20);
            this.clientCertificateLabel.Text = "Client certificate";
            this.connectionGroupBox.Controls.Add(this.clientCertificateLabel);
            // clientCertificateTextBox
            this.clientCertificateTextBox.Location = new System.Drawing.Point(125, 142);
            this.clientCertificateTextBox.Size = new System.Drawing.Size(170, 22);
            this.connectionGroupBox.Controls.Add(this.clientCertificateTextBox);
            // ciraCheckBox
            this.ciraCheckBox.Location = new System.Drawing.Point(10, 172);
            this.ciraCheckBox.Size = new System.Drawing.Size(280, 22);
            this.ciraCheckBox.Text = "CIRA (connect through a proxy)";
            this.connectionGroupBox.Controls.Add(this.ciraCheckBox);
            // proxyHostLabel
            this.proxyHostLabel.Location = new System.Drawing.Point(10, 205);
            this.proxyHostLabel.Size = new System.Drawing.Size(110, 20);
            this.proxyHostLabel.Text = "Proxy host";
            this.connectionGroupBox.Controls.Add(this.proxyHostLabel);
            // proxyHostTextBox
            this.proxyHostTextBox.Location = new System.Drawing.Point(125, 202);
            this.proxyHostTextBox.Size = new System.Drawing.Size(170, 22);
            this.connectionGroupBox.Controls.Add(this.proxyHostTextBox);
            // proxyPortLabel
            this.proxyPortLabel.Location = new System.Drawing.Point(10, 235);
            this.proxyPortLabel.Size = new System.Drawing.Size(110, 20);
            this.proxyPortLabel.Text = "Proxy port";
            this.connectionGroupBox.Controls.Add(this.proxyPortLabel);
            // proxyPortTextBox
            this.proxyPortTextBox.Location = new System.Drawing.Point(125, 232);
            this.proxyPortTextBox.Size = new System.Drawing.Size(170, 22);
            this.connectionGroupBox.Controls.Add(this.proxyPortTextBox);
            // proxyUserLabel
            this.proxyUserLabel.Location = new System.Drawing.Point(10, 265);
            this.proxyUserLabel.Size = new System.Drawing.Size(110, 20);
            this.proxyUserLabel.Text = "Proxy user";
            this.connectionGroupBox.Controls.Add(this.proxyUserLabel);
            // proxyUserTextBox
            this.proxyUserTextBox.Location = new System.Drawing.Point(125, 262);
            this.proxyUserTextBox.Size = new System.Drawing.Size(170, 22);
            this.connectionGroupBox.Controls.Add(this.proxyUserTextBox);
            // proxyPasswordLabel
            this.proxyPasswordLabel.Location = new System.Drawing.Point(10, 295);
            this.proxyPasswordLabel.Size = new System.Drawing.Size(110, 20);
            this.proxyPasswordLabel.Text = "Proxy password";
            this.connectionGroupBox.Controls.Add(this.proxyPasswordLabel);
            // proxyPasswordTextBox
            this.proxyPasswordTextBox.Location = new System.Drawing.Point(125, 292);
            this.proxyPasswordTextBox.Size = new System.Drawing.Size(170, 22);
            this.proxyPasswordTextBox.UseSystemPasswordChar = true;
            this.connectionGroupBox.Controls.Add(this.proxyPasswordTextBox);
            // connectButton
            this.connectButton.Location = new System.Drawing.Point(10, 327);
            this.connectButton.Size = new System.Drawing.Size(90, 28);
            this.connectButton.Text = "Connect";
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            this.connectionGroupBox.Controls.Add(this.connectButton);
            // disconnectButton
            this.disconnectButton.Location = new System.Drawing.Point(105, 327);
            this.disconnectButton.Size = new System.Drawing.Size(90, 28);
            this.disconnectButton.Text = "Disconnect";
            this.disconnectButton.Enabled = false;
            this.disconnectButton.Click += new System.EventHandler(this.disconnectButton_Click);
            this.connectionGroupBox.Controls.Add(this.disconnectButton);
            // helpButton
            this.helpButton.Location = new System.Drawing.Point(200, 327);
            this.helpButton.Size = new System.Drawing.Size(90, 28);
            this.helpButton.Text = "Help";
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            this.connectionGroupBox.Controls.Add(this.helpButton);
            // connectionStateLabel
            this.connectionStateLabel.Location = new System.Drawing.Point(10, 367);
            this.connectionStateLabel.Size = new System.Drawing.Size(290, 20);
            this.connectionStateLabel.Text = "Disconnected";
            this.connectionGroupBox.Controls.Add(this.connectionStateLabel);
            // propertiesGroupBox
            this.propertiesGroupBox.Location = new System.Drawing.Point(330, 10);
            this.propertiesGroupBox.Size = new System.Drawing.Size(310, 300);
            this.propertiesGroupBox.Text = "System properties";
            this.Controls.Add(this.propertiesGroupBox);
            // propertiesListView
            this.propertiesListView.Location = new System.Drawing.Point(10, 22);
            this.propertiesListView.Size = new System.Drawing.Size(290, 268);
            this.propertiesListView.View = System.Windows.Forms.View.Details;
            this.propertiesListView.Columns.Add("Property", 130);
            this.propertiesListView.Columns.Add("Value", 150);
            this.propertiesGroupBox.Controls.Add(this.propertiesListView);
            // stateGroupBox
            this.stateGroupBox.Location = new System.Drawing.Point(330, 320);
            this.stateGroupBox.Size = new System.Drawing.Size(310, 150);
            this.stateGroupBox.Text = "Live state";
            this.Controls.Add(this.stateGroupBox);
            // powerStateCaptionLabel
            this.powerStateCaptionLabel.Location = new System.Drawing.Point(10, 25);
            this.powerStateCaptionLabel.Size = new System.Drawing.Size(120, 20);
            this.powerStateCaptionLabel.Text = "Power state";
            this.stateGroupBox.Controls.Add(this.powerStateCaptionLabel);
            // powerStateLabel
            this.powerStateLabel.Location = new System.Drawing.Point(135, 25);
            this.powerStateLabel.Size = new System.Drawing.Size(165, 20);
            this.powerStateLabel.Text = "n/a";
            this.stateGroupBox.Controls.Add(this.powerStateLabel);
            // consentStateCaptionLabel
            this.consentStateCaptionLabel.Location = new System.Drawing.Point(10, 53);
            this.consentStateCaptionLabel.Size = new System.Drawing.Size(120, 20);
            this.consentStateCaptionLabel.Text = "User consent";
            this.stateGroupBox.Controls.Add(this.consentStateCaptionLabel);
            // consentStateLabel
            this.consentStateLabel.Location = new System.Drawing.Point(135, 53);
            this.consentStateLabel.Size = new System.Drawing.Size(165, 20);
            this.consentStateLabel.Text = "n/a";
            this.stateGroupBox.Controls.Add(this.consentStateLabel);
            // linkControlCaptionLabel
            this.linkControlCaptionLabel.Location = new System.Drawing.Point(10, 81);
            this.linkControlCaptionLabel.Size = new System.Drawing.Size(120, 20);
            this.linkControlCaptionLabel.Text = "Link control";
            this.stateGroupBox.Controls.Add(this.linkControlCaptionLabel);
            // linkControlLabel
            this.linkControlLabel.Location = new System.Drawing.Point(135, 81);
            this.linkControlLabel.Size = new System.Drawing.Size(165, 20);
            this.linkControlLabel.Text = "n/a";
            this.stateGroupBox.Controls.Add(this.linkControlLabel);
            // linkPreferenceCaptionLabel
            this.linkPreferenceCaptionLabel.Location = new System.Drawing.Point(10, 109);
            this.linkPreferenceCaptionLabel.Size = new System.Drawing.Size(120, 20);
            this.linkPreferenceCaptionLabel.Text = "Link preference";
            this.stateGroupBox.Controls.Add(this.linkPreferenceCaptionLabel);
            // linkPreferenceLabel
            this.linkPreferenceLabel.Location = new System.Drawing.Point(135, 109);
            this.linkPreferenceLabel.Size = new System.Drawing.Size(165, 20);
            this.linkPreferenceLabel.Text = "n/a";
            this.stateGroupBox.Controls.Add(this.linkPreferenceLabel);
            // consentGroupBox
            this.consentGroupBox.Location = new System.Drawing.Point(650, 10);
            this.consentGroupBox.Size = new System.Drawing.Size(320, 90);
            this.consentGroupBox.Text = "User consent";
            this.Controls.Add(this.consentGroupBox);
            // startConsentButton
            this.startConsentButton.Location = new System.Drawing.Point(10, 22);
            this.startConsentButton.Size = new System.Drawing.Size(140, 28);
            this.startConsentButton.Text = "Start consent";
            this.startConsentButton.Click += new System.EventHandler(this.startConsentButton_Click);
            this.consentGroupBox.Controls.Add(this.startConsentButton);
            // cancelConsentButton
            this.cancelConsentButton.Location = new System.Drawing.Point(165, 22);
            this.cancelConsentButton.Size = new System.Drawing.Size(140, 28);
            this.cancelConsentButton.Text = "Cancel consent";
            this.cancelConsentButton.Click += new System.EventHandler(this.cancelConsentButton_Click);
            this.consentGroupBox.Controls.Add(this.cancelConsentButton);
            // codeTextBox
            this.codeTextBox.Location = new System.Drawing.Point(10, 57);
            this.codeTextBox.Size = new System.Drawing.Size(140, 22);
            this.consentGroupBox.Controls.Add(this.codeTextBox);
            // sendCodeButton
            this.sendCodeButton.Location = new System.Drawing.Point(165, 54);
            this.sendCodeButton.Size = new System.Drawing.Size(140, 28);
            this.sendCodeButton.Text = "Send code";
            this.sendCodeButton.Click += new System.EventHandler(this.sendCodeButton_Click);
            this.consentGroupBox.Controls.Add(this.sendCodeButton);
            // powerGroupBox
            this.powerGroupBox.Location = new System.Drawing.Point(650, 105);
            this.powerGroupBox.Size = new System.Drawing.Size(320, 90);
            this.powerGroupBox.Text = "Power";
            this.Controls.Add(this.powerGroupBox);
            // powerStateComboBox
            this.powerStateComboBox.Location = new System.Drawing.Point(10, 24);
            this.powerStateComboBox.Size = new System.Drawing.Size(190, 22);
            this.powerStateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.powerGroupBox.Controls.Add(this.powerStateComboBox);
            // changePowerButton
            this.changePowerButton.Location = new System.Drawing.Point(210, 21);
            this.changePowerButton.Size = new System.Drawing.Size(95, 28);
            this.changePowerButton.Text = "Change";
            this.changePowerButton.Click += new System.EventHandler(this.changePowerButton_Click);
            this.powerGroupBox.Controls.Add(this.changePowerButton);
            // gracefulShutdownButton
            this.gracefulShutdownButton.Location = new System.Drawing.Point(10, 54);
            this.gracefulShutdownButton.Size = new System.Drawing.Size(140, 28);
            this.gracefulShutdownButton.Text = "Graceful shutdown";
            this.gracefulShutdownButton.Click += new System.EventHandler(this.gracefulShutdownButton_Click);
            this.powerGroupBox.Controls.Add(this.gracefulShutdownButton);
            // gracefulRebootButton
            this.gracefulRebootButton.Location = new System.Drawing.Point(165, 54);
            this.gracefulRebootButton.Size = new System.Drawing.Size(140, 28);
            this.gracefulRebootButton.Text = "Graceful reboot";
            this.gracefulRebootButton.Click += new System.EventHandler(this.gracefulRebootButton_Click);
            this.powerGroupBox.Controls.Add(this.gracefulRebootButton);
            // settingsGroupBox
            this.settingsGroupBox.Location = new System.Drawing.Point(650, 200);
            this.settingsGroupBox.Size = new System.Drawing.Size(320, 150);
            this.settingsGroupBox.Text = "Consent settings";
            this.Controls.Add(this.settingsGroupBox);
            // nextMonitorButton
            this.nextMonitorButton.Location = new System.Drawing.Point(10, 20);
            this.nextMonitorButton.Size = new System.Drawing.Size(140, 28);
            this.nextMonitorButton.Text = "Next monitor";
            this.nextMonitorButton.Click += new System.EventHandler(this.nextMonitorButton_Click);
            this.settingsGroupBox.Controls.Add(this.nextMonitorButton);
            // monitorComboBox
            this.monitorComboBox.Location = new System.Drawing.Point(10, 55);
            this.monitorComboBox.Size = new System.Drawing.Size(190, 22);
            this.monitorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.settingsGroupBox.Controls.Add(this.monitorComboBox);
            // setMonitorButton
            this.setMonitorButton.Location = new System.Drawing.Point(210, 52);
            this.setMonitorButton.Size = new System.Drawing.Size(95, 28);
            this.setMonitorButton.Text = "Set monitor";
            this.setMonitorButton.Click += new System.EventHandler(this.setMonitorButton_Click);
            this.settingsGroupBox.Controls.Add(this.setMonitorButton);
            // displayTimeoutLabel
            this.displayTimeoutLabel.Location = new System.Drawing.Point(10, 88);
            this.displayTimeoutLabel.Size = new System.Drawing.Size(130, 20);
            this.displayTimeoutLabel.Text = "Display timeout (min)";
            this.settingsGroupBox.Controls.Add(this.displayTimeoutLabel);
            // displayTimeoutTextBox
            this.displayTimeoutTextBox.Location = new System.Drawing.Point(145, 85);
            this.displayTimeoutTextBox.Size = new System.Drawing.Size(55, 22);
            this.settingsGroupBox.Controls.Add(this.displayTimeoutTextBox);
            // displayTimeoutButton
            this.displayTimeoutButton.Location = new System.Drawing.Point(210, 83);
            this.displayTimeoutButton.Size = new System.Drawing.Size(95, 28);
            this.displayTimeoutButton.Text = "Set";
            this.displayTimeoutButton.Click += new System.EventHandler(this.displayTimeoutButton_Click);
            this.settingsGroupBox.Controls.Add(this.displayTimeoutButton);
            // codeTimeoutLabel
            this.codeTimeoutLabel.Location = new System.Drawing.Point(10, 118);
            this.codeTimeoutLabel.Size = new System.Drawing.Size(130, 20);
            this.codeTimeoutLabel.Text = "Code timeout (s)";
            this.settingsGroupBox.Controls.Add(this.codeTimeoutLabel);
            // codeTimeoutTextBox
            this.codeTimeoutTextBox.Location = new System.Drawing.Point(145, 115);
            this.codeTimeoutTextBox.Size = new System.Drawing.Size(55, 22);
            this.settingsGroupBox.Controls.Add(this.codeTimeoutTextBox);
            // codeTimeoutButton
            this.codeTimeoutButton.Location = new System.Drawing.Point(210, 113);
            this.codeTimeoutButton.Size = new System.Drawing.Size(95, 28);
            this.codeTimeoutButton.Text = "Set";
            this.codeTimeoutButton.Click += new System.EventHandler(this.codeTimeoutButton_Click);
            this.settingsGroupBox.Controls.Add(this.codeTimeoutButton);
            // wirelessGroupBox
            this.wirelessGroupBox.Location = new System.Drawing.Point(650, 355);
            this.wirelessGroupBox.Size = new System.Drawing.Size(320, 115);
            this.wirelessGroupBox.Text = "Wireless link";
            this.Controls.Add(this.wirelessGroupBox);
            // linkMeButton
            this.linkMeButton.Location = new System.Drawing.Point(10, 20);
            this.linkMeButton.Size = new System.Drawing.Size(140, 28);
            this.linkMeButton.Text = "Link preference ME";
            this.linkMeButton.Click += new System.EventHandler(this.linkMeButton_Click);
            this.wirelessGroupBox.Controls.Add(this.linkMeButton);
            // linkHostButton
            this.linkHostButton.Location = new System.Drawing.Point(165, 20);
            this.linkHostButton.Size = new System.Drawing.Size(140, 28);
            this.linkHostButton.Text = "Link preference Host";
            this.linkHostButton.Click += new System.EventHandler(this.linkHostButton_Click);
            this.wirelessGroupBox.Controls.Add(this.linkHostButton);
            // restoreLinkButton
            this.restoreLinkButton.Location = new System.Drawing.Point(10, 52);
            this.restoreLinkButton.Size = new System.Drawing.Size(140, 28);
            this.restoreLinkButton.Text = "Restore protection";
            this.restoreLinkButton.Click += new System.EventHandler(this.restoreLinkButton_Click);
            this.wirelessGroupBox.Controls.Add(this.restoreLinkButton);
            // wirelessChecksButton
            this.wirelessChecksButton.Location = new System.Drawing.Point(165, 52);
            this.wirelessChecksButton.Size = new System.Drawing.Size(140, 28);
            this.wirelessChecksButton.Text = "Wireless checks";
            this.wirelessChecksButton.Click += new System.EventHandler(this.wirelessChecksButton_Click);
            this.wirelessGroupBox.Controls.Add(this.wirelessChecksButton);
            // interfaceLabel
            this.interfaceLabel.Location = new System.Drawing.Point(10, 88);
            this.interfaceLabel.Size = new System.Drawing.Size(300, 20);
            this.interfaceLabel.Text = "Interface: n/a";
            this.wirelessGroupBox.Controls.Add(this.interfaceLabel);
            // logTextBox
            this.logTextBox.Location = new System.Drawing.Point(10, 480);
            this.logTextBox.Size = new System.Drawing.Size(960, 210);
            this.logTextBox.Multiline = true;
            this.logTextBox.ReadOnly = true;
            this.logTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.Controls.Add(this.logTextBox);
            // MainForm
            this.ClientSize = new System.Drawing.Size(980, 700);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Text = "User Consent Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
