/*
 * Termination routine that does no work: Start returns RUN at once and the first Monitor poll
 * returns DONE, so a caller finishes it in one poll. Initalize always returns true and Abort does
 * nothing.
 */
using Torrozo.Core.Common;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.RT.Module;
using Torrozo.Triton160.RT.PLC;
using Torrozo.RT;

namespace Torrozo.Triton160.RT.Routine.RT
{
    public class TermRoutine : SeqenecRoutine
    {
        #region Extension Property        
        public string Module { get; set; }
        public string Name { get; set; }
        #endregion

        #region Constructor
        public TermRoutine(string module, string name)
        {
            Module = module;
            Name = name;
        }
        #endregion

        #region ISubRoutine Members

        public bool Initalize()
        {
            return true;
        }

        enum INIT
        {
            OpenSlow,
            SlowVenting,
            FastVenting,
            Delay
        }

        public Result Start(params object[] objs)
        {            
            return Result.RUN;
        }

        /// <summary>
        /// No step helper is called, so this routine never waits, times out or fails.
        /// </summary>
        public Result Monitor()
        {

            return Result.DONE;
        }

        public void Abort()
        {
            
        }
        #endregion
    }
}
