using System;

namespace Torrozo.Core.RT.Routine
{
    /// <summary>
    /// Thrown when a step is still waiting; the routine's Monitor then reports RUN and resumes at
    /// that step on its next call.
    /// </summary>
    public class RoutineBreakException : Exception
    {
    }
}
