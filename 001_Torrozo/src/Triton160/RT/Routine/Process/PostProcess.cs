/*
 * Runs the post-recipe sequence for the process module. Start parses the recipe text into a head
 * and reads purge and vent settings from system config. Monitor is then polled and walks its steps
 * in order: turn RF power off, stop gas flow, close all valves, then either run a pump-and-vent
 * purge cycle or close the pump valve and wait three seconds, and finally vent the chamber and
 * close the vent valve. Notify and Stop write each message to the running job's process record and
 * post it as an event; Stop also raises an error dialog. Exit alerts the operator and closes the
 * recipe record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torrozo.Core.Common;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Torrozo.Core.RT.IOCore;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.RT.Module;
using Torrozo.Triton160.RT.PLC;
using Torrozo.RT;
using Torrozo.Core.Equipment.SusceptorDefine;

namespace Torrozo.Triton160.RT.Routine.Process
{
    public class PostProcess : CommonRoutine
    {
        #region Enums

        /// <summary>
        /// Monitor passes each step the int value of one member as its step id.
        /// </summary>
        private enum RoutineStep
        {
            DelayForTest,
            RFPowerOff,
            StopGasFlow,            
            CloseAllValves,   
            ClosePumpValve,
            DelayWaitValve,
            Loop,
            Pump,
            PumpDelay,
            Vent,
            VentDelay,
            EndLoop,
            ClosePurgeValve,
            VentEndToPrecision,
            VentEndDelay,
            VentEndCloseVentValve,
            End
        }

        #endregion

        #region Extend

        /// <summary>
        /// Set from the first Start argument; Stop puts it in the error dialog text.
        /// </summary>
        public string RecipeName { get; private set; }

        /// <summary>
        /// Raw recipe text from the second Start argument, which Start parses into head.
        /// </summary>
        public string RecipeContex { get; private set; }

        #endregion

        /// <summary>
        /// Recipe head parsed in Start; while it is null, PurgeActive reports true.
        /// </summary>
        private RecipeHead head;

        /// <summary>
        /// Read from system config in Start; the int cast truncates each double, so 2.9 cycles
        /// becomes 2 and -0.5 becomes 0.
        /// </summary>
        private int _purgeCycleCount;
        private int _purgeVentPressure;
        private int _purgePumpPressure;
        private int _purgeVentTimeLimit;
        private int _purgePumpTimeLimit;
        private int _purgeVentStableTime;
        private int _purgePumpStableTime;
        private int _ventTime;

        /// <summary>
        /// True when the head is missing or its PurgeActive text is empty. Otherwise the text goes
        /// through Convert.ToBoolean, which accepts only "true" or "false" in any letter case and
        /// throws FormatException for anything else, such as "1".
        /// </summary>
        private bool PurgeActive
        {
            get
            {
                if (head != null)
                {
                    if (!string.IsNullOrEmpty(head.PurgeActive))
                    {
                        return Convert.ToBoolean(head.PurgeActive);
                    }
                }

                return true;
            }
        }

        #region Constructor

        public PostProcess(string module, string name)
        {
            Module = module;
            Name = name;
            Display = Torrozo.RT.Properties.Resources.PostProcess_PostProcess_PostProcess;
        }

        public bool Initialize()
        {
            InitCommon();
            return true;
        }

        public void Terminate()
        {
        }

        #endregion
        /// <summary>
        /// objs[0] must be the recipe name and objs[1] the recipe text, both strings. Reset and
        /// UpdateSCValue run first, so they happen even when parsing later fails. A parse failure
        /// returns FAIL without calling Stop, so no record entry or dialog is produced. Any
        /// exception, including a short or mistyped argument array, is logged and also returns
        /// FAIL.
        /// </summary>
        public Torrozo.Core.RT.Routine.Result Start(params object[] objs)
        {
            try
            {
                Reset();
                UpdateSCValue();
                RecipeName = (string)objs[0];
                RecipeContex = (string)objs[1];
                List<RecipeStep> stepList;

                if (!Recipe.Parse(RecipeContex, out head, out stepList))
                {
                    return Torrozo.Core.RT.Routine.Result.FAIL;
                }

                _purgeCycleCount = (int) SC.GetValue<double>("ProcessConfig_PurgeCycleCount");
                _purgeVentPressure = (int) SC.GetValue<double>("ProcessConfig_PurgeVentPressure");
                _purgePumpPressure = (int) SC.GetValue<double>("ProcessConfig_PurgePumpPressure");
                _purgeVentTimeLimit = (int) SC.GetValue<double>("ProcessConfig_PurgeVentTimeLimit");
                _purgePumpTimeLimit = (int) SC.GetValue<double>("ProcessConfig_PurgePumpTimeLimit");
                _purgeVentStableTime = (int) SC.GetValue<double>("ProcessConfig_PurgeVentStableTime");
                _purgePumpStableTime = (int) SC.GetValue<double>("ProcessConfig_PurgePumpStableTime");
                // The vent time is read from the System_VentTime entry's Value and truncated to
                // whole units like the purge settings.
                _ventTime = (int)SC.GetSC<double>("System_VentTime").Value;
            }
            catch (Exception ex)
            {
                LOG.Write(ex, "Postprocess Start has exception");

                return Torrozo.Core.RT.Routine.Result.FAIL;
            }

            return Torrozo.Core.RT.Routine.Result.RUN;
        }

        /// <summary>
        /// Polled after Start returns RUN. A step helper that throws RoutineBreakException makes
        /// Monitor return RUN so the next poll resumes, and one that throws RoutineFaildException
        /// makes it return FAIL. DONE is returned only when every call through End completes
        /// without throwing.
        /// </summary>
        public Torrozo.Core.RT.Routine.Result Monitor()
        {
            try
            {
                //仿真情况等待十秒
                if(SC.GetValue<bool>("System_IsSimulatorMode"))
                {
                    // Simulator mode is read on every poll, so the ten-second wait happens only
                    // while the flag is set; otherwise the first step is turning RF off.
                    Delay((int)RoutineStep.DelayForTest, Torrozo.RT.Properties.Resources.PostProcess_Monitor_WaitFor10Seconds,10, Notify,Stop);
                }

                //关射频
                this.RFPowerOff((int)RoutineStep.RFPowerOff, Torrozo.RT.Properties.Resources.PostProcess_Monitor_RFPowerOff, Notify, Stop);

                //所有工艺气体关
                this.StopAllGasFlow((int)RoutineStep.StopGasFlow, Torrozo.RT.Properties.Resources.PostProcess_Monitor_StopAllTheGasFlow, 10, Notify, Stop);

                // 所有气路的阀关
                this.CloseAllValve((int)RoutineStep.CloseAllValves, Torrozo.RT.Properties.Resources.PumpDownRoutine_Monitor_CloseAllTheValves, 10, Notify, Stop);
                // PurgeActive chooses between the purge cycle and a plain pump-valve close; in
                // both cases the chamber is vented afterwards.
                if (PurgeActive)
                {
                    // The calls between Loop and EndLoop form the purge cycle, bracketed with
                    // _purgeCycleCount. It pumps to _purgePumpPressure within _purgePumpTimeLimit
                    // and holds _purgePumpStableTime, then vents to _purgeVentPressure within
                    // _purgeVentTimeLimit and holds _purgeVentStableTime.
                    Loop((int)RoutineStep.Loop, Torrozo.RT.Properties.Resources.CyclePurgeRoutine_Monitor_StartCyclePurge, _purgeCycleCount, Notify, Stop);
                    CyclePump((int)RoutineStep.Pump, Torrozo.RT.Properties.Resources.CyclePurgeRoutine_Monitor_Pumping, _purgePumpPressure, _purgePumpTimeLimit, true, Notify, Stop);
                    Delay((int)RoutineStep.PumpDelay, string.Format(Torrozo.RT.Properties.Resources.PostProcess_Monitor_PumpDelay0Seconds, _purgePumpStableTime), _purgePumpStableTime, Notify, Stop);
                    CycleVent((int)RoutineStep.Vent, Torrozo.RT.Properties.Resources.CyclePurgeRoutine_Monitor_Venting, _purgeVentPressure, _purgeVentTimeLimit, true, Notify, Stop);
                    Delay((int)RoutineStep.VentDelay, string.Format(Torrozo.RT.Properties.Resources.PostProcess_Monitor_VentDelay0Seconds, _purgeVentStableTime), _purgeVentStableTime, Notify, Stop);
                    EndLoop((int)RoutineStep.EndLoop, Notify, Stop);
                }
                else
                {
                    // Without purging, only the pump valve is closed, followed by a fixed
                    // three-second wait.
                    ClosePumpValve((int)RoutineStep.ClosePumpValve, Torrozo.RT.Properties.Resources.StopPumpRoutine_Monitor_ClosePumpValve, valveOpenCloseTimeout, Notify, Stop);
                    Delay((int)RoutineStep.DelayWaitValve,string.Format("delay 3 seconds"), 3, Notify, Stop);
                }
                //回腔体位        
                VentToPrecision((int)RoutineStep.VentEndToPrecision, string.Format(Torrozo.RT.Properties.Resources.VentRountine_Monitor_Vent0Seconds, _ventTime), _ventTime, Notify, Stop);
                // After the timed vent of _ventTime, the chamber vent valve is closed with the
                // same valveOpenCloseTimeout used for the pump valve.
                CloseValve((int)RoutineStep.VentEndCloseVentValve, Torrozo.RT.Properties.Resources.VentRountine_Monitor_VentValve, DeviceModel.ValveChamberVent, valveOpenCloseTimeout, Notify, Stop);
                End((int)RoutineStep.End, Torrozo.RT.Properties.Resources.PostProcess_Monitor_PostProcessFinished, Notify, Stop);
            }
            catch (RoutineBreakException ex)
            {
                return Torrozo.Core.RT.Routine.Result.RUN;
            }
            catch (RoutineFaildException ex)
            {
                return Torrozo.Core.RT.Routine.Result.FAIL;
            }
            return Torrozo.Core.RT.Routine.Result.DONE;
        }

        /// <summary>
        /// Exit always sounds the buzzer and sets the yellow light when a signal tower exists, then
        /// closes the recipe record as Finished, or as Aborted after an aborted run. It reads
        /// CurrentRunningJob without checking for null.
        /// </summary>
        public void Exit()
        {
            if (DeviceModel.SignalTower != null)
            {
                // light and buzzer alert
                DeviceModel.SignalTower.BuzzerBlinking(SC.GetValue<double>("System_BuzzerBlinkingTime"));
                DeviceModel.SignalTower.SetLight(LightType.YELLOW, LightStatus.ON);
            }
            Singleton<ProcessRecorder>.Instance.EndRecipeProcess(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId, Singleton<PMEntity>.Instance.CurrentRunningJob.JobResult == Torrozo.Core.RT.Job.JobStatus.Aborted ? SusceptorStatus.Aborted : SusceptorStatus.Finished);
        }

        /// <summary>
        /// Writes to the record of PMEntity's CurrentRunningJob, which PreProcess.Start sets, then
        /// posts an information event with the module and message. It reads the job without a null
        /// check, so a job must already have been started.
        /// </summary>
        private void Notify(string message)
        {
            Singleton<ProcessRecorder>.Instance.AddRecord(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId, Torrozo.Platform.CarrierDataType.Message, "", "Post process：" + message);
            EV.PostMessage(Module, EventEnum.DefaultInformaiton,new object[]{Module,message});
        }

        /// <summary>
        /// Follows the same record and event path as Notify, logged as an error. It adds a pop-up
        /// whose text names the module, the recipe name from Start and the reason.
        /// </summary>
        private void Stop(string message)
        {
            Singleton<ProcessRecorder>.Instance.AddRecord(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId, Torrozo.Platform.CarrierDataType.Error, "", "post process, exception，" + message);
            EV.PostMessage(Module, EventEnum.DefaultError,new object[]{Module,message});
            EV.PostPopDialogMessage(EventLevel.Error, string.Format(Torrozo.RT.Properties.Resources.PostProcess_Stop_0FailedAfterRunningRecipe, this.Module), string.Format(Torrozo.RT.Properties.Resources.PreProcess_Stop_Recipe0RNFailedReason1, RecipeName, message));
        }

    }
}
