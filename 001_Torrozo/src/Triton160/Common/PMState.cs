namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// The chamber's states, published as int under PM.CurrentModuleState.
    /// </summary>
    public enum PMState
    {
        Init,
        Idle,
        Error,
        Vent,
        PumpDown,
        StopPumpDown,
        GasFlow,
        StopGasFlow,
        RfPower,
        LeakCheck,
        CyclePurge,
        RunRecipe,
        PreProcess,
        Process,
        PostProcess,
    }
}
