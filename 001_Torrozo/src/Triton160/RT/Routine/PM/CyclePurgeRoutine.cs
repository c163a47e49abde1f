/*
 * Runs a cycle purge as a step routine that the caller polls through Monitor. Start must be called
 * first: it resets the routine and loads seven purge settings from system configuration into
 * fields that Monitor then passes to the step helpers. Monitor walks a fixed sequence: it checks
 * that RF is off, checks the pump, closes the valves, loops through pump, settle, vent and settle,
 * then runs a final pump and ends. It maps the routine's break and failure exceptions to RUN and
 * FAIL.
 */
using Torrozo.Common.Util;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.RT.Properties;

namespace Torrozo.Triton160.RT.Routine.PM
{
    public class CyclePurgeRoutine : CommonRoutine
    {
        /// <summary>
        /// Step ids, each passed as the id of one step call in Monitor, in the same order as those
        /// calls.
        /// </summary>
        private enum RoutineStep
        {
            CheckRfOff,
            CheckPumping,
            CloseAllValves,
            Loop,
            Pump,
            PumpDelay,
            Vent,
            VentDelay,
            EndLoop,
            PumpDefault,
            End,
        }

        /// <summary>
        /// Purge settings filled by Start. Configuration holds them as doubles and the casts
        /// truncate, so a stored 2.9 becomes 2.
        /// </summary>
        private int _purgeCycleCount;
        private int _purgeVentPressure;
        private int _purgePumpPressure;
        private int _purgeVentTimeLimit;
        private int _purgePumpTimeLimit;
        private int _purgeVentStableTime;
        private int _purgePumpStableTime;

        public CyclePurgeRoutine(string module, string name)
        {
            Module = module;
            Name = name;
            Display = Resources.CyclePurgeRoutine_CyclePurgeRoutine_CyclePurge;
            bUINotify = true;
        }

        public bool Initialize()
        {
            InitCommon();
            return true;
        }

        public void Terminate()
        {
        }

        public Result Start(params object[] objs)
        {
            Reset();
            UpdateSCValue();
            _purgeCycleCount = (int)SC.GetValue<double>("ProcessConfig_PurgeCycleCount");
            _purgeVentPressure = (int)SC.GetValue<double>("ProcessConfig_PurgeVentPressure");
            _purgePumpPressure = (int)SC.GetValue<double>("ProcessConfig_PurgePumpPressure");
            _purgeVentTimeLimit = (int)SC.GetValue<double>("ProcessConfig_PurgeVentTimeLimit");
            _purgePumpTimeLimit = (int)SC.GetValue<double>("ProcessConfig_PurgePumpTimeLimit");
            _purgeVentStableTime = (int)SC.GetValue<double>("ProcessConfig_PurgeVentStableTime");
            _purgePumpStableTime = (int)SC.GetValue<double>("ProcessConfig_PurgePumpStableTime");
            return Result.RUN;
        }

        public Result Monitor()
        {
            try
            {
                CheckRfOff((int)RoutineStep.CheckRfOff, Resources.StopPumpRoutine_Monitor_CheckIfTheRfIsOn);
                CheckPumpingOn((int)RoutineStep.CheckPumping, Resources.CyclePurgeRoutine_Monitor_CheckIfThePumpValveOpen);
                CloseAllValve((int)RoutineStep.CloseAllValves, Resources.PumpDownRoutine_Monitor_CloseAllTheValves, 10, Notify, Stop);

                // Loop receives the cycle count. The four steps up to EndLoop (pump, settle, vent,
                // settle) form the body it encloses.
                Loop((int)RoutineStep.Loop, Resources.CyclePurgeRoutine_Monitor_StartCyclePurge, _purgeCycleCount, Notify, Stop);
                CyclePump((int)RoutineStep.Pump, Resources.CyclePurgeRoutine_Monitor_Pumping, _purgePumpPressure, _purgePumpTimeLimit, true, Notify, Stop);
                // Settle times come from the stable-time settings; for example, a pump stable time
                // of 5 gives the text "pump delay 5 seconds".
                Delay((int)RoutineStep.PumpDelay, string.Format("pump delay {0} seconds", _purgePumpStableTime), _purgePumpStableTime, Notify, Stop);
                CycleVent((int)RoutineStep.Vent, Resources.CyclePurgeRoutine_Monitor_Venting, _purgeVentPressure, _purgeVentTimeLimit, true, Notify, Stop);
                Delay((int)RoutineStep.VentDelay, string.Format("vent delay {0} seconds", _purgeVentStableTime), _purgeVentStableTime, Notify, Stop);

                EndLoop((int)RoutineStep.EndLoop, Notify, Stop);

                // After the loop, the pump step runs again with the same pressure and time limit,
                // but its flag argument is false.
                CyclePump((int)RoutineStep.PumpDefault, Resources.CyclePurgeRoutine_Monitor_KeepInPumpingStatus, _purgePumpPressure, _purgePumpTimeLimit, false, Notify, Stop);
                End((int)RoutineStep.End, Resources.CyclePurgeRoutine_Monitor_CyclePurgeFinished, Notify, Stop);
            }
            catch (RoutineBreakException)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                return Result.FAIL;
            }

            return Result.DONE;
        }
    }
}
