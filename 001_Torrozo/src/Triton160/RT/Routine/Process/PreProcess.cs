/*
 * Prepares the process module to run a recipe. LoadRecipe is called first with the recipe name,
 * text and lot; it parses the text and stores the head and step list. Start then checks the base
 * pressure, pump-down limit and maintenance alarms, creates the job in JobManager, makes it
 * PMEntity's current job, and opens its process record and recipe history. Monitor is polled
 * through the door and dry pump checks, closing all valves, opening the pumping valve and waiting
 * for base pressure, reporting through Notify or Stop. Abort ends the record as aborted.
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


namespace Torrozo.Triton160.RT.Routine.Process
{
    public class PreProcess : CommonRoutine
    {
        /// <summary>
        /// Monitor casts these members to int and passes them as step ids.
        /// </summary>
        public enum Routine
        {
            DelayForTest,
            CheckDoor,
            CheckDryPump,
            CloseAllVavle,
            OpenPumpingValve,
            CheckVAC,
            SetRfMatchMode,
            SetElectrodeTemp,
            End
        }

        #region Prop
        
        public string CurrentRecipeBaseName { get; private set; }
        
        public string CurrentRecipeRunningName { get; private set; }
        
        public string CurrentRecipeContent { get; private set; }
        
        public string CurrentLotName { get; set; }

        public List<RecipeStep> CurrentRecipeStepList { get; set; }

        /// <summary>
        /// Filled by LoadRecipe; while it is null, BasePressure and PumpDownLimit fall back to
        /// system config.
        /// </summary>
        public RecipeHead CurrentRecipeHead { get; set; }
        
        private double BasePressure
        {
            get
            {
                if (CurrentRecipeHead != null)
                {
                    if (!string.IsNullOrEmpty(CurrentRecipeHead.BasePressure))
                    {
                        var p=Convert.ToDouble(CurrentRecipeHead.BasePressure);
                        if (p > 0 && p < 750000)
                            return p;
                    }
                }
                return SC.GetValue<double>("System_PumpBasePressure");
            }
        }

        /// <summary>
        /// Same pattern with the open range 0 to 600 and System_PumpTimeLimit as fallback: "30"
        /// gives 30, while "600" falls back.
        /// </summary>
        private double PumpDownLimit
        {
            get
            {
                if (CurrentRecipeHead != null)
                {
                    if (!string.IsNullOrEmpty(CurrentRecipeHead.PumpDownLimit))
                    {
                        var p = Convert.ToDouble(CurrentRecipeHead.PumpDownLimit);
                        if (p > 0 && p < 600)
                            return p;
                    }
                }
                return SC.GetValue<double>("System_PumpTimeLimit");
            }
        }

        #endregion

        #region Constructor

        public PreProcess(string module, string name)
        {
            Module = module;
            Name = name;
            Display = "Pre Process";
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
        /// param must hold the base name, recipe text and lot name in that order. The running name
        /// is a local yyyyMMddHHmmss timestamp, a hyphen and the base name. It is built before
        /// parsing so the failure message can name it. On a parse failure, the head and step list
        /// keep whatever an earlier successful load stored.
        /// </summary>
        public Torrozo.Core.RT.Routine.Result LoadRecipe(params object[] param)
        {
            this.CurrentRecipeBaseName = (string)param[0];
            this.CurrentRecipeContent = (string)param[1];
            this.CurrentLotName = (string)param[2];
            this.CurrentRecipeRunningName = string.Format("{0}-{1}", DateTime.Now.ToString("yyyyMMddHHmmss"), this.CurrentRecipeBaseName);
            List<RecipeStep> stepList = null;
            RecipeHead head = null;
            if (!Recipe.Parse(this.CurrentRecipeContent, out head, out stepList))
            {
                // do alarm
                Stop(string.Format(Torrozo.RT.Properties.Resources.PreProcess_LoadRecipe_LoadRecipe0Failed, CurrentRecipeRunningName));
                return Torrozo.Core.RT.Routine.Result.FAIL;
            }

            this.CurrentRecipeStepList = stepList;
            this.CurrentRecipeHead = head;
            return Torrozo.Core.RT.Routine.Result.DONE;
        }

        /// <summary>
        /// Validation runs before any job exists, so a failure here only posts the event and dialog
        /// from Stop. Each property is re-read for each check, and the config fallback is checked
        /// too, so a configured base pressure of 0 also fails. A recipe pump-down limit of 0.005
        /// passes the property's range but fails here because it is not above 0.01.
        /// </summary>
        public Torrozo.Core.RT.Routine.Result Start(params object[] param)
        {
            try {
              
                if (BasePressure <= 0 || BasePressure >= 760000)
                {
                    Stop(string.Format(Torrozo.RT.Properties.Resources.PreProcess_Start_BasePressure0NotValid, BasePressure));
                    return Torrozo.Core.RT.Routine.Result.FAIL;
                }
                if (PumpDownLimit <= 0.01 || PumpDownLimit >= 600)
                {
                    Stop(string.Format(Torrozo.RT.Properties.Resources.PreProcess_Start_PumpDownLimit0NotValid, PumpDownLimit));
                    return Torrozo.Core.RT.Routine.Result.FAIL;
                }

                // Pump or RF on-time statistics block the run only when maintenance is due and its
                // alarm is enabled; a missing statistics object skips the check.
                if (DeviceModel.StatisticsPumpOnTime != null && DeviceModel.StatisticsPumpOnTime.IsPMNeeded && DeviceModel.StatisticsPumpOnTime.EnableAlarm)
                {
                    Stop(string.Format(Torrozo.RT.Properties.Resources.PreProcess_Start_CanNotRunRecipeBecausePumpPMNeeded));
                    return Torrozo.Core.RT.Routine.Result.FAIL;
                }

                if (DeviceModel.StatisticsRfOnTime != null && DeviceModel.StatisticsRfOnTime.IsPMNeeded && DeviceModel.StatisticsRfOnTime.EnableAlarm)
                {
                    Stop(string.Format(Torrozo.RT.Properties.Resources.PreProcess_Start_CanNotRunRecipeBecauseRFPMNeeded));
                    return Torrozo.Core.RT.Routine.Result.FAIL;
                }

                // The job becomes PMEntity's current job before Reset and recording start, so
                // Notify, Stop and later PostProcess find a job to write to.
                var jobInfo = Singleton<Torrozo.Core.RT.Job.JobManager>.Instance.StartJob();

                jobInfo.RecipeBaseName = CurrentRecipeBaseName;
                jobInfo.RecipeRunningName = CurrentRecipeRunningName;
                jobInfo.JobResult = Torrozo.Core.RT.Job.JobStatus.INPROCESS;
                jobInfo.ProcessModuleName = Torrozo.Triton160.Common.ModuleName.PM.ToString();
                jobInfo.ProcessStartTime = DateTime.Now;
                jobInfo.LotId = CurrentLotName;
                Singleton<PMEntity>.Instance.CurrentRunningJob = jobInfo;
                Reset();
                UpdateSCValue();
                Singleton<ProcessRecorder>.Instance.BeginNewProcess(jobInfo);

                // The history entry is keyed by the timestamped running name built in LoadRecipe.
                Singleton<RecipeFileManager>.Instance.SaveRecipeHistory(Torrozo.Triton160.Common.ModuleName.Triton160.ToString(), CurrentRecipeRunningName, CurrentRecipeContent,true);
            }
            catch (Exception ex)
            {
                LOG.Write(ex, "Preprocess Start has exception");

                // Any exception in Start is logged and rethrown to the caller rather than turned
                // into FAIL.
                throw ex;
            }

            return Torrozo.Core.RT.Routine.Result.RUN;
        }

        /// <summary>
        /// Follows the routine protocol: RUN while a step throws RoutineBreakException, FAIL on
        /// RoutineFaildException, and DONE after End. Any other exception is logged and rethrown.
        /// </summary>
        public Torrozo.Core.RT.Routine.Result Monitor()
        {
            // CheckVAC receives the pump-down limit truncated to an int, so 59.9 becomes 59.
            try
            {
                /*2. 检查Door*/
                this.CheckDoor((int)Routine.CheckDoor, Torrozo.RT.Properties.Resources.PumpDownRoutine_Monitor_CheckDoorStatus, Notify, Stop);

                /*3. 检查Dry Pump*/
                this.CheckDryPump((int)Routine.CheckDryPump, Torrozo.RT.Properties.Resources.PumpDownRoutine_Monitor_CheckPumpStatus, Notify, Stop);

                /*4. 关闭锁泵相关阀*/
                this.CloseAllValve((int)Routine.CloseAllVavle, Torrozo.RT.Properties.Resources.PumpDownRoutine_Monitor_CloseAllTheValves, 10, Notify, Stop);

                /*5. 打开Pump阀门*/
                this.OpenPumpingValve((int)Routine.OpenPumpingValve, Torrozo.RT.Properties.Resources.PumpDownRoutine_Monitor_OpenPumpingValve, 10, Notify, Stop);

                /*6. 检查腔体压力*/
                this.CheckVAC((int)Routine.CheckVAC, Torrozo.RT.Properties.Resources.PreProcess_Monitor_CheckChamberPressure, BasePressure, (int)PumpDownLimit, this.Notify, this.Stop);

                this.End((int)Routine.End, Torrozo.RT.Properties.Resources.PreProcess_Monitor_PreprocessFinished, Notify, Stop);
            }
            catch (RoutineBreakException ex)
            {
                return Torrozo.Core.RT.Routine.Result.RUN;
            }
            catch (RoutineFaildException ex)
            {
                return Torrozo.Core.RT.Routine.Result.FAIL;
            }
            catch (Exception ex)
            {
                LOG.Write(ex, "Preprocess Monitor has exception");
                throw ex;
            }
            return Torrozo.Core.RT.Routine.Result.DONE;
        }

        public void Exit()
        {
            
        }

        
        /// <summary>
        /// Reads CurrentRunningJob.RecipeRunId without a null check; every Monitor step runs after
        /// Start has set the job.
        /// </summary>
        private void Notify(string message)
        {
            Singleton<ProcessRecorder>.Instance.AddRecord(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId, Torrozo.Platform.CarrierDataType.Message, "", "Prepare running recipe：" + message);
            EV.PostMessage(Module, EventEnum.DefaultInformaiton, new object[] { Module, message });
        }
        
        /// <summary>
        /// Can run before Start creates a job. In that case the record write is skipped, but the
        /// event and the dialog naming the running name from LoadRecipe are still posted.
        /// </summary>
        private void Stop(string message)
        {
            if (Singleton<PMEntity>.Instance.CurrentRunningJob != null)
                Singleton<ProcessRecorder>.Instance.AddRecord(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId, Torrozo.Platform.CarrierDataType.Error, "", "Prepare running recipe：stopped for exception，" + message);
            EV.PostMessage(Module, EventEnum.DefaultError, new object[] { Module, message});
            EV.PostPopDialogMessage(EventLevel.Error, string.Format("{0} running failed", this.Module), string.Format(Torrozo.RT.Properties.Resources.PreProcess_Stop_Recipe0RNFailedReason1, CurrentRecipeRunningName, message));
        }
        #region Abort

        /// <summary>
        /// The new modifier hides the base Abort, so this version runs only when called through a
        /// PreProcess reference. After base.Abort it ends the current job's record as Aborted,
        /// reading the job without a null check, and returns DONE.
        /// </summary>
        public new Torrozo.Core.RT.Routine.Result Abort()
        {
            base.Abort();
            // The run is not post-processed, so its record is closed here.
            Singleton<ProcessRecorder>.Instance.EndRecipeProcess(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId, Torrozo.Core.Equipment.SusceptorDefine.SusceptorStatus.Aborted);
            return Torrozo.Core.RT.Routine.Result.DONE;
        }
        #endregion
    }
}
