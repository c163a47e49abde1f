namespace Torrozo.Core.RT.Routine
{
    /// <summary>
    /// The outcome of a routine and of one of its steps.
    /// </summary>
    public enum Result
    {
        RUN,
        DONE,
        FAIL,
        TIMEOUT,
    }
}
