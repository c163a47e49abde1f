/*
 * Runs one recipe as a step-by-step state machine and keeps run statistics and operator controls
 * around it. Start loads the recipe data, counts today's start for the recipe and sets the engine
 * to ExecStep. Each later Monitor call drives the gas valves from the MFC setpoints and then,
 * under _recipeLocker, issues the current step's device commands, waits out StepTimer and moves
 * on, looping back where loop markers say so. PauseRecipe, ResumeRecipe, SkipCurrentRecipeStep and
 * AbortRecipe change _state from outside. Resume and skip also rewrite the step time in the recipe
 * XML and reload it through UpdateRecipe. Exit records the run as finished or aborted from the
 * final state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.RT.Job;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.Util;
using Torrozo.Platform;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.RT.Module;
using ModuleName = Torrozo.Triton160.Common.ModuleName;

namespace Torrozo.Triton160.RT.Routine.Process
{
    public class Process : CommonRoutine
    {
        /// <summary>
        /// Guards _recipeTotalCycle, which Start writes and TotalCycle reads.
        /// </summary>
        private object _lockerTotalCycle = new object();
        /// <summary>
        /// Counts how many times each recipe has been started today. The key is the local date as
        /// yyyyMMdd followed by the recipe base name, so the same recipe gets a fresh key each day.
        /// </summary>
        private Dictionary<string, int> _recipeTotalCycle = new Dictionary<string, int>();
        /// <summary>
        /// Restarted at 0 when the recipe pauses. Its elapsed time is the length of the current
        /// pause, used by PausedTime, CurStepLeftTime and ResumeRecipe.
        /// </summary>
        private  DeviceTimer _beginPauseTimer = new DeviceTimer();


        public DateTime RecipeStartTime { get; private set; }
        /// <summary>
        /// Suffix number for the running name. UpdateRecipe post-increments it, so the first edit
        /// uses the value passed to Start.
        /// </summary>
        public int RecipeChangeNo { get; private set; }
        public string CurrentRecipeBaseName { get;private set; }
        public string CurrentRecipeRunningName { get; private set; }
        public string CurrentRecipeContent { get; private set; }

        public string CurrentLotName { get; set; }
        public List<RecipeStep> CurrentRecipeStepList { get { return _recipeStepList; } set { _recipeStepList = value; } }
        public RecipeHead CurrentRecipeHead { get; set; }
       
        /// <summary>
        /// Zero-based index into _recipeStepList. Every event and process record shows it plus one.
        /// </summary>
        public int CurStepNum { get; private set; }       
        public int CurStepTotalLoopCount { get; private set; }

        /// <summary>
        /// Step length in milliseconds, from StepTime in seconds. A StepTime of 90 gives 90000. It
        /// is 0 once the recipe has completed or failed, even though CurStepNum still points at the
        /// last step then.
        /// </summary>
        public double CurStepTotalTime
        {
            get
            {
                if (_recipeStepList == null || _recipeStepList.Count == 0 ||  _state == RecipeEngineState.RecipeCompleted||_state == RecipeEngineState.Error) return 0;
                return _recipeStepList[CurStepNum].StepTime*1000;//ms
            }
        }
         
        public int CurrentLoopCount { get; private set; }

        public bool IsPaused { get; private set; }
        
        private object _recipeLocker = new object();
        private RecipeEngineState _state = RecipeEngineState.ExecStep;
        private RecipeEngineState _pausedState = RecipeEngineState.ExecStep;
       

        /// <summary>
        /// Unlike the time properties, this still returns the last step's name after completion,
        /// because completion clamps CurStepNum to the last index.
        /// </summary>
        public string CurStepComment
        {
            get
            {
                if (_recipeStepList == null || _recipeStepList.Count == 0) return string.Empty;               
                return _recipeStepList[CurStepNum].StepName;
            }
        }

        /// <summary>
        /// While paused, the pause duration is added back so the remaining time stays frozen.
        /// Example: total 60000, 20000 elapsed at pause, paused 10000 more: 60000 - 30000 + 10000 =
        /// 40000, the same as at the moment of pausing.
        /// </summary>
        public double CurStepLeftTime
        {
            get
            {
                if (IsPaused) return StepTimer.GetTotalTime() - StepTimer.GetElapseTime() + _beginPauseTimer.GetElapseTime();
                return StepTimer.GetTotalTime() - StepTimer.GetElapseTime();                
            }
        }

        public double CurStepElpasedTime
        {
            get
            {
                if (_recipeStepList == null || _recipeStepList.Count == 0 || _state == RecipeEngineState.RecipeCompleted || _state == RecipeEngineState.Error) return 0;
                return StepTimer.GetElapseTime();
            }
        }

        /// <summary>
        /// Counts the whole step as RF time only when the step has an Rf.SetPower command whose
        /// numeric value exceeds 0.1. A step at 50 W lasting 30 s gives 30000. Without that
        /// command, or at 0, it gives 0.
        /// </summary>
        public double CurStepTotalRfTime
        {
            get
            {
                if (_recipeStepList == null || _recipeStepList.Count == 0 || _state == RecipeEngineState.RecipeCompleted || _state == RecipeEngineState.Error) return 0;
                if (_recipeStepList[CurStepNum].RecipeCommands.ContainsKey("Rf.SetPower")
                    && !string.IsNullOrEmpty(_recipeStepList[CurStepNum].RecipeCommands["Rf.SetPower"])
                    && Convert.ToDouble(_recipeStepList[CurStepNum].RecipeCommands["Rf.SetPower"]) > 0.1) 
                    return CurStepTotalTime;
                return 0;
            }
        }

       

        /// <summary>
        /// Reads today's start count for the current recipe. After midnight the date prefix
        /// changes, so this returns 0 until the recipe is started again.
        /// </summary>
        public int TotalCycle
        {
            get
            {
                if (string.IsNullOrEmpty(DateTimeRecipeBaseName))return 0;
                lock (_lockerTotalCycle)
                {
                    if (_recipeTotalCycle.ContainsKey(DateTimeRecipeBaseName))return _recipeTotalCycle[DateTimeRecipeBaseName];
                }
                return 0;
            }
        }

        /// <summary>
        /// Built from the current date on every read, so it always names today's counter key rather
        /// than the day the recipe started.
        /// </summary>
        public string DateTimeRecipeBaseName
        {
            get
            {
                if (string.IsNullOrEmpty(CurrentRecipeBaseName)) return "";
                return DateTime.Now.ToString("yyyyMMdd") + CurrentRecipeBaseName;
            }
        }

        public double PausedTime
        {
            get { return IsPaused ? _beginPauseTimer.GetElapseTime() : 0; }
        }

        /// <summary>
        /// Milliseconds still to run for the whole recipe, refreshed at most once a second by
        /// CalcEstimatedRecipeEndTime.
        /// </summary>
        public double EstimatedTotalLeftTime
        {
            get;
            private set;
        }


        public int RecipeTotalStepNum
        {
            get
            {
                return _recipeStepList.Count;
            }
        }

        /// <summary>
        /// Throttles CalcEstimatedRecipeEndTime. The calculation runs only after this timer times
        /// out, then restarts it for 1000 ms.
        /// </summary>
        private DeviceTimer _estimatedTimeCalcTimer = new DeviceTimer();
        private List<RecipeStep> _recipeStepList = new List<RecipeStep>();

        /// <summary>
        /// Started with the current step's time in milliseconds when a step begins. Its timeout is
        /// the only thing that ends TimeWait.
        /// </summary>
        private DeviceTimer StepTimer = new DeviceTimer();

        /// <summary>
        /// ExecStep runs a step once and goes to TimeWait. TimeWait moves to StepCompleted on
        /// StepTimer timeout. StepCompleted picks the next step or finishes. Paused holds until
        /// ResumeRecipe restores the saved state.
        /// </summary>
        private enum RecipeEngineState
        {
            Error = 0,
            RecipeCompleted,
            ExecStep,
            TimeWait,
            ConditionWait,
            StepCompleted,
            Paused
        }

        public Process(string module, string name)
        {
            Module = module;
            Name = name;
            Display = Torrozo.RT.Properties.Resources.Process_Process_Process;
            // Marks that no recipe has started yet. Start overwrites it with the real start time.
            RecipeStartTime = new DateTime(0);
            EstimatedTotalLeftTime = 0;
        }

        /// <summary>
        /// Sets up the base routine, then refreshes the remaining-time estimate.
        /// </summary>
        public bool Initialize()
        {
            InitCommon();          
            CalcEstimatedRecipeEndTime();
            return true;
        }

        /// <summary>
        /// The parameters are positional: base name, running name, change number, lot name, recipe
        /// XML, head and step list, in that order. Any other type at a position throws on the cast.
        /// </summary>
        public Result Start(params object[] param)
        {
            RecipeStartTime = DateTime.Now;
            CurrentRecipeBaseName = (string)param[0];
            CurrentRecipeRunningName = (string)param[1];
            RecipeChangeNo = (int) param[2];
            CurrentLotName = (string) param[3];
            CurrentRecipeContent = (string)param[4];
            CurrentRecipeHead = (RecipeHead) param[5];
            CurrentRecipeStepList = (List<RecipeStep>) param[6];

            lock (_lockerTotalCycle)
            {
                //今天该工艺开始总数
                //如果是上一个时间段，就重新开始统计Cycle
                if (_recipeTotalCycle.ContainsKey(DateTimeRecipeBaseName))
                    _recipeTotalCycle[DateTimeRecipeBaseName] += 1;
                else
                {
                    _recipeTotalCycle[DateTimeRecipeBaseName] = 1;
                }
               
                // Keys not carrying today's prefix are gathered first and removed afterwards,
                // because a Dictionary cannot be changed while it is being enumerated. Only
                // today's counters survive each start.
                List<string>pastKey = new List<string>();
                foreach (KeyValuePair<string, int>kv in _recipeTotalCycle)
                {
                    if (!kv.Key.StartsWith(DateTime.Now.ToString("yyyyMMdd")))
                        pastKey.Add(kv.Key);
                }

                foreach (string key in pastKey)
                {
                    _recipeTotalCycle.Remove(key);
                }
            }
            
            // Step index and loop counters restart at zero, so the first Monitor call executes
            // step 0 with no loop pass counted yet.
            CurStepNum = CurStepTotalLoopCount = CurrentLoopCount = 0;        
            // Delays the first estimate refresh by one second after start.
            _estimatedTimeCalcTimer.Start(1000);
            EV.PostSoundMessage(string.Format("Run Recipe {0}", CurrentRecipeRunningName));
            EV.PostMessage(Module, EventEnum.RecipeStart, Module, CurrentRecipeRunningName);                   
            Singleton<PMEntity>.Instance.CurrentRunningJob.JobResult = JobStatus.Processing;
            
            Singleton<ProcessRecorder>.Instance.UpdateProcessStatus(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId,JobStatus.Processing);
            // ExecStep makes the next Monitor call issue step 0's commands.
            _state = RecipeEngineState.ExecStep;
            return Result.RUN;
        }

        public void Exit()
        {
            if (DeviceModel.PressureControl != null)
            {
                // Tolerance checking is switched off at exit because CheckPressureStability, which
                // turns it on, is no longer called once the recipe stops.
                DeviceModel.PressureControl.EnableTolerance = false;
            }

            // Hours are whole hours, so 1 h 40 min shows as 1. Minutes and seconds are not
            // zero-padded.
            TimeSpan ts = DateTime.Now - RecipeStartTime;
            string processTime = string.Format("{0}:{1}:{2}",
                                                        (int)ts.TotalHours,
                                                        ts.Minutes,
                                                        ts.Seconds);
            // The outcome branches below record the elapsed time already computed and post the
            // matching event and dialog, then set the job result to Processed or Aborted.
            var job = Singleton<PMEntity>.Instance.CurrentRunningJob;
            // Any end state other than RecipeCompleted is logged as an abort. AbortRecipe sets
            // Error, so a user abort is logged as aborted here.
            if (_state == RecipeEngineState.RecipeCompleted)
            {
                Singleton<ProcessRecorder>.Instance.AddRecord(job.RecipeRunId,
                    CarrierDataType.ProcessFinished, processTime, "recipe finished");

                string notifyMessage = string.Format(Torrozo.RT.Properties.Resources.Process_Exit_Recipe0RNStartTime1RNEndTime2RNTotalTime3,
                    CurrentRecipeRunningName, RecipeStartTime.ToString("yyyy/MM/dd HH:mm:ss"),DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),processTime);
                EV.PostMessage(Module, EventEnum.RecipeCompleted,Module, notifyMessage);

                EV.PostPopDialogMessage(EventLevel.Info, string.Format(Torrozo.RT.Properties.Resources.Process_Exit_0RecipeCompletelyRun, Module), notifyMessage);
                job.JobResult = JobStatus.Processed;
            }
            else
            {
                Singleton<ProcessRecorder>.Instance.AddRecord(job.RecipeRunId,
                    CarrierDataType.ProcessAborted, processTime, "recipe aborted");

                string notifyMessage = string.Format(Torrozo.RT.Properties.Resources.Process_Exit_Recipe0RNStartTime1RNEndTime2RNTotalTime3, 
                    CurrentRecipeRunningName, RecipeStartTime.ToString("yyyy/MM/dd HH:mm:ss"), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), processTime);
                EV.PostMessage(Module, EventEnum.RecipeAborted, Module, notifyMessage);

                EV.PostPopDialogMessage(EventLevel.Error, string.Format(Torrozo.RT.Properties.Resources.Process_Exit_0RecipeWasAborted, Module), notifyMessage);
                job.JobResult = JobStatus.Aborted;
            }

            // Whatever the outcome, the job gets its end time, and the running and lot names are
            // cleared.
            job.ProcessEndTime = DateTime.Now;
            CurrentRecipeRunningName = string.Empty;
            CurrentLotName = string.Empty;
            StopRamp();
        }

        /// <summary>
        /// Pressure tolerance is enabled only while at least one MFC is set above 0.001. An MFC
        /// that is null counts as no flow, so with all five at zero the tolerance is turned off.
        /// </summary>
        private void CheckPressureStability()
        {            
            if (DeviceModel.PressureControl != null)
            {
                DeviceModel.PressureControl.EnableTolerance = DeviceModel.MfcGas1 != null && DeviceModel.MfcGas1.SetPoint > 0.001 ||
                    DeviceModel.MfcGas2 != null && DeviceModel.MfcGas2.SetPoint > 0.001 ||
                    DeviceModel.MfcGas3 != null && DeviceModel.MfcGas3.SetPoint > 0.001 ||
                    DeviceModel.MfcGas4 != null && DeviceModel.MfcGas4.SetPoint > 0.001 ||
                    DeviceModel.MfcGas5 != null && DeviceModel.MfcGas5.SetPoint > 0.001;
            }                        
        }
       

        //执行recipe
        public Result Monitor()
        {            
            //+++Valve++++
            string message = string.Empty;
            // Refreshed on every call, though the timer inside limits the real work to once a
            // second.
            CalcEstimatedRecipeEndTime();

            // Each MFC valve opens while its own setpoint is above 0 and closes otherwise. This
            // runs on every call, before the state switch, so it applies in every engine state.
            // The out message is overwritten and not read.
            if (DeviceModel.ValveMfc1 != null && DeviceModel.MfcGas1 != null)
                DeviceModel.ValveMfc1.TurnValve(DeviceModel.MfcGas1.SetPoint > 0, out message);
            if (DeviceModel.ValveMfc2 != null && DeviceModel.MfcGas2 != null)
                DeviceModel.ValveMfc2.TurnValve(DeviceModel.MfcGas2.SetPoint > 0, out message);
            if (DeviceModel.ValveMfc3 != null && DeviceModel.MfcGas3 != null)
                DeviceModel.ValveMfc3.TurnValve(DeviceModel.MfcGas3.SetPoint > 0, out message);
            if (DeviceModel.ValveMfc4 != null && DeviceModel.MfcGas4 != null)
                DeviceModel.ValveMfc4.TurnValve(DeviceModel.MfcGas4.SetPoint > 0, out message);
            if (DeviceModel.ValveMfc5 != null && DeviceModel.MfcGas5 != null)
                DeviceModel.ValveMfc5.TurnValve(DeviceModel.MfcGas5.SetPoint > 0, out message);

            // The final process-gas valve stays open while any MFC has a positive setpoint. The
            // test here is > 0, while the tolerance test uses > 0.001.
            if (DeviceModel.ValveProcessGasFinal != null)
            {
                DeviceModel.ValveProcessGasFinal.TurnValve(DeviceModel.MfcGas1 != null && DeviceModel.MfcGas1.SetPoint > 0 ||
                                                 DeviceModel.MfcGas2 != null && DeviceModel.MfcGas2.SetPoint > 0 ||
                                                 DeviceModel.MfcGas3 != null && DeviceModel.MfcGas3.SetPoint > 0 ||
                                                 DeviceModel.MfcGas4 != null && DeviceModel.MfcGas4.SetPoint > 0 ||
                                                 DeviceModel.MfcGas5 != null && DeviceModel.MfcGas5.SetPoint > 0, out message);
            }
            //---Valve----

            lock (_recipeLocker)
            {
                try
                {
                    // Everything from here runs under _recipeLocker, so UpdateRecipe cannot swap
                    // the step list in the middle of a transition.
                    switch (_state)
                    {                        
                        case RecipeEngineState.ExecStep:
                            {
                               
                                //loop counter step
                                if (_recipeStepList[CurStepNum].IsLoopStartStep)
                                {
                                    CurStepTotalLoopCount = _recipeStepList[CurStepNum].LoopCount;
                                    if (CurStepTotalLoopCount == 0)
                                    {
                                        CurrentLoopCount = 0;
                                    }
                                    else
                                        CurrentLoopCount++;
                                }
                                //start process timer
                                StepTimer.Start(_recipeStepList[CurStepNum].StepTime*1000);

                                // The process record and event use the 1-based step number.
                                Singleton<ProcessRecorder>.Instance.AddRecord(
                                    Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId,
                                    CarrierDataType.ProcessStepStart, (CurStepNum + 1).ToString(),
                                    string.Format(Torrozo.RT.Properties.Resources.Process_Monitor_RecipeRunningStartStep01, CurStepNum + 1, _recipeStepList[CurStepNum].StepName));

                                EV.PostMessage(Module, EventEnum.ProcessStepStart, Module, CurrentRecipeRunningName, CurStepNum+1, _recipeStepList[CurStepNum].StepName);

                                //执行设备操作
                                foreach (string cmd in _recipeStepList[CurStepNum].RecipeCommands.Keys)
                                {
                                    // An unknown command only posts an event; the step and the
                                    // remaining commands still run.
                                    if (!DEVICE.CanDo(cmd))
                                    {                                       
                                        EV.PostMessage(Module, EventEnum.RecipeAbortDeviceMissDo, Module, cmd);
                                    }
                                    else
                                    {
                                        // Known commands get the step length as their timeout.
                                        // Jump steps pass 0 instead.
                                        int timeoutMs = (int)(_recipeStepList[CurStepNum].StepTime * 1000);
                                        if (_recipeStepList[CurStepNum].IsJumpStep) timeoutMs = 0;//跳变过程
                                        DEVICE.Do(cmd, timeoutMs, false, _recipeStepList[CurStepNum].RecipeCommands[cmd]);
                                    }
                                }

                                // Set only after all commands are issued, so the next call starts
                                // waiting on StepTimer.
                                _state = RecipeEngineState.TimeWait;
                            }
                            break;
                        case RecipeEngineState.TimeWait:
                            //Check pressure stability
                            CheckPressureStability();
                            if (StepTimer.IsTimeout())
                            {
                                _state = RecipeEngineState.StepCompleted;
                            }
                            break;
                        // Passes straight to StepCompleted without checking any condition.
                        case RecipeEngineState.ConditionWait:
                            _state = RecipeEngineState.StepCompleted;
                            break;
                        // Holds here and never checks StepTimer until ResumeRecipe restores the
                        // saved state.
                        case RecipeEngineState.Paused:
                            break;
                        case RecipeEngineState.StepCompleted:
                            EV.PostMessage(Module, EventEnum.ProcessStepDone,Module, CurrentRecipeRunningName, CurStepNum + 1);

                            Singleton<ProcessRecorder>.Instance.AddRecord(
                                Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId,
                                CarrierDataType.ProcessStepDone, (CurStepNum + 1).ToString(),
                                string.Format("recipe running：end step {0}", CurStepNum + 1));


                            // At a loop end, the nearest loop start at or before this step
                            // supplies the loop count. If CurrentLoopCount has reached it, the
                            // recipe leaves the loop; otherwise it jumps back to that start step,
                            // which counts the next pass.
                            if (_recipeStepList[CurStepNum].IsLoopEndStep)
                            {
                                
                                for (int i = CurStepNum; i >= 0; i--)
                                {
                                    if (_recipeStepList[i].IsLoopStartStep)
                                    {
                                        CurStepTotalLoopCount = _recipeStepList[i].LoopCount;
                                        break;
                                    }
                                }

                                //loop completed
                                if(CurrentLoopCount >= CurStepTotalLoopCount)
                                {
                                    CurStepTotalLoopCount = CurrentLoopCount = 0;
                                    CurStepNum++;
                                }
                                else //go to loop start step
                                {
                                    // The search begins one step before the loop end. If no loop
                                    // start exists, the thrown exception is caught below and the
                                    // call returns FAIL.
                                    int loopStartStep = CurStepNum - 1;
                                    int jumpStep = -1;
                                    while (loopStartStep >= 0)
                                    {
                                        if (_recipeStepList[loopStartStep].IsLoopStartStep)
                                        {
                                            jumpStep = loopStartStep;
                                            break;
                                        }
                                        loopStartStep--;
                                    }
                                    if(jumpStep == -1)
                                    {
                                        throw new Exception("Loop End control error");
                                    }
                                    CurStepNum = jumpStep;
                                }
                            }
                            else
                            {
                                CurStepNum++;
                            }

                            // After the last step, CurStepNum is clamped to the last index so the
                            // properties that index by it stay in range. The state becomes
                            // RecipeCompleted, which returns DONE on this call and every later
                            // one.
                            if (CurStepNum < _recipeStepList.Count)
                                _state = RecipeEngineState.ExecStep;
                            else
                            {
                                CurStepNum = _recipeStepList.Count - 1;
                                _state = RecipeEngineState.RecipeCompleted;
                                return Result.DONE;
                            }
                            break;
                        case RecipeEngineState.RecipeCompleted:
                            return Result.DONE;
                        case RecipeEngineState.Error:
                            return Result.FAIL;
                    }
                }
                catch (Exception e)
                {
                    EV.PostMessage(Module, EventEnum.RecipeSyntaxError, Module, CurStepNum + 1, "语法错误");
                    LOG.Write(e);
                    return Result.FAIL;
                }
            }
            
            return Result.RUN;            
        }
        
        /// <summary>
        /// Pausing is accepted only while a step is waiting. Calls during ExecStep, StepCompleted
        /// or a finished recipe do nothing. The state being left is saved in _pausedState so
        /// ResumeRecipe can return to it, and StopRamp halts ramping.
        /// </summary>
        public void PauseRecipe()
        {
            if (_state != RecipeEngineState.TimeWait && _state != RecipeEngineState.ConditionWait)
                return;                
            if (!IsPaused)
            {                
                IsPaused = true;
                _pausedState = _state;
                _state = RecipeEngineState.Paused;
                //set begin pause time
                _beginPauseTimer.Start(0);
                
                Singleton<ProcessRecorder>.Instance.AddRecord(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId,
                    CarrierDataType.ProcessStepPaused, (CurStepNum + 1).ToString(), string.Format(Torrozo.RT.Properties.Resources.Process_PauseRecipe_工艺运行中当前第0步暂停, CurStepNum + 1));
                EV.PostMessage(Module, EventEnum.RecipeRunningPause, Module, CurrentRecipeRunningName, CurStepNum + 1);
                StopRamp();
            }
        }

        /// <summary>
        /// Does nothing unless paused. The current step's length in the recipe XML is lengthened by
        /// the pause, the recipe is reloaded, the saved state is restored, StepTimer is extended by
        /// the pause, and the step's commands are issued again.
        /// </summary>
        public void ResumeRecipe()
        {
            if (IsPaused)
            {
                // 取消暂停前，变更当前步骤时间
                var recipeContent = CurrentRecipeContent;
                var stepNum = CurStepNum;
                var doc = new XmlDocument();
                doc.LoadXml(recipeContent);
                // The XML Step node at the same zero-based index as CurStepNum is assumed to be
                // the running step.
                var steps = doc.SelectNodes("/TableRecipeData/Step");
                if (stepNum >= 0 && stepNum < steps.Count)
                {
                    XmlElement xe = steps[stepNum] as XmlElement;
                    // new step total time
                    // 当前总时间 + 暂停时间
                    var newTotalTime = CurStepTotalTime + PausedTime;
                    if (newTotalTime < 0)
                        newTotalTime = 0;
                    TimeSpan ts2 = new TimeSpan(0, 0, 0, 0, (int)newTotalTime);
                    string newTotalTimeStr = string.Format("{0}:{1}:{2}",
                        ((int)ts2.TotalHours).ToString("00"),
                        ts2.Minutes.ToString("00"),
                        ts2.Seconds.ToString("00"));
                    xe.SetAttribute("Time", newTotalTimeStr);
                    LOG.Write(string.Format("执行Resume命令，将当前第{0}步时间修改为{1}", stepNum, newTotalTimeStr));
                    // Replaces the step list and running name; the step index is unchanged.
                    UpdateRecipe(doc.OuterXml); // 更新程序
                }

                IsPaused = false;
                _state = _pausedState;

                Singleton<ProcessRecorder>.Instance.AddRecord(
                    Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId, 
                    CarrierDataType.ProcessStepResumed, (CurStepNum + 1).ToString(),
                    string.Format("工艺运行中：当前第{0}步，取消暂停", CurStepNum + 1));
                EV.PostMessage(Module, EventEnum.RecipeRunningResume,Module, CurrentRecipeRunningName, CurStepNum+1);
          
                //update timer by add time  pause
                StepTimer.Restart(StepTimer.GetTotalTime() + _beginPauseTimer.GetElapseTime());

                //执行设备操作
                foreach (string cmd in _recipeStepList[CurStepNum].RecipeCommands.Keys)
                {
                    if (!DEVICE.CanDo(cmd))
                    {                       
                        EV.PostMessage(Module, EventEnum.RecipeAbortDeviceMissDo,Module, cmd);
                    }
                    else
                    {
                        int timeoutMs = (int)(_recipeStepList[CurStepNum].StepTime * 1000);
                        if (_recipeStepList[CurStepNum].IsJumpStep) timeoutMs = 0;//跳变过程
                        DEVICE.Do(cmd, timeoutMs, false, _recipeStepList[CurStepNum].RecipeCommands[cmd]);
                    }
                }
            }
        }

        public void AbortRecipe()
        {
            // A paused recipe is resumed first, so IsPaused is cleared and the timer kept right
            // before the state is forced to Error, which Exit logs as an abort.
            ResumeRecipe();              
            // Set after ResumeRecipe so the state it restores is overwritten. The next Monitor
            // call then returns FAIL.
            _state = RecipeEngineState.Error;

            CalcEstimatedRecipeEndTime();
            StopRamp();
         
            Singleton<ProcessRecorder>.Instance.AddRecord(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId,
                CarrierDataType.ProcessAborted, (CurStepNum + 1).ToString(),string.Format("recipe running：aborted in step {0}", CurStepNum + 1));
            EV.PostMessage(Module, EventEnum.RecipeAborted, Module, Torrozo.RT.Properties.Resources.Process_AbortRecipe_UserAbortedRecipe);
        }

        /// <summary>
        /// Skipping is refused while paused; an alarm event asks for the recipe to be resumed
        /// first.
        /// </summary>
        public void SkipCurrentRecipeStep()
        {
            if (_state == RecipeEngineState.Paused) 
            {
                //跳过时，需要先恢复recipe step
                EV.PostMessage(Module, EventEnum.RecipeDirectAlarm, Module, "Pause Recipe", "Skip to next step");
                return;
            }
            //更改当前步时间（已经进行和应该进行的时间差）
            try
            {
                var recipeContent = CurrentRecipeContent;
                var stepNum = CurStepNum;
                var doc = new XmlDocument();
                doc.LoadXml(recipeContent);
                var steps = doc.SelectNodes("/TableRecipeData/Step");
                if (stepNum >= 0 && stepNum < steps.Count)
                {
                    XmlElement xe = steps[stepNum] as XmlElement;
                    // new step total time
                    // 当前总时间 - 剩余时间
                    var newTotalTime = CurStepTotalTime - CurStepLeftTime;
                    if (newTotalTime < 0)
                        newTotalTime = 0;
                    TimeSpan ts2 = new TimeSpan(0, 0, 0, 0, (int)newTotalTime);
                    string newTotalTimeStr = string.Format("{0}:{1}:{2}",
                        ((int)ts2.TotalHours).ToString("00"),
                        ts2.Minutes.ToString("00"),
                        ts2.Seconds.ToString("00"));
                    xe.SetAttribute("Time", newTotalTimeStr);
                    LOG.Write(string.Format("step skipped，step {0} time changed to {1}", stepNum, newTotalTimeStr));
                    UpdateRecipe(doc.OuterXml); // 更新程序
                }
            }
            catch (Exception ex) // 避免意外发生，导致无法完成跳步操作
            {
                LOG.Write(ex);
            }

            // The Time rewrite above runs in every state except Paused, but the jump to
            // StepCompleted happens only while waiting. The next Monitor call then advances
            // exactly as if the timer had expired.
            if (_state == RecipeEngineState.ConditionWait || _state == RecipeEngineState.TimeWait)
            {
                _state = RecipeEngineState.StepCompleted;
                EV.PostMessage(Module,EventEnum.RecipeStepSkipped, Module, CurrentRecipeRunningName, CurStepNum+1);

                Singleton<ProcessRecorder>.Instance.AddRecord(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId,
                 CarrierDataType.ProcessStepSkipped, (CurStepNum + 1).ToString(),
                    string.Format("Recipe Running：current step {0}，skip to next step", CurStepNum + 1));
            }
        }
       
        /// <summary>
        /// Takes the same lock as Monitor, so the step list never changes during a state
        /// transition. If parsing fails, an event is posted, nothing is changed and false is
        /// returned.
        /// </summary>
        public bool UpdateRecipe(string newRecipeContent)
        {
            lock (_recipeLocker)
            {
                RecipeHead head;
                List<RecipeStep> stepList;
                if (!Recipe.Parse(newRecipeContent, out head, out stepList))
                {
                    EV.PostMessage(Module, EventEnum.RecipeSyntaxErrorRunReady, Module, CurrentRecipeRunningName);
                    return false;
                }
                string oldRecipeRunningName = CurrentRecipeRunningName;
                // Example: base name Etch with RecipeChangeNo 0 gives a timestamp followed by
                // -Etch-(0), and the next edit uses (1). The step list is replaced but CurStepNum
                // and _state are kept, so the new list must have a step at the same index.
                CurrentRecipeRunningName = string.Format("{0}-{1}-({2})", DateTime.Now.ToString("yyyyMMddHHmmss"), CurrentRecipeBaseName, RecipeChangeNo++);
                _recipeStepList = stepList;
                CurrentRecipeContent = newRecipeContent;
                
                Singleton<ProcessRecorder>.Instance.UpdateProcessRecipeName(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId, CurrentRecipeRunningName);
                EV.PostMessage(Module, EventEnum.RecipeUpdateAfterRunning, Module, oldRecipeRunningName, CurStepNum+1, CurrentRecipeRunningName);                
               
                Singleton<ProcessRecorder>.Instance.AddRecord(Singleton<PMEntity>.Instance.CurrentRunningJob.RecipeRunId,
                      CarrierDataType.Recipe, (CurStepNum + 1).ToString(), string.Format("工艺运行中：当前第{0}步，更新程序：{1}", CurStepNum + 1, CurrentRecipeRunningName));
                //save history
                Singleton<RecipeFileManager>.Instance.SaveRecipeHistory(ModuleName.Triton160.ToString(), CurrentRecipeRunningName, CurrentRecipeContent, true);               
            }
            return true;
        }

        public override string ToString()
        {
            return "recipe running";
        }

        protected void sendRecipeStopToSmart() 
        {
        }

        // 计算当前程序运行剩余时间，用于在gui中能够显示程序预计结束时间

        /// <summary>
        /// 计算总的剩余Recipe运行时间（毫秒）
        /// </summary>
        protected void CalcEstimatedRecipeEndTime()
        {
            try
            {
                if (!_estimatedTimeCalcTimer.IsTimeout()) return;
                _estimatedTimeCalcTimer.Start(1000);
                EstimatedTotalLeftTime = 0;
                if (_state == RecipeEngineState.RecipeCompleted) return;
                if (CurStepNum < 0 || CurStepNum > _recipeStepList.Count - 1) return;

                if (CurStepLeftTime > 0)
                {
                    EstimatedTotalLeftTime = CurStepLeftTime;
                }

                //本Step是Loop Step ?
                int nextStep = CurStepNum;
                bool stepIsInLoop = false;
                int stepLoopStart = 0;
                int stepLoopEnd = 0;
                // Scans forward from the current step. Reaching a loop end before any later loop
                // start means the current step is inside a loop.
                for (int i = CurStepNum; i < _recipeStepList.Count; i++)
                {
                    if (_recipeStepList[i].IsLoopEndStep)
                    {
                        stepLoopEnd = i;
                        stepIsInLoop = true;
                        break;
                    }
                    else if (i > CurStepNum && _recipeStepList[i].IsLoopStartStep)
                    {
                        stepIsInLoop = false;
                        break;
                    }
                }
                
                //本step 在loop中 ?
                //计算剩余loop 时间
                if (stepIsInLoop)
                {
                    //拿到循环起始点
                    stepLoopStart = CurStepNum;
                    for (int j = CurStepNum; j >= 0; j--)
                    {
                        if (_recipeStepList[j].IsLoopStartStep)
                        {
                            stepLoopStart = j;
                            break;
                        }
                    }

                    //计算剩余loop 总时间
                    for (int i = CurStepNum+1; i <= stepLoopEnd; i++)
                    {
                        EstimatedTotalLeftTime += _recipeStepList[i].StepTime * 1000 * (_recipeStepList[stepLoopStart].LoopCount - CurrentLoopCount + 1);
                    }
                    for (int i = stepLoopStart; i <= CurStepNum; i++)//计算当前step所在loop,已经运行了的时间
                    {
                        EstimatedTotalLeftTime += _recipeStepList[i].StepTime * 1000 * (_recipeStepList[stepLoopStart].LoopCount - CurrentLoopCount);
                    }

                    // Counting continues after the current loop's end, or after the current step
                    // when it is not in a loop.
                    nextStep = stepLoopEnd + 1;
                }
                else
                {
                    nextStep++;
                }

                //计算剩余step,loop 时间

                for (int i = nextStep; i < _recipeStepList.Count; i++)
                {  
                     // A later loop counts its start-to-end step times once per LoopCount. A loop
                     // with LoopCount 0 therefore adds nothing. Plain steps add their time once.
                     if(_recipeStepList[i].IsLoopStartStep)
                     {
                         stepLoopStart = i;

                         // 寻找相应的结束点。
                         stepLoopEnd = i + 1;
                         double loopStage = 0;
                         for (int j = i; j < _recipeStepList.Count; j++)
                         {
                             loopStage += _recipeStepList[j].StepTime * 1000;
                             
                             if (_recipeStepList[j].IsLoopEndStep)
                             {
                                 stepLoopEnd = j;
                                 break;
                             }
                         }
                         EstimatedTotalLeftTime += loopStage * _recipeStepList[stepLoopStart].LoopCount;
                         // Moves i to the loop end, and the for-increment then continues with the
                         // step after it.
                         i = stepLoopEnd;
                     }
                     else
                     {
                         EstimatedTotalLeftTime += _recipeStepList[i].StepTime * 1000;
                     }
                }
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }            
        }
    }
}
