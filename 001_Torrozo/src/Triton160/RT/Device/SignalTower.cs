/*
 * Selectors and requested states for IoSignalTower.SetLight, which ignores BUZZER.
 */
namespace Torrozo.Triton160.RT.Device
{
    public enum LightType
    {
        RED = 0,
        GREEN,
        YELLOW,
        BUZZER
    }

    public enum LightStatus
    {
        OFF = 0,
        ON,
        BLINK
    }      
}
