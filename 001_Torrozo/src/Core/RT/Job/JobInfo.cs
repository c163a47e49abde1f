using System;

namespace Torrozo.Core.RT.Job
{
    /// <summary>
    /// One recipe run, keyed by RecipeRunId.
    /// </summary>
    public class JobInfo
    {
        public Guid RecipeRunId { get; } = Guid.NewGuid();

        public string RecipeRunningName { get; set; }

        public string RecipeBaseName { get; set; }

        public string ProcessModuleName { get; set; }

        public string LotId { get; set; }

        public DateTime ProcessStartTime { get; set; }

        public DateTime ProcessEndTime { get; set; }

        /// <summary>
        /// Nothing describes a run yet; stored as an empty text.
        /// </summary>
        public string Description { get; } = string.Empty;

        public JobStatus JobResult { get; set; }
    }
}
