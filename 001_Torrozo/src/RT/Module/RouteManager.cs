using System.Threading;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.Util;
using Torrozo.RT.Properties;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.RT.Module;
using Torrozo.Triton160.RT.Routine.RT;

namespace Torrozo.RT.Module
{
    /// <summary>
    /// The system's start-up and shut-down route. Initialize starts InitRoutine (the PLC entity, or
    /// the simulator's in simulator mode, then the device entity, then PM) and polls it on a job of
    /// its own; once PM runs it is sent Idle, since Init leaves only through that message. A failed
    /// start posts an alarm and stops PM and the PLC entity (InitRoutine.Abort). Terminate runs
    /// TermRoutine, which does nothing yet, then stops PM, the PLC entity and the device entity.
    /// </summary>
    public class RouteManager
    {
        private InitRoutine _initRoutine;
        private PeriodicJob _initJob;

        public void Initialize()
        {
            _initRoutine = new InitRoutine(ModuleName.System.ToString(), "Init");
            _initRoutine.Initalize();
            _initRoutine.Start();
            _initJob = new PeriodicJob(100, MonitorInit, "RouteManager", true, true);
        }

        public void Terminate()
        {
            if (_initJob != null)
                _initJob.Stop();

            TermRoutine termRoutine = new TermRoutine(ModuleName.System.ToString(), "Term");
            termRoutine.Initalize();
            if (termRoutine.Start() == Result.RUN)
            {
                while (termRoutine.Monitor() == Result.RUN)
                    Thread.Sleep(100);
            }

            // InitRoutine.Abort stops PM and the PLC entity only.
            if (_initRoutine != null)
                _initRoutine.Abort();
            Singleton<DeviceEntity>.Instance.Terminate();
        }

        /// <summary>
        /// Polled until the routine ends; false ends the job.
        /// </summary>
        private bool MonitorInit()
        {
            Result ret = _initRoutine.Monitor();
            if (ret == Result.RUN)
                return true;

            if (ret == Result.DONE)
            {
                Singleton<PMEntity>.Instance.PostMsg(PMEntity.MSG.Idle);
            }
            else
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultAlarm, Resources.RTLoadModuleFailed);
                _initRoutine.Abort();
            }
            return false;
        }
    }
}
