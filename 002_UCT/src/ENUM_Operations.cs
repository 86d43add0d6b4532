/*
 * Enumerations for KVM status codes, timer state, permissions, power states and wireless profile
 * configuration. Several carry System.ComponentModel Description attributes that hold display
 * text.
 */
using System.ComponentModel;

namespace UCT
{
    public enum WSMAN_KVM_STATUS_CODE
    {
        [Description("success")]
        OK = 0,
        [Description("KVM is Disabled in the MEBx")]
        KVM_DISABLED_IN_MEBX = 1, // KVM is Disabled in the MEBx
        [Description("Failed to perform requested state change")]
        KVM_REQUEST_STATE_CHANGE_FAILED = 2, // Failed to perform requested state change
        [Description("KVM internal error")]
        KVM_ERROR = 3,  // KVM internal error
    }

    public enum TimerStatus
    {
        DISABLE = 0,
        FREEZE = 1,
        RUN = 2
    }

    public enum UCTPermission
    {
        None = 0,
        Admin = 1,
        RemoteControl = 2,
        Redirection = 3,
        Other = 4
    }

    /// <summary>
    /// Several members share Description text: LightSleep and DeepSleep both read "Sleep", and
    /// Other reads "Unknown". Mapping a description back to a member is therefore not one-to-one.
    /// </summary>
    public enum PowerState
    {
        [Description("Unknown")]
        Unknown = 0,
        [Description("Unknown")]
        Other = 1,
        [Description("On")]
        On = 2,
        [Description("Sleep")]
        LightSleep = 3,
        [Description("Sleep")]
        DeepSleep = 4,
        [Description("Power Cycle")]
        SoftPowerCycle = 5,
        [Description("Off")]
        HardOff = 6,
        [Description("Hibernate")]
        Hibernate = 7,
        [Description("Off")]
        SoftOff = 8,
        [Description("Power Cycle")]
        HardPowerCycle = 9,
        [Description("Reset")]
        MasterBusReset = 10,
        [Description("Diagnostic Interrupt")]
        DiagnosticInterrupt = 11,
        [Description("GracefulOff")]
        GracefulOff = 12,
        /// <summary>
        /// Value 13 is skipped, so casting 13 to PowerState gives a value that matches no named
        /// member.
        /// </summary>
        [Description("GracefulReset")]
        GracefulReset = 14,
    }

    /// <summary>
    /// BothITAndUserProfiles (3) equals ITProfiles (1) combined with UserProfiles (2) in bits,
    /// although the enum has no Flags attribute.
    /// </summary>
    public enum WirelessProfilesState
    {
        None = 0,
        ITProfiles = 1,
        UserProfiles = 2,
        BothITAndUserProfiles = 3
    }
}
