namespace Torrozo.Platform
{
    /// <summary>
    /// The kind of a recipe-run record; stored by name in SusceptorData."ItemType".
    /// </summary>
    public enum CarrierDataType
    {
        Message,
        Error,
        ProcessFinished,
        ProcessAborted,
        ProcessStepStart,
        ProcessStepDone,
        ProcessStepPaused,
        ProcessStepResumed,
        ProcessStepSkipped,
        Recipe,
    }
}
