namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// The operations RT subscribes by name; the UI sends these names.
    /// </summary>
    public enum TritonOperation
    {
        ReSet,
        DeviceCmd,
        PumpDown,
        StopPumpDown,
        GasFlow,
        StopGasFlow,
        RfPower,
        Vent,
        CyclePurge,
        SetManualMode,
        SetAutoMode,
        Abort,
        SCCommand,
        RunRecipe,
        SkipStep,
        RecipeAbort,
        LeakCheck,
        LeakCheckResultDelete,
    }
}
