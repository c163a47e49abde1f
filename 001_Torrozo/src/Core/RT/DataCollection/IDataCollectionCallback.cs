using System.Collections.Generic;

namespace Torrozo.Core.RT.DataCollection
{
    /// <summary>
    /// What the program samples into its history: which live values, how often and into which table.
    /// </summary>
    public interface IDataCollectionCallback
    {
        /// <summary>
        /// Samples go to the day's table "yyyyMMdd.&lt;Module&gt;".
        /// </summary>
        string Module { get; }

        /// <summary>
        /// Milliseconds between two samples.
        /// </summary>
        int Period { get; }

        /// <summary>
        /// The DATA keys to sample now; each is a column of the table.
        /// </summary>
        IEnumerable<string> GetKeys();
    }
}
