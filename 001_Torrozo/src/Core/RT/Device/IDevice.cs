namespace Torrozo.Core.RT.Device
{
    /// <summary>
    /// A device of the device layer. Initialize runs once, after every configured device exists
    /// and DeviceModel is filled; Monitor runs every cycle of the device entity; Reset runs on an
    /// alarm reset; Terminate at shutdown.
    /// </summary>
    public interface IDevice
    {
        bool Initialize();

        void Terminate();

        void Monitor();

        void Reset();
    }
}
