/*
 * Names the factory-host link states as two enums, control state and communication state, each
 * with fixed integer values from zero.
 */
namespace Torrozo.Triton160.UI.Views
{
    public enum FAControlState
    {
        Unknown = 0,
        EquipmentOffline = 1,
        AttemptOnline = 2,
        HostOffline = 3,
        OnlineLocal = 4,
        OnlineRemote = 5
    }

    public enum FACommunicationState
    {
        Disabled = 0,
        Enabled = 1,
        EnabledNotCommunicating = 2,
        EnabledCommunicating = 3,
        WaitCRA = 4,
        WaitDelay = 5,
        WaitCRFromHost = 6,
    }
}
