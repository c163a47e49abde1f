namespace Torrozo.Core.RT.Event
{
    /// <summary>
    /// The framework's event ids; level and text of each are in Config/EventDefine.xml. The
    /// product's own ids (Triton160EventEnum) start at 1000.
    /// </summary>
    public enum EventEnum
    {
        ChamberStateInfo = 1,
        DefaultAlarm,
        DefaultError,
        DefaultInformaiton,
        DefaultOP,
        DefaultOPFA,
        DefaultRecipeAborted,
        DefaultRecipeEnded,
        DefaultRecipeUINotify,
        DefaultWarning,
        GeneralInfo,
        ProcessStepDone,
        ProcessStepStart,
        RecipeAbortDeviceMissDo,
        RecipeAborted,
        RecipeCompleted,
        RecipeDirectAlarm,
        RecipeRunningPause,
        RecipeRunningResume,
        RecipeStart,
        RecipeStepSkipped,
        RecipeSyntaxError,
        RecipeSyntaxErrorRunReady,
        RecipeUpdateAfterRunning,
    }
}
