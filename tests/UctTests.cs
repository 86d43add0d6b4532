using Common.Utils;
using Intel.Management.Wsman;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using UCT;
using UCT.Properties;
using UCT.Utils;
using Xunit;

/// <summary>
/// The UCT jobs through LogicLayer and TargetSystem, as the main window joins them, against the stand-in.
/// </summary>
public class UctTests : IDisposable
{
    /// <summary>
    /// Success message returned by the power and link operations.
    /// </summary>
    private const string OK = "Operation completed successfully.";
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own LogicLayer.
    /// </summary>
    private readonly LogicLayer logic = new LogicLayer();

    private LogicLayer Connect()
    {
        var connection = new Connection { HostName = "127.0.0.1", UserName = "admin", Password = "P@ssw0rd1".ConvertToSecureString() };
        // CheckConnectionFields returns null when the fields are acceptable; "3128" is the proxy
        // port passed as text.
        Assert.Null(LogicLayer.CheckConnectionFields(connection, "3128"));
        logic.Connect(connection);
        return logic;
    }

    /// <summary>
    /// Stops the pollers, so that they do not go on against the next test's stand-in.
    /// </summary>
    public void Dispose()
    {
        logic.Disconnect();
    }

    /// <summary>
    /// Checks the condition every 200 ms and fails with "timed out" once the deadline passes, 15
    /// seconds by default.
    /// </summary>
    private static void WaitFor(Func<bool> condition, int seconds = 15)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(200);
        }
    }

    /// <summary>
    /// Fails the test unless the operation throws UCTException, and returns that exception's
    /// message for comparison with resource strings.
    /// </summary>
    private static string Fails(Func<string> operation)
    {
        return Assert.Throws<UCTException>(() => operation()).Message;
    }

    /// <summary>
    /// Each row gives the fields, the resource key of the expected message (null when the fields
    /// pass), and the resource key of the field name inserted into that message.
    /// </summary>
    [Theory]
    [InlineData("", "admin", "P@ssw0rd1", false, null, "EMPTY_FIELD_ERROR", "HOST_STRING")]
    [InlineData("bad host!", "admin", "P@ssw0rd1", false, null, "ILLEGAL_ADDRESS_ERROR", null)]
    [InlineData("127.0.0.1", "Admin", "P@ssw0rd1", false, null, "ILLEGAL_USERNAME_ERROR", "USER_NAME_STRING")]
    [InlineData("127.0.0.1", "admin", "password1", false, null, "ILLEGAL_PASSWORD_ERROR", "PASSWORD_STRING")]
    [InlineData("127.0.0.1", "", "", true, null, "ILLEGAL_KERBEROS_HOST_NAME", null)]
    [InlineData("amt.example.com", "admin", "P@ssw0rd1", false, "31a8", "ILLEGAL_PORT_FORMAT", null)]
    [InlineData("amt.example.com", "admin", "P@ssw0rd1", false, "3128", null, null)]
    public void ConnectionFieldsAreChecked(string host, string user, string password, bool kerberos, string proxyPort, string message, string field)
    {
        var connection = new Connection { HostName = host, UserName = user, Password = password.ConvertToSecureString(), KerberosEnable = kerberos,
            CiraEnable = proxyPort != null, ProxyHost = "127.0.0.1" };
        // E.g. the first row expects EMPTY_FIELD_ERROR with the HOST_STRING text in place of {0};
        // rows without a field key insert an empty string.
        string expected = message == null ? null : string.Format(Resources.ResourceManager.GetString(message), field == null ? "" : Resources.ResourceManager.GetString(field));
        Assert.Equal(expected, LogicLayer.CheckConnectionFields(connection, proxyPort));
        // For the accepted row, the port text must also have been parsed into ProxyPort.
        if (proxyPort == "3128")
            Assert.Equal(3128, connection.ProxyPort);
    }

    [Fact]
    public void ConnectShowsPropertiesSavesSettingsPollsAndLogs()
    {
        using (new StandIn())
        {
            PowerState? power = null;
            logic.PowerStateChanged = state => power = state;
            var properties = Connect().GetSystemProperties();
            Assert.Equal("11.8.50", properties["CodeVersion"]);
            Assert.Equal("On", properties["PowerState"]);
            Assert.Equal("All", properties["OptInPolicy"]);
            Assert.Equal("Primary", properties["DefaultMonitor"]);
            // Connecting stores the host and the proxy port in the user settings.
            Assert.Equal("127.0.0.1", Settings.Default.HOST_NAME);
            Assert.Equal("3128", Settings.Default.PROXY_PORT);
            WaitFor(() => power == PowerState.On);
            Assert.Contains(Resources.SUCCESSFULLY_CONNECTED_TO + " 127.0.0.1", File.ReadAllText(LogManager.LogFilePath));
            // After Disconnect, operations are refused with UNABLE_TO_CONNECT.
            logic.Disconnect();
            Assert.Equal(Resources.UNABLE_TO_CONNECT, Fails(logic.StartConsent));
        }
    }

    [Fact]
    public void ConnectRefusesAWrongPasswordAndAMissingFirmware()
    {
        var connection = new Connection { HostName = "127.0.0.1", UserName = "admin", Password = "Wr0ng!pass".ConvertToSecureString() };
        Assert.Equal(Resources.FAILED_TO_CONNECT + " 127.0.0.1. Unable to connect to the remote server", Assert.Throws<UCTException>(() => logic.Connect(connection)).Message);
        using (new StandIn())
        {
            Assert.StartsWith(Resources.FAILED_TO_CONNECT, Assert.Throws<UCTException>(() => logic.Connect(connection)).Message);
            Assert.False(logic.Connected);
        }
    }

    [Fact]
    public void DisposedTargetSystemPollsNoMore()
    {
        using (var device = new StandIn())
        {
            Connect();
            logic.Disconnect();
            new TargetSystem(logic).Dispose();
            Thread.Sleep(2000);
            int polls = Regex.Matches(device.Output, "Get CIM_AssociatedPowerManagementService").Count;
            Thread.Sleep(2000);
            Assert.Equal(polls, Regex.Matches(device.Output, "Get CIM_AssociatedPowerManagementService").Count);
        }
    }

    [Fact]
    public void ConsentIsStartedTheDisplayedCodeSentAndCancelled()
    {
        using (var device = new StandIn())
        {
            OptInState? state = null;
            logic.OptInStateChanged = s => state = s;
            Connect();
            Assert.Equal(Resources.USER_CONSENT_SUCCESS_MESSAGE, logic.StartConsent());
            WaitFor(() => state == OptInState.Displayed);
            logic.CancelConsent();
            Assert.Equal(Resources.USER_CONSENT_SUCCESS_MESSAGE, logic.StartConsent());
            WaitFor(() => Regex.Matches(device.Output, @"on screen: (\d{6})").Count == 2);
            string code = Regex.Match(device.Output, @"on screen: (\d{6})", RegexOptions.RightToLeft).Groups[1].Value;
            // An empty code is refused locally. A code chosen to differ from the shown one is
            // refused by the device with status 2066.
            Assert.Equal(string.Format(Resources.EMPTY_FIELD_ERROR, "Code"), Fails(() => logic.SendCode("")));
            Assert.Equal(string.Format(Resources.OPERATION_FAILED_ERROR_MESSAGE, 2066), Fails(() => logic.SendCode(code == "111111" ? "222222" : "111111")));
            Assert.Equal(Resources.USER_CONSENT_SUCCESS_MESSAGE, logic.SendCode(code));
            WaitFor(() => state == OptInState.Received);
            // Once consent is received, starting again is refused. After a cancel returns the
            // state to NotStarted, cancelling again is refused as well.
            Assert.Equal(Resources.USER_CONSENT_ALREADY_OBTAINED, Fails(logic.StartConsent));
            logic.CancelConsent();
            WaitFor(() => state == OptInState.NotStarted);
            Assert.Equal(Resources.CANCEL_USER_CONSENT_IN_SESSION_MESSAGE, Fails(logic.CancelConsent));
        }
    }

    [Fact]
    public void ConsentIsRefusedWhenThePolicyNeedsNone()
    {
        // With the opt-in policy set to 0, the device needs no consent and StartConsent is
        // refused.
        using (new StandIn("--policy", "0"))
            Assert.Equal(Resources.USER_CONSENT_NOT_REQUIRED, Fails(Connect().StartConsent));
    }

    [Fact]
    public void ConsentOnTheWirelessLinkHoldsTheLinkForTheFirmware()
    {
        using (new StandIn("--wired-down"))
        {
            Connect().StartConsent();
            // With the wired link down, the test reads the port settings straight from the device
            // and waits until LinkControl reads "1" after consent starts.
            IManagedReference port = Configuration._wsmanConnection.NewReference("SELECT * FROM AMT_EthernetPortSettings WHERE InstanceID='Intel(r) AMT Ethernet Port Settings 1'");
            WaitFor(() => port.Get().GetProperty("LinkControl").ToString() == "1");
        }
    }

    [Fact]
    public void PowerStateFollowsGracefulShutdownAndChange()
    {
        using (var device = new StandIn())
        {
            PowerState? power = null;
            logic.PowerStateChanged = state => power = state;
            Connect();
            Assert.Equal(OK, logic.GracefulShutdown(false));
            WaitFor(() => power == PowerState.SoftOff);
            Assert.Equal(OK, logic.ChangePowerState(PowerState.On));
            WaitFor(() => power == PowerState.On);
            device.Dispose();
            WaitFor(() => power == PowerState.Unknown);
        }
    }

    [Fact]
    public void ConsentSettingsAreKeptByTheFirmware()
    {
        using (new StandIn())
        {
            Connect();
            logic.SetDefaultMonitor(DefaultScreen.Secondary);
            Assert.Equal("Secondary", logic.GetSystemProperties()["DefaultMonitor"]);
            logic.SetNextDefaultMonitor();
            Assert.Equal("Third", logic.GetSystemProperties()["DefaultMonitor"]);
            // The display timeout reads back as 300 for "5", sixty times the given number; the
            // code timeout reads back unchanged. Non-numeric input is refused with the port format
            // message.
            logic.SetDisplayTimeout("5");
            logic.SetCodeTimeout("60");
            var properties = logic.GetSystemProperties();
            Assert.Equal("300", properties["DisplayTimeout"]);
            Assert.Equal("60", properties["CodeTimeout"]);
            Assert.Equal(Resources.ILLEGAL_PORT_FORMAT, Fails(() => logic.SetDisplayTimeout("five")));
        }
    }

    [Fact]
    public void ConsentSettingsTheFirmwareVersionLacksAreRefused()
    {
        using (new StandIn("--version", "6.0.0"))
        {
            Connect();
            // On version 6.0.0 the third screen and the code timeout are refused, and the next
            // monitor after Primary is Secondary.
            Assert.Equal(Resources.THIRDSCREEN_NOTSUPPORTED_ERROR, Fails(() => logic.SetDefaultMonitor(DefaultScreen.Third)));
            Assert.Equal(Resources.SET_TIMEOUT_NOTSUPPRTED_ERROR, Fails(() => logic.SetCodeTimeout("60")));
            logic.SetNextDefaultMonitor();
            Assert.Equal("Secondary", logic.GetSystemProperties()["DefaultMonitor"]);
            logic.Disconnect();
        }
        // A version without dots cannot be compared, so the next-monitor call fails with that
        // text.
        using (new StandIn("--version", "11"))
            Assert.Equal("Failed to compare versions. Check if the versions are in a correct format.", Fails(Connect().SetNextDefaultMonitor));
    }

    [Fact]
    public void WirelessLinkIsShownChangedAndChecked()
    {
        using (new StandIn("--wired-down"))
        {
            LinkControl? control = null;
            logic.WirelessStateChanged = (linkControl, linkPreference) => control = linkControl;
            Connect();
            // With the wired link down, the connection reports the wireless interface, and the
            // poller reports the link held by the host.
            Assert.Equal(LinkInterface.Wireless, logic.LinkInterface);
            WaitFor(() => control == LinkControl.Host);
            Assert.Equal(OK, logic.SetLinkPreference(LinkControl.ME));
            // The details are plain text lines; the test checks four of them after the link
            // preference moves to the firmware.
            string details = logic.GetWirelessDetails();
            Assert.Contains("Link protection level: 2", details);
            Assert.Contains("Profiles: BothITAndUserProfiles", details);
            Assert.Contains("Connection between profiles: True", details);
            Assert.Contains("Firmware wireless link: True", details);
            Assert.Equal(OK, logic.RestoreLinkProtection());
        }
    }

    [Fact]
    public void HelpOpensTheHelpFileInTheViewer()
    {
        string folder = Path.Combine(Path.GetTempPath(), "uct-help-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // The viewer is a shell script that writes its arguments to opened.txt, so the test can
        // see what path it was given.
        string opened = Path.Combine(folder, "opened.txt"), viewer = Path.Combine(folder, "viewer.sh");
        // An empty placeholder help file is placed next to the test binaries, where the test
        // expects the viewer to be pointed.
        string help = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserConsentTool.chm");
        File.WriteAllText(help, "help");
        File.WriteAllText(viewer, "#!/bin/sh\necho \"$@\" > " + opened + "\n");
        Process.Start("chmod", "+x " + viewer).WaitForExit();
        string current = Directory.GetCurrentDirectory();
        // The viewer is chosen through MONO_HELP_VIEWER, and the working directory is moved into
        // the temporary folder.
        Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
        Directory.SetCurrentDirectory(folder);
        try
        {
            // On a thread of its own, so that a "help file does not exist" message box cannot hold the test.
            new Thread(() => Utilities.DisplayHelpDocument(null)) { IsBackground = true }.Start();
            WaitFor(() => File.Exists(opened));
            Assert.Contains(help, File.ReadAllText(opened));
        }
        finally
        {
            // The working directory is restored and the placeholder help file is deleted even when
            // the assertions fail.
            Directory.SetCurrentDirectory(current);
            File.Delete(help);
        }
    }
}
