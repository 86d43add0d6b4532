/*
 * Declares a byte-backed address-type enumeration and the delegate types that carry power-state,
 * timer, status-bar, connection, panel, wireless, logging and opt-in updates between components.
 */
using System.ComponentModel;

namespace UCT.Utils
{
    /// <summary>
    /// Values start at 1, so a default-initialised Address (0) matches no named member.
    /// </summary>
    public enum Address : byte
    {
        other = 1,
        Host = 2,
        IPV4 = 3,
        IPV6 = 4
    }

    public delegate void UpdatePowerStateDelegate(PowerState pstate);
    /// <summary>
    /// Takes the same BackgroundWorker and DoWorkEventArgs pair as a DoWork handler, plus an object
    /// array for extra arguments.
    /// </summary>
    public delegate void ProgressDelegate(BackgroundWorker worker, DoWorkEventArgs e, object[] obj);

    public delegate void ChangeTimerNoteDelegate(string txt);

    public delegate void DisplayStatusBarDelegate(string msg);
    public delegate void ClearStatusBarDelegate();

    public delegate void Timer_D(TimerStatus status);
    public delegate void Connection_D();
    public delegate void Operation_D();

    public delegate void MoveFocusToCodeFrameDelegate();
    public delegate void ChangeConnectionIcon_D(bool connected);
    public delegate void AdvancePanelDelegate(bool connected);

    public delegate void CodeMonitorPanel_D(bool send);
    public delegate void StatisticsPanel_D(bool known);
    public delegate void TimerSession_D();
    public delegate void OperationPanel_D(bool enablePanel);
    /// <summary>
    /// Fully qualified so that it refers to the two-member ConnectionState declared in UCT.Forms.
    /// </summary>
    public delegate void Connection_panel_D(UCT.Forms.ConnectionState state);
    public delegate void StateChanged_D();
    public delegate void PowerStateChanged_D();
    public delegate void UpdateWirelessStateLabel(LinkControl linkControl, LinkControl linkPref);
    public delegate void WirelessLinkChanged_D();
    public delegate void WriteLog_D(string line, LogInteraction interaction);
    public delegate void UpdateGUIParams_D(bool connected);
    public delegate void UpdateOptInStateLabel(OptInState state);
}
