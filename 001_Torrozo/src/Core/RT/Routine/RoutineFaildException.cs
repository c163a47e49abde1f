using System;

namespace Torrozo.Core.RT.Routine
{
    /// <summary>
    /// Thrown when a step failed or timed out; the routine's Monitor then reports FAIL.
    /// </summary>
    public class RoutineFaildException : Exception
    {
    }
}
