namespace Torrozo.Core.RT.Job
{
    /// <summary>
    /// A recipe run's status; stored by name in RecipeRunHistory."SusceptorStatus".
    /// </summary>
    public enum JobStatus
    {
        INPROCESS,
        Processing,
        Processed,
        Aborted,
    }
}
