using System.ComponentModel;

namespace UCT
{
    /// <summary>
    /// User consent state as IPS_OptInService reports it in OptInState.
    /// </summary>
    public enum OptInState : uint
    {
        [Description("Not Started")]
        NotStarted = 0,
        [Description("Requested")]
        Requested = 1,
        [Description("Displayed")]
        Displayed = 2,
        [Description("Received")]
        Received = 3,
        [Description("In Session")]
        InSession = 4,
        [Description("Unknown")]
        Unknown = 5
    }

    /// <summary>
    /// IPS_OptInService.OptInRequired: for which sessions user consent is needed.
    /// </summary>
    public enum OptInPolicy : uint
    {
        [Description("None")]
        None = 0,
        [Description("KVM")]
        KVM = 1,
        [Description("All")]
        All = 4294967295
    }

    /// <summary>
    /// IPS_SecIOService.DefaultScreen: the monitor that shows the consent code.
    /// </summary>
    public enum DefaultScreen
    {
        [Description("Primary")]
        Primary = 0,
        [Description("Secondary")]
        Secondary = 1,
        [Description("Third")]
        Third = 2
    }

    /// <summary>
    /// AMT_EthernetPortSettings LinkControl and LinkPreference values.
    /// </summary>
    public enum LinkControl
    {
        [Description("None")]
        None = 0,
        [Description("ME")]
        ME = 1,
        [Description("Host")]
        Host = 2
    }

    /// <summary>
    /// The network interface the firmware is reached through.
    /// </summary>
    public enum LinkInterface
    {
        Wired,
        Wireless
    }
}
