namespace Torrozo.Core.RT.Simulator
{
    /// <summary>
    /// Fault cases the simulator plays; all off unless SimulatorCaseManager loads them.
    /// </summary>
    public static class ExceptionCase
    {
        public static bool ExLostHeartBeat;
        public static bool ExPumpDoorOpened;
        public static bool ExBackPanelDoorOpened;
        public static bool ExChamberDoorOpend;
        public static bool ExMainContactorOff;
        public static bool ExEmoButtonPushed;
    }
}
