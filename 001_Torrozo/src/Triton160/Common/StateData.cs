namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// Data key names PM publishes; ToString() of a member is the key after the module.
    /// </summary>
    public enum StateData
    {
        IsAutoMode,
        CurrentModuleState,
        IsPumpingOkForProcess,
        IsGasFlowingOkForProcess,
        CycleEclapseTime,
        StepEclapseRfTime,
        StepEclapseTime,
        StepTotalTime,
        RiepeStatus,
        RecipeElpasedTime,
        LeakCheckElapseTime,
        Alarm,
        RiepeRemainStep,
        CurrentRecipeName,
        TotalCycleCount,
        RealRecipeName,
        CurrentLotName,
    }
}
