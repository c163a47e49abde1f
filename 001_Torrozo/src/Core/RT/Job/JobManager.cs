namespace Torrozo.Core.RT.Job
{
    /// <summary>
    /// Hands out recipe runs. It keeps nothing: the run's owner holds the JobInfo and the
    /// process recorder stores it.
    /// </summary>
    public class JobManager
    {
        public void Initialize()
        {
        }

        public void Terminate()
        {
        }

        /// <summary>
        /// A new run with a new RecipeRunId.
        /// </summary>
        public JobInfo StartJob()
        {
            return new JobInfo();
        }
    }
}
