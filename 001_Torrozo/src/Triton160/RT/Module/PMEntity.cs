/*
 * Runs the process module as a message-driven state machine. The constructor registers every
 * state's transitions, pushes live readings into the data center, and registers events and carrier
 * operations. Each one-shot operation (vent, pump down, gas flow, RF power, leak check, cycle
 * purge and their stops) is launched by a start handler when it leaves Idle. While the machine
 * stays in that state, timer ticks call the routine's Monitor until it ends and the machine
 * returns to Idle. A recipe run goes RunRecipe, PreProcess, Process, PostProcess, and each handler
 * posts the next message, with its arguments, when its routine is done. Handlers return true to
 * take a transition and false to stay, and a failure posts Error so that the current state's own
 * Error transition does the cleanup.
 */
using System;
using System.Linq;
using Torrozo.Core.RT.Fsm;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.Job;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.Device;
using Torrozo.Core.Common;
using Torrozo.RT.Properties;
using Torrozo.RT.FactoryAutomation;
using Torrozo.Core.Util;
using Torrozo.Triton160.RT.Routine.PM;
using Torrozo.Triton160.RT.Routine.Process;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.Utilities;
using Torrozo.Core.RT.SCCore;

namespace Torrozo.Triton160.RT.Module
{
    /// <summary>
    /// Owns the state machine `fsm` and one instance of each routine, which only the handlers below
    /// drive. Check tells a caller whether a message would be accepted in the current state and, if
    /// not, gives a reason text.
    /// </summary>
    public class PMEntity : Torrozo.Core.RT.Fsm.Entity, IEntity
    {
        /// <summary>
        /// Set when pump-down or pre-process starts; PumpTime measures from here.
        /// </summary>
        DateTime _pumpStartTime;
        /// <summary>
        /// Last computed pump time. It is kept after PumpDown and PreProcess end, so the display
        /// freezes at the final value.
        /// </summary>
        TimeSpan _pumpElapsedTime;
        /// <summary>
        /// Set when a recipe is loaded in fProcessLoadRecipe; RecipeElapsedTime measures from here.
        /// </summary>
        DateTime _recipeStartTime;
        TimeSpan _recipeElapsedTime;

        /// <summary>
        /// Set by fStartLeakCheck before the routine starts.
        /// </summary>
        DateTime _leakCheckStartTime;
        TimeSpan _leakCheckElapsedTime;

        public string Name { get; set; }

        /// <summary>
        /// A recipe run can be started only from Idle, as Check also enforces.
        /// </summary>
        public bool IsIdle { get { return fsm.State == (int)PMState.Idle; } }

        /// <summary>
        /// fsm.State is an int, so this shows the numeric state value, not its name.
        /// </summary>
        public string Status { get { return fsm.State.ToString(); } }

        /// <summary>
        /// Changed only by fSetAutoMode and fSetManualMode, whose transitions exist only from Idle.
        /// </summary>
        public bool IsAutoMode { get; private set; }

        /// <summary>
        /// Covers the whole recipe run from loading to post-process. fEnterError uses it to decide
        /// whether a lot must be closed.
        /// </summary>
        public bool IsProcessMode
        {
            get { return fsm.State == (int)PMState.RunRecipe || fsm.State == (int)PMState.Process || fsm.State == (int)PMState.PreProcess || fsm.State == (int)PMState.PostProcess; }
        }
        public bool IsProcessRunning
        {
            // True only in Process, not in RunRecipe, PreProcess or PostProcess.
            get { return fsm.State == (int)PMState.Process; }
        }

        /// <summary>
        /// Cleared each time a recipe is loaded. fEnterError ends the record of this job when it is
        /// set.
        /// </summary>
        public JobInfo CurrentRunningJob { get; set; }

        /// <summary>
        /// The elapsed time is updated only in PumpDown or PreProcess; otherwise the last value is
        /// returned. Hours are total hours, so 26 h 3 min 7 s shows "26:03:07". Before any pump
        /// start the span is zero, giving "00:00:00".
        /// </summary>
        private string PumpTime
        {
            get
            {
                if (fsm.State == (int)PMState.PumpDown || fsm.State == (int)PMState.PreProcess)
                    _pumpElapsedTime = DateTime.Now - _pumpStartTime;
                return string.Format("{0}:{1}:{2}", ((int)_pumpElapsedTime.TotalHours).ToString("00"), _pumpElapsedTime.Minutes.ToString("00"), _pumpElapsedTime.Seconds.ToString("00"));
            }
        }

        /// <summary>
        /// True when the main pump is running and ValveChamberPumping.Status is true.
        /// </summary>
        private bool IsPumpingOkForProcess
        {
            get { return (DeviceModel.MainPump.IsRunning && DeviceModel.ValveChamberPumping.Status); }
        }
        private bool IsGasFlowingOkForProcess
        {
            get
            {
                // Gas flow is reported OK only on top of OK pumping.
                if (!IsPumpingOkForProcess)
                    return false;

                // A missing final gas valve counts the same as one whose status is false.
                if (DeviceModel.ValveProcessGasFinal == null ||
                    !DeviceModel.ValveProcessGasFinal.Status)
                    return false;

                // One of the five MFC valves with a true status is enough; null entries are
                // skipped.
                IoValve[] valvesToCheck = { DeviceModel.ValveMfc1, DeviceModel.ValveMfc2,
                                              DeviceModel.ValveMfc3, DeviceModel.ValveMfc4, DeviceModel.ValveMfc5 };
                if (!Array.Exists(valvesToCheck, v => v != null && v.Status))
                    return false;
                
                // One MFC feedback above 0.1 is enough, and it need not belong to the open valve.
                // ValveMfc2 open with MfcGas4 at 0.5 gives true, while all feedbacks at 0.1 or
                // below give false.
                IoMfc[] mfcsToCheck = { DeviceModel.MfcGas1, DeviceModel.MfcGas2,
                                              DeviceModel.MfcGas3, DeviceModel.MfcGas4, DeviceModel.MfcGas5 };
                if (!Array.Exists(mfcsToCheck, m => m != null && m.FeedBack > 0.1))
                    return false;

                return true;
            }
        }
        /// <summary>
        /// Uses the same format as PumpTime and grows through all four run states. It freezes once
        /// the run leaves them, for Idle or Error, so the last run's length stays visible until the
        /// next load resets the start.
        /// </summary>
        public string RecipeElapsedTime
        {
            get
            {
                if (fsm.State == (int)PMState.RunRecipe
                    || fsm.State == (int)PMState.PreProcess
                    || fsm.State == (int)PMState.Process
                    || fsm.State == (int)PMState.PostProcess)
                    _recipeElapsedTime = DateTime.Now - _recipeStartTime;
                return string.Format("{0}:{1}:{2}", ((int)_recipeElapsedTime.TotalHours).ToString("00"), _recipeElapsedTime.Minutes.ToString("00"), _recipeElapsedTime.Seconds.ToString("00"));
            }
        }

        /// <summary>
        /// Uses the same format, and is live only while in LeakCheck.
        /// </summary>
        private string LeakCheckElapseTime
        {
            get
            {
                if (fsm.State == (int)PMState.LeakCheck)
                    _leakCheckElapsedTime = DateTime.Now - _leakCheckStartTime;
                return string.Format("{0}:{1}:{2}", ((int)_leakCheckElapsedTime.TotalHours).ToString("00"), _leakCheckElapsedTime.Minutes.ToString("00"), _leakCheckElapsedTime.Seconds.ToString("00"));
            }
        }
        /// <summary>
        /// Message ids posted to fsm; the constructor maps their names. RciepeAbort is the abort
        /// for a recipe run: PreProcess and PostProcess take it to Idle, but Process takes it to
        /// PostProcess.
        /// </summary>
        public enum MSG
        {
            Idle, SetAutoMode, SetManualMode, Abort, Vent, PumpDown, StopPumpDown, GasFlow, StopGasFlow,
            RfPower, CyclePurge, LeakCheck, RunRecipe, Process, PreProcess, PostProcess, RciepeAbort, RecipeSkipStep,
            RecipePause, RecipeResume, RecipeUpdate, Error, Reset
        }

        /// <summary>
        /// One routine per operation, all created with the PM module name. Init initializes each of
        /// them.
        /// </summary>
        VentRountine _ventRountine = new VentRountine(ModuleName.PM.ToString(), "Vent");
        PumpDownRoutine _pumpRoutine = new PumpDownRoutine(ModuleName.PM.ToString(), "Pump");
        StopPumpRoutine _stopPumpRoutine = new StopPumpRoutine(ModuleName.PM.ToString(), "Stop Pump");
        GasFlowRoutine _gasFlowRoutine = new GasFlowRoutine(ModuleName.PM.ToString(), "Gas Flow");
        StopGasFlowRoutine _stopGasFlowRoutine = new StopGasFlowRoutine(ModuleName.PM.ToString(), "Stop Gas Flow");
        RfPowerRoutine _rfPowerRoutine = new RfPowerRoutine(ModuleName.PM.ToString(), "Rf PowerOn");
        CyclePurgeRoutine cyclePurgeRoutine = new CyclePurgeRoutine(ModuleName.PM.ToString(), "Cycle Purge");
        Process processRoutine = new Process(ModuleName.PM.ToString(), "Process");
        PreProcess preProcessRoutine = new PreProcess(ModuleName.PM.ToString(), "PreProcess");
        PostProcess postProcessRoutine = new PostProcess(ModuleName.PM.ToString(), "PostProcess");
        LeakCheckRoutine _leakCheckRoutine = new LeakCheckRoutine(ModuleName.PM.ToString(), "Leak Check");
        /// <summary>
        /// Recipe status text published as RiepeStatus. Each recipe-run handler overwrites it with
        /// its current step or its failure.
        /// </summary>
        string _processStatus = string.Empty;

        //event
        const string EventCarrierLoaded = "CarrierLoaded";
        /// <summary>
        /// Event names registered with EV in the constructor and raised by the handlers and the
        /// carrier operations.
        /// </summary>
        const string EventCarrierUnloaded = "CarrierUnloaded";
        const string EventLotStart = "LotStart";
        const string EventLotFinished = "LotFinished";
        const string EventEquipmentStatusChanged = "EquipmentStatusChanged";
        const string EventEquipmentModeChanged = "EquipmentModeChanged";

        public PMEntity()
        {
            Running = false;
            IsAutoMode = false;
            Name = "Chamber";

            // The machine starts in Init and stays there until MSG.Idle runs fInit.
            fsm = new StateMachine<PMEntity>(Name, (int)PMState.Init, 50);


            EnterExitTransition(PMState.Init, fEnterInit, MSG.Idle, null);
            Transition(PMState.Init, MSG.Idle, fInit, PMState.Idle);

            // Error has no transitions of its own, so only the any-state transitions apply there,
            // and Reset is the way back to Idle.
            EnterExitTransition(PMState.Error, fEnterError, FSM_MSG.NONE, null);

            // Warnings never change state. Alarms go to Error unless fAlarm refuses: Init stays in
            // Init, and Process is routed through its own Error transition.
            AnyStateTransition((int)FSM_MSG.WARNING, fWarning, (int)FSM_STATE.SAME_STATE);
            AnyStateTransition((int)FSM_MSG.ALARM, fAlarm, (int)PMState.Error);

            // Reset targets Idle from any state, but fReset accepts it only in Error, so it cannot
            // cut a running operation short.
            AnyStateTransition((int)MSG.Reset, fReset, (int)PMState.Idle);

            // Mode changes loop back to Idle, so they are accepted only while idle.
            Transition(PMState.Idle, MSG.SetAutoMode, fSetAutoMode, PMState.Idle);
            Transition(PMState.Idle, MSG.SetManualMode, fSetManualMode, PMState.Idle);

            // Each operation follows the same pattern. Its start handler leaves Idle, each timer
            // tick calls the monitor handler until it returns true and the machine goes back to
            // Idle, and Abort stops the routine and returns to Idle.
            Transition(PMState.Idle, MSG.Vent, fStartVent, PMState.Vent);

            Transition(PMState.Vent, FSM_MSG.TIMER, fVent, PMState.Idle);
            Transition(PMState.Vent, MSG.Abort, fAbortVent, PMState.Idle);
            // Vent and PumpDown can switch directly into each other. If the abort fails during the
            // switch, Error is posted, and both states take Error to Error.
            Transition(PMState.Vent, MSG.PumpDown, fVentToPumping, PMState.PumpDown);
            Transition(PMState.Vent, MSG.Error, null, PMState.Error);

            Transition(PMState.Idle, MSG.PumpDown, fStartPumpDown, PMState.PumpDown);
            Transition(PMState.PumpDown, FSM_MSG.TIMER, fPumpDown, PMState.Idle);
            Transition(PMState.PumpDown, MSG.Abort, fAbortPumping, PMState.Idle);
            Transition(PMState.PumpDown, MSG.Vent, fPumpingToVent, PMState.Vent);
            Transition(PMState.PumpDown, MSG.Error, null, PMState.Error);

            Transition(PMState.Idle, MSG.StopPumpDown, fStartStopPump, PMState.StopPumpDown);
            Transition(PMState.StopPumpDown, FSM_MSG.TIMER, fStopPump, PMState.Idle);
            Transition(PMState.StopPumpDown, MSG.Abort, fAbortStopPump, PMState.Idle);

            Transition(PMState.Idle, MSG.GasFlow, fStartGasFlow, PMState.GasFlow);
            Transition(PMState.GasFlow, FSM_MSG.TIMER, fGasFlow, PMState.Idle);
            Transition(PMState.GasFlow, MSG.Abort, fAbortGasFlow, PMState.Idle);

            Transition(PMState.Idle, MSG.StopGasFlow, fStartStopGasFlow, PMState.StopGasFlow);
            Transition(PMState.StopGasFlow, FSM_MSG.TIMER, fStopGasFlow, PMState.Idle);
            Transition(PMState.StopGasFlow, MSG.Abort, fAbortStopGasFlow, PMState.Idle);

            Transition(PMState.Idle, MSG.RfPower, fStartRfPower, PMState.RfPower);
            Transition(PMState.RfPower, FSM_MSG.TIMER, fRfPower, PMState.Idle);
            Transition(PMState.RfPower, MSG.Abort, fAbortRfPower, PMState.Idle);

            Transition(PMState.Idle, MSG.LeakCheck, fStartLeakCheck, PMState.LeakCheck);
            Transition(PMState.LeakCheck, FSM_MSG.TIMER, fLeakCheck, PMState.Idle);
            Transition(PMState.LeakCheck, MSG.Abort, fAbortLeakCheck, PMState.Idle);

            Transition(PMState.Idle, MSG.CyclePurge, fStartCyclePurge, PMState.CyclePurge);
            Transition(PMState.CyclePurge, FSM_MSG.TIMER, fCyclePurge, PMState.Idle);
            Transition(PMState.CyclePurge, MSG.Abort, fAbortCyclePurge, PMState.Idle);

            // A recipe run loads in RunRecipe, then moves through PreProcess, Process and
            // PostProcess; each step is triggered by a message posted by the previous handler. An
            // Error in RunRecipe goes to Idle, not to Error.
            Transition(PMState.Idle, MSG.RunRecipe, fProcessLoadRecipe, PMState.RunRecipe);
            Transition(PMState.RunRecipe, MSG.PreProcess, fStartPreProcess, PMState.PreProcess);
            Transition(PMState.RunRecipe, MSG.Abort, null, PMState.Idle);
            Transition(PMState.RunRecipe, MSG.Error, null, PMState.Idle);

            // PreProcess loops on the timer and moves on only when fPreProcess posts Process, or
            // when an abort or error arrives.
            Transition(PMState.PreProcess, FSM_MSG.TIMER, fPreProcess, PMState.PreProcess);
            Transition(PMState.PreProcess, MSG.Abort, fAbortPreProcess, PMState.Idle);
            Transition(PMState.PreProcess, MSG.RciepeAbort, fAbortPreProcess, PMState.Idle);
            Transition(PMState.PreProcess, MSG.Error, fAbortPreProcess, PMState.Error);

            Transition(PMState.PreProcess, MSG.Process, fStartProcess, PMState.Process);

            Transition(PMState.Process, FSM_MSG.TIMER, fProcess, PMState.Process);
            Transition(PMState.Process, MSG.Error, fAbortProcess, PMState.Error);
            // Aborting a running recipe still passes through PostProcess, so the cleanup started
            // by fAbortProcess is monitored there.
            Transition(PMState.Process, MSG.RciepeAbort, fAbortProcess, PMState.PostProcess);
            // Pause, resume, update and skip act on the routine without leaving Process. Check
            // lets them through only in Process.
            Transition(PMState.Process, MSG.RecipePause, fPauseProcess, PMState.Process);
            Transition(PMState.Process, MSG.RecipeResume, fResumeRecipe, PMState.Process);

            Transition(PMState.Process, MSG.RecipeUpdate, fUpdateRecipe, PMState.Process);
            Transition(PMState.Process, MSG.RecipeSkipStep, fSkipStep, PMState.Process);



            // Every exit from Process, to PostProcess or to Error, calls processRoutine.Exit.
            EnterExitTransition(PMState.Process, fEnterProcess, FSM_MSG.NONE, fExitProcess);

            Transition(PMState.Process, MSG.PostProcess, fStartPostProcess, PMState.PostProcess);
            Transition(PMState.PostProcess, FSM_MSG.TIMER, fPostProcess, PMState.Idle);
            Transition(PMState.PostProcess, MSG.Abort, fAbortPostProcess, PMState.Idle);
            Transition(PMState.PostProcess, MSG.RciepeAbort, fAbortPostProcess, PMState.Idle);
            Transition(PMState.PostProcess, MSG.Error, null, PMState.Error);

            // Leaving PostProcess by timer, abort or error closes the routine and sends
            // LotFinished.
            EnterExitTransition(PMState.PostProcess, null, FSM_MSG.NONE, fExitPostProcess);

            //数据上传
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.IsAutoMode.ToString(), () => IsAutoMode);
            // Each reading is a delegate that runs when the data center reads it, so the values,
            // and the elapsed-time strings, are computed at read time.
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.CurrentModuleState.ToString(), () => fsm.State);
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.IsPumpingOkForProcess.ToString(), () => IsPumpingOkForProcess);
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.IsGasFlowingOkForProcess.ToString(), () => IsGasFlowingOkForProcess);
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.CycleEclapseTime.ToString(), () => PumpTime);
            // Step times are divided by 1000 and printed with no decimals, so 12400 shows as "12".
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.StepEclapseRfTime.ToString(), () => (processRoutine.CurStepTotalRfTime / 1000.0).ToString("F0"));
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.StepEclapseTime.ToString(), () => (processRoutine.CurStepElpasedTime / 1000.0).ToString("F0"));
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.StepTotalTime.ToString(), () => (processRoutine.CurStepTotalTime / 1000.0).ToString("F0"));
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.RiepeStatus.ToString(), () => _processStatus);

            DATA.Subscribe(ModuleName.PM.ToString(), StateData.RecipeElpasedTime.ToString(), () => RecipeElapsedTime);
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.LeakCheckElapseTime.ToString(), () => LeakCheckElapseTime);
            DATA.Subscribe(string.Format("{0}.{1}", ModuleName.PM, StateData.Alarm), EV.GetAlarmEvent);
            // Shows CurStepNum plus one, so step 0 shows as 1.
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.RiepeRemainStep.ToString(), () => processRoutine.CurStepNum + 1);
            // In PreProcess the name comes from the pre-process routine; in every other state the
            // process routine's current value is reported, even after the run ends.
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.CurrentRecipeName.ToString(), () =>
            {
                switch ((PMState)(fsm.State))
                {
                    case PMState.PreProcess:
                        return preProcessRoutine.CurrentRecipeBaseName;
                    default:
                        return processRoutine.CurrentRecipeBaseName;
                }

            });
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.TotalCycleCount.ToString(), () => processRoutine.TotalCycle);
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.RealRecipeName.ToString(), () => processRoutine.CurrentRecipeRunningName);
            // Chooses between the two routines in the same way as the recipe name above.
            DATA.Subscribe(ModuleName.PM.ToString(), StateData.CurrentLotName.ToString(), () =>
            {
                switch ((PMState)(fsm.State))
                {
                    case PMState.PreProcess:
                        return preProcessRoutine.CurrentLotName;
                    default:
                        return processRoutine.CurrentLotName;
                }
            });

            // Reads the recipe list for "Triton160" from the file manager on every read, passing
            // false to GetRecipes.
            DATA.Subscribe("RecipeList", () => Singleton<RecipeFileManager>.Instance.GetRecipes("Triton160", false).ToList());
            DATA.Subscribe("EquipmentMode", () =>
            {
                return IsAutoMode ? (int)EnumEquipmentMode.Auto : (int)EnumEquipmentMode.Manual;
            });

            // Maps the state to one of four equipment statuses and, as a side effect, sends
            // EquipmentStatusChanged when the result differs from the previous read. A change is
            // seen only when this is read, so a state passed through between two reads raises
            // nothing. The stored value starts at 0, so the first read raises the event whenever
            // the mapped status is not 0.
            DATA.Subscribe("EquipmentStatus", () =>
            {
                int eState = (int)EnumEquipmentStatus.Uninit;
                switch ((PMState)(fsm.State))
                {
                    case PMState.Error:
                        eState = (int)EnumEquipmentStatus.Error;
                        break;
                    case PMState.Init:
                        eState = (int)EnumEquipmentStatus.Uninit;
                        break;
                    case PMState.Idle:
                        eState = (int)EnumEquipmentStatus.Idle;
                        break;
                    // Every other state counts as Running, including Vent, PumpDown, LeakCheck and
                    // the recipe states.
                    default:
                        eState = (int)EnumEquipmentStatus.Running;
                        break;
                }

                if (_preEquipmentState != eState)
                {
                    EV.Notify(EventEquipmentStatusChanged, new SerializableDictionary<string, string>());
                }

                _preEquipmentState = eState;

                return eState;
            });

            //MAP Message
            EnumLoop<PMState>.ForEach(item =>
            {
                // Gives every state its enum name in the machine; the loop below does the same for
                // every message.
                fsm.MapState((int)item, item.ToString());
            });
            EnumLoop<PMEntity.MSG>.ForEach(item =>
            {
                fsm.MapMessage((int)item, item.ToString());
            });

            // The events are registered here, before any handler or operation can raise them.
            EV.Subscribe(new EventItem("Event", EventCarrierLoaded, "Event Carrier Loaded"));
            EV.Subscribe(new EventItem("Event", EventCarrierUnloaded, "Event Carrier Unloaded"));
            EV.Subscribe(new EventItem("Event", EventLotStart, "EventLotStart"));
            EV.Subscribe(new EventItem("Event", EventLotFinished, "EventLotFinished"));
            EV.Subscribe(new EventItem("Event", EventEquipmentStatusChanged, "EventEquipmentStatusChanged"));
            EV.Subscribe(new EventItem("Event", EventEquipmentModeChanged, "EventEquipmentModeChanged"));

            // The carrier load and unload operations only raise their events, and they always
            // report success.
            OP.Subscribe("CarrierLoad", (cmd, args) =>
            {
                EV.Notify(EventCarrierLoaded, new SerializableDictionary<string, string>());
                return true;
            });

            OP.Subscribe("CarrierUnload", (cmd, args) =>
            {
                EV.Notify(EventCarrierUnloaded, new SerializableDictionary<string, string>());
                return true;
            });
        }
        
        /// <summary>
        /// Returns the running name and content of the active routine's recipe. In RunRecipe,
        /// PostProcess and every other state, both strings are empty.
        /// </summary>
        public Tuple<string, string> GetRecipeInfo()
        {
            if (fsm.State == (int)PMState.PreProcess)
            {
                return new Tuple<string, string>(preProcessRoutine.CurrentRecipeRunningName, preProcessRoutine.CurrentRecipeContent);
            }
            else if (fsm.State == (int)PMState.Process)
            {
                return new Tuple<string, string>(processRoutine.CurrentRecipeRunningName, processRoutine.CurrentRecipeContent);
            }
            else
            {
                return new Tuple<string, string>(string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// First rejects any message that has no transition from the current state, then applies
        /// extra message rules: RunRecipe needs Idle, and recipe control needs Process. The reason
        /// is empty when true. For example, RecipePause during PreProcess fails the first test,
        /// because PreProcess has no RecipePause transition.
        /// </summary>
        public bool Check(int msg, out string reason, params object[] args)
        {
            if (!fsm.FindTransition(fsm.State, msg))
            {
                // The casts make the reason show the state and message by name, such as "Chamber
                // is in Vent".
                reason = string.Format("{0} is in {1}，can not do {2}", Name, (PMState)fsm.State, (PMEntity.MSG)msg);
                return false;
            }

            bool bRet = true;
            reason = "";

            switch (msg)
            {
                case (int)MSG.RunRecipe:
                    {
                        if (fsm.State != (int)PMState.Idle)
                        {
                            reason = string.Format("{0} Is In {1}，Can not do {2}", Name, (PMState)(fsm.State), (PMEntity.MSG)msg);
                            bRet = false;
                        }
                    }
                    break;

                case (int)MSG.RecipeSkipStep:
                case (int)MSG.RecipePause:
                case (int)MSG.RecipeResume:
                case (int)MSG.RecipeUpdate:
                    {
                        if (fsm.State != (int)PMState.Process)
                        {
                            reason = string.Format("{0} not running recipe，can not do {1}", Name, (PMEntity.MSG)msg);
                            bRet = false;
                        }
                    }
                    break;
                default:
                    break;
            }


            return bRet;

        }

        /// <summary>
        /// Initializes all eleven routines, marks the entity as running and calls Default, which
        /// has no body.
        /// </summary>
        protected override bool Init()
        {
            _rfPowerRoutine.Initialize();
            _gasFlowRoutine.Initialize();
            _stopGasFlowRoutine.Initialize();
            _pumpRoutine.Initialize();
            _stopPumpRoutine.Initialize();
            cyclePurgeRoutine.Initialize();
            _ventRountine.Initialize();
            processRoutine.Initialize();
            preProcessRoutine.Initialize();
            postProcessRoutine.Initialize();
            _leakCheckRoutine.Initialize();

            Running = true;
            Default();
            return true;
        }

        #region State Functions

        /// <summary>
        /// Already in auto mode is a no-op; otherwise the switch raises EquipmentModeChanged and
        /// posts a system message.
        /// </summary>
        bool fSetAutoMode(object[] objs)
        {
            if (IsAutoMode)
                return true;
            IsAutoMode = true;
            EV.Notify(EventEquipmentModeChanged, new SerializableDictionary<string, string>());
            EV.PostMessage("System", Triton160EventEnum.AlarmHappened, Resources.GlobalLableAutoMode);
            return true;
        }

        bool fSetManualMode(object[] objs)
        {
            if (!IsAutoMode)
                return true;

            // Manual mode is refused while FA is enabled and the host link is online remote and
            // communicating. A warning is posted, the mode is kept, and the handler still returns
            // true, which loops back to Idle.
            if (SC.GetValue<bool>("System_EnableFa")
                && Singleton<FaManager>.Instance.FaControlState == "OnlineRemote"
                && Singleton<FaManager>.Instance.FaCommunicationState == "EnabledCommunicating")
            {
                EV.PostWarningLog("System", Resources.SystemInOnlineRemoteModeCanNotSwitchToManualSwitchOffHostControlFirst, 2);
                return true;
            }
            IsAutoMode = false;
            EV.Notify(EventEquipmentModeChanged, new SerializableDictionary<string, string>());
            EV.PostMessage("System", Triton160EventEnum.AlarmHappened, Resources.GlobalLableManualMode);
            return true;
        }

        bool fEnterInit(object[] objs)
        {
            return true;
        }

        bool fInit(object[] objs)
        {
            return true;
        }

        /// <summary>
        /// When Error is entered during a recipe run, LotFinished is sent with the pre-process
        /// routine's lot and recipe names.
        /// </summary>
        bool fEnterError(object[] objs)
        {

            if (IsProcessMode)
            {
                SerializableDictionary<string, string> sparam = new SerializableDictionary<string, string>();
                sparam.Add("LotId", preProcessRoutine.CurrentLotName);
                sparam.Add("RecipeId", preProcessRoutine.CurrentRecipeBaseName);

                EV.Notify(EventLotFinished, sparam);
                // The run ends here, before any post-process ends, so its record is closed as
                // aborted.
                if (CurrentRunningJob != null)
                    Singleton<ProcessRecorder>.Instance.EndRecipeProcess(CurrentRunningJob.RecipeRunId, Torrozo.Core.Equipment.SusceptorDefine.SusceptorStatus.Aborted);
            }

            return true;
        }

        bool fWarning(object[] objs)
        {
            return true;
        }

        /// <summary>
        /// In Init the alarm is refused, so the machine stays in Init. In Process it becomes an
        /// Error message, so Process's Error transition runs fAbortProcess and starts post-process
        /// cleanup on the way to Error. In every other state the alarm goes straight to Error.
        /// </summary>
        bool fAlarm(object[] objs)
        {
            if (fsm.State == (int)PMState.Init)
                return false;

            if (fsm.State == (int)PMState.Process)
            {
                PostMsg(PMEntity.MSG.Error);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Reset is accepted only in Error; in any other state the transition is refused.
        /// </summary>
        bool fReset(object[] objs)
        {
            if (fsm.State == (int)PMState.Error)
                return true;
            return false;
        }
        /// <summary>
        /// Last value returned by the EquipmentStatus reading, compared on each read to detect a
        /// change.
        /// </summary>
        private int _preEquipmentState;
        public void ToggleChamberStatus()
        {
        }

        /// <summary>
        /// Called at the end of Init; it has no body.
        /// </summary>
        public void Default()
        {
        }

        public void AlarmEvent()
        {
        }

        /// <summary>
        /// A start that ends at once, done or failed, returns false, so the machine stays in Idle.
        /// Only a routine that is still running enters Vent.
        /// </summary>
        bool fStartVent(object[] objs)
        {
            Result ret = _ventRountine.Start();
            if (ret == Result.DONE)
            {
                return false;
            }
            else if (ret == Result.FAIL)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Done and failed both return true, which goes back to Idle; any other result keeps Vent
        /// until the next timer tick.
        /// </summary>
        bool fVent(object[] objs)
        {
            Result ret = _ventRountine.Monitor();
            if (ret == Result.DONE)
                return true;
            else if (ret == Result.FAIL)
            {
                return true;
            }

            return false;
        }

        bool fAbortVent(object[] objs)
        {
            _ventRountine.Abort();
            return true;
        }

        /// <summary>
        /// After the abort, fStartPumpDown is called directly, so the pump start time is reset and
        /// the pump routine starts as it would from Idle.
        /// </summary>
        bool fVentToPumping(object[] objs)
        {
            // The running vent must abort cleanly before pumping starts. Otherwise Vent is kept
            // and Error is posted, which leaves it for Error.
            Result ret = _ventRountine.Abort();
            if (ret != Result.DONE)
            {
                PostMsg(PMEntity.MSG.Error);
                return false;
            }

            fStartPumpDown(null);
            return true;
        }

        /// <summary>
        /// The start time is recorded before the routine starts, so PumpTime counts from this call
        /// even if the start fails. A start that is done, failed or timed out keeps the machine in
        /// Idle.
        /// </summary>
        bool fStartPumpDown(object[] objs)
        {
            _pumpStartTime = DateTime.Now;
            Result ret = _pumpRoutine.Start();
            if (ret == Result.DONE)
            {
                return false;
            }
            else if (ret == Result.FAIL)
            {
                return false;
            }
            else if (ret == Result.TIMEOUT)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A timeout is treated like a failure: both end PumpDown and return to Idle.
        /// </summary>
        bool fPumpDown(object[] objs)
        {
            Result ret = _pumpRoutine.Monitor();
            if (ret == Result.DONE)
                return true;
            else if (ret == Result.FAIL || ret == Result.TIMEOUT)
            {
                return true;
            }

            return false;
        }

        bool fAbortPumping(object[] objs)
        {
            _pumpRoutine.Abort();
            return true;
        }

        /// <summary>
        /// Mirrors fVentToPumping. If the pump routine does not abort to DONE, Error is posted and
        /// PumpDown is kept, and PumpDown then takes Error to Error. On success the vent routine
        /// starts and the machine enters Vent.
        /// </summary>
        bool fPumpingToVent(object[] objs)
        {
            Result ret = _pumpRoutine.Abort();
            if (ret != Result.DONE)
            {
                PostMsg(PMEntity.MSG.Error);
                return false;
            }

            fStartVent(null);

            return true;
        }

        /// <summary>
        /// Passes the message arguments through to the routine, as the gas flow, RF power, cycle
        /// purge and leak check starts do; vent and pump down start without arguments.
        /// </summary>
        bool fStartStopPump(object[] objs)
        {
            Result ret = _stopPumpRoutine.Start(objs);
            if (ret == Result.DONE)
            {
                return false;
            }
            else if (ret == Result.FAIL)
            {
                return false;
            }
            else if (ret == Result.TIMEOUT)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the same rule as fPumpDown: done, failed and timed out all return to Idle.
        /// </summary>
        bool fStopPump(object[] objs)
        {
            Result ret = _stopPumpRoutine.Monitor();
            if (ret == Result.DONE)
                return true;
            else if (ret == Result.FAIL || ret == Result.TIMEOUT)
            {
                return true;
            }

            return false;
        }

        bool fAbortStopPump(object[] objs)
        {
            _stopPumpRoutine.Abort();
            return true;
        }

        /// <summary>
        /// Any result other than done, failed or timed out enters GasFlow.
        /// </summary>
        bool fStartGasFlow(object[] objs)
        {
            Result ret = _gasFlowRoutine.Start(objs);
            if (ret == Result.DONE)
            {
                return false;
            }
            else if (ret == Result.FAIL)
            {
                return false;
            }
            else if (ret == Result.TIMEOUT)
            {
                return false;
            }

            return true;
        }

        bool fGasFlow(object[] objs)
        {
            Result ret = _gasFlowRoutine.Monitor();
            if (ret == Result.DONE)
                return true;
            else if (ret == Result.FAIL || ret == Result.TIMEOUT)
            {
                return true;
            }

            return false;
        }

        bool fAbortGasFlow(object[] objs)
        {
            _gasFlowRoutine.Abort();
            return true;
        }

        /// <summary>
        /// Follows the same start rule as gas flow.
        /// </summary>
        bool fStartStopGasFlow(object[] objs)
        {
            Result ret = _stopGasFlowRoutine.Start(objs);
            if (ret == Result.DONE)
            {
                return false;
            }
            else if (ret == Result.FAIL)
            {
                return false;
            }
            else if (ret == Result.TIMEOUT)
            {
                return false;
            }

            return true;
        }

        bool fStopGasFlow(object[] objs)
        {
            Result ret = _stopGasFlowRoutine.Monitor();
            if (ret == Result.DONE)
                return true;
            else if (ret == Result.FAIL || ret == Result.TIMEOUT)
            {
                return true;
            }

            return false;
        }

        bool fAbortStopGasFlow(object[] objs)
        {
            _stopGasFlowRoutine.Abort();
            return true;
        }

        /// <summary>
        /// Follows the same start rule as gas flow.
        /// </summary>
        bool fStartRfPower(object[] objs)
        {
            Result ret = _rfPowerRoutine.Start(objs);
            if (ret == Result.DONE)
            {
                return false;
            }
            else if (ret == Result.FAIL)
            {
                return false;
            }
            else if (ret == Result.TIMEOUT)
            {
                return false;
            }

            return true;
        }

        bool fRfPower(object[] objs)
        {
            Result ret = _rfPowerRoutine.Monitor();
            if (ret == Result.DONE)
                return true;
            else if (ret == Result.FAIL || ret == Result.TIMEOUT)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls AbortRf and then the general Abort.
        /// </summary>
        bool fAbortRfPower(object[] objs)
        {
            _rfPowerRoutine.AbortRf();
            _rfPowerRoutine.Abort();
            return true;
        }

        /// <summary>
        /// Like vent, only done and failed are checked; any other result enters CyclePurge.
        /// </summary>
        bool fStartCyclePurge(object[] objs)
        {
            Result ret = cyclePurgeRoutine.Start(objs);
            if (ret == Result.DONE)
            {
                return false;
            }
            else if (ret == Result.FAIL)
            {
                return false;
            }

            return true;
        }

        bool fCyclePurge(object[] objs)
        {
            Result ret = cyclePurgeRoutine.Monitor();
            if (ret == Result.DONE)
                return true;
            else if (ret == Result.FAIL)
            {
                return true;
            }

            return false;
        }

        bool fAbortCyclePurge(object[] objs)
        {
            cyclePurgeRoutine.Abort();
            return true;
        }


        /// <summary>
        /// The recipe is loaded inside the transition. On DONE the machine enters RunRecipe with
        /// PreProcess already posted; on FAIL it stays in Idle with the failure status. Any other
        /// result enters RunRecipe without posting a message here.
        /// </summary>
        bool fProcessLoadRecipe(object[] objs)
        {
            _processStatus = Resources.PMEntity_fProcessLoadRecipe_LoadingRecipeFile;
            _recipeStartTime = DateTime.Now;
            // The last run's job is dropped, so nothing is recorded against it before PreProcess
            // makes the new one.
            CurrentRunningJob = null;

            Result ret = preProcessRoutine.LoadRecipe(objs);
            if (ret == Result.DONE)
            {
                PostMsg(PMEntity.MSG.PreProcess);
                return true;
            }
            else if (ret == Result.FAIL)
            {
                _processStatus = Resources.PMEntity_fProcessLoadRecipe_LoadingRecipeFileFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The pump timer is reset because PumpTime is also live in PreProcess. On FAIL, Error is
        /// posted and the machine stays in RunRecipe, whose Error transition goes to Idle. LotStart
        /// is sent only when the routine is still running after Start.
        /// </summary>
        bool fStartPreProcess(object[] objs)
        {
            _pumpStartTime = DateTime.Now;
            _processStatus = Resources.PMEntity_fStartPreProcess_PreparingRunningRecipe;

            Torrozo.Core.RT.Routine.Result ret = preProcessRoutine.Start(objs);
            // A pre-process that finishes at once still enters PreProcess, whose timer then posts
            // Process.
            if (ret == Result.DONE)
            {
                return true;
            }
            else if (ret == Result.FAIL)
            {
                _processStatus = Resources.PMEntity_fStartPreProcess_PreparingRunningRecipeFailed;
                PostMsg(PMEntity.MSG.Error);
                return false;
            }
            else
            {
                SerializableDictionary<string, string> sparam = new SerializableDictionary<string, string>();
                sparam.Add("LotId", preProcessRoutine.CurrentLotName);
                sparam.Add("RecipeId", preProcessRoutine.CurrentRecipeBaseName);

                EV.Notify(EventLotStart, sparam);
            }

            return true;
        }

        /// <summary>
        /// On DONE, Process is posted with seven arguments in this order: base name, running name,
        /// 0, lot name, content, head and step list. fStartProcess passes them to
        /// processRoutine.Start. On FAIL, Error is posted, and PreProcess takes it to Error through
        /// fAbortPreProcess.
        /// </summary>
        bool fPreProcess(object[] objs)
        {
            _processStatus = Resources.PMEntity_fPreProcess_RunRecipePumpingDown;

            Torrozo.Core.RT.Routine.Result ret = preProcessRoutine.Monitor();
            if (ret == Result.DONE)
            {
                PostMsg(PMEntity.MSG.Process, new object[]{
                    preProcessRoutine.CurrentRecipeBaseName, preProcessRoutine.CurrentRecipeRunningName,
                    0,preProcessRoutine.CurrentLotName,
                    preProcessRoutine.CurrentRecipeContent,preProcessRoutine.CurrentRecipeHead,
                    preProcessRoutine.CurrentRecipeStepList});

                return true;
            }
            else if (ret == Result.FAIL)
            {
                _processStatus = Resources.PMEntity_fPreProcess_RunRecipePumpingDownFailed;
                PostMsg(PMEntity.MSG.Error);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used for Abort, RciepeAbort and Error in PreProcess.
        /// </summary>
        bool fAbortPreProcess(object[] objs)
        {
            _processStatus = Resources.PMEntity_fAbortPreProcess_RunRecipePumpingDownAborted;
            preProcessRoutine.Abort();
            return true;
        }

        /// <summary>
        /// Every result returns true, so the machine always enters Process. A failed start also
        /// posts Error, which then takes Process through fAbortProcess to Error.
        /// </summary>
        bool fStartProcess(object[] objs)
        {
            _processStatus = Resources.PMEntity_fStartProcess_StartRunningRecipe;

            Result ret = processRoutine.Start(objs);
            if (ret == Result.DONE)
            {
                return true;
            }
            else if (ret == Result.FAIL)
            {
                _processStatus = Resources.PMEntity_fStartProcess_RunRecipeFailed;
                PostMsg(PMEntity.MSG.Error);
                return true;
            }


            return true;
        }

        /// <summary>
        /// On DONE, PostProcess is posted with the running name and content, which
        /// fStartPostProcess hands to the post-process routine.
        /// </summary>
        bool fProcess(object[] objs)
        {
            _processStatus = Resources.PMEntity_fProcess_RunningRecipe;

            Result ret = processRoutine.Monitor();
            if (ret == Result.DONE)
            {
                PostMsg(PMEntity.MSG.PostProcess, new object[]{
                processRoutine.CurrentRecipeRunningName, processRoutine.CurrentRecipeContent});

                return true;
            }
            else if (ret == Result.FAIL)
            {
                _processStatus = Resources.PMEntity_fStartProcess_RunRecipeFailed;
                PostMsg(PMEntity.MSG.Error);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used for both Error, which goes to Error, and RciepeAbort, which goes to PostProcess. It
        /// stops the recipe and starts the post-process routine with the current recipe name and
        /// content.
        /// </summary>
        bool fAbortProcess(object[] objs)
        {
            _processStatus = Resources.PMEntity_fAbortProcess_RunningRecipeAborted;
            processRoutine.AbortRecipe();

            Result ret = postProcessRoutine.Start(new object[]{
                processRoutine.CurrentRecipeRunningName, processRoutine.CurrentRecipeContent});
            // If cleanup finishes or fails at once, Process is still left; a failure also posts an
            // Error, which PostProcess takes to Error.
            if (ret == Result.DONE)
            {
                return true;
            }
            else if (ret == Result.FAIL)
            {
                PostMsg(PMEntity.MSG.Error);
                _processStatus = Resources.PMEntity_fAbortProcess_RunRecipeAborted;
                return true;
            }
            return true;
        }

        bool fEnterProcess(object[] objs)
        {
            return true;
        }

        /// <summary>
        /// Runs on every exit from Process, including the exit to Error.
        /// </summary>
        bool fExitProcess(object[] objs)
        {
            processRoutine.Exit();
            return true;
        }

        /// <summary>
        /// Like fStartPreProcess and fEnterError, it uses the pre-process routine's lot and recipe
        /// names.
        /// </summary>
        bool fExitPostProcess(object[] objs)
        {
            postProcessRoutine.Exit();

            SerializableDictionary<string, string> sparam = new SerializableDictionary<string, string>();
            sparam.Add("LotId", preProcessRoutine.CurrentLotName);
            sparam.Add("RecipeId", preProcessRoutine.CurrentRecipeBaseName);

            EV.Notify(EventLotFinished, sparam);
            return true;
        }

        /// <summary>
        /// Pause, resume and skip set the status text and act only on the process routine.
        /// </summary>
        private bool fPauseProcess(object[] objs)
        {
            _processStatus = "run recipe paused";
            processRoutine.PauseRecipe();
            return false;
        }

        private bool fResumeRecipe(object[] objs)
        {
            _processStatus = "run recipe resumed";
            processRoutine.ResumeRecipe();
            return false;
        }

        private bool fSkipStep(object[] objs)
        {
            _processStatus = Resources.PMEntity_fSkipStep_RunRecipeSkipped;
            processRoutine.SkipCurrentRecipeStep();
            return false;
        }

        /// <summary>
        /// objs[0] is cast to string, so the message must carry the recipe text first.
        /// </summary>
        private bool fUpdateRecipe(object[] objs)
        {
            processRoutine.UpdateRecipe((string)objs[0]);
            return false;
        }

        /// <summary>
        /// On DONE or FAIL the handler returns false, which keeps Process. A failure also posts
        /// Error, which Process handles through fAbortProcess.
        /// </summary>
        bool fStartPostProcess(object[] objs)
        {
            _processStatus = Resources.PMEntity_fStartPostProcess_RunRecipePostProcess;
            Result ret = postProcessRoutine.Start(objs);
            if (ret == Result.DONE)
            {
                return false;
            }
            else if (ret == Result.FAIL)
            {
                PostMsg(PMEntity.MSG.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called on each timer tick. Returning true goes to Idle, and fExitPostProcess then runs
        /// on the way out.
        /// </summary>
        bool fPostProcess(object[] objs)
        {
            _processStatus = Resources.PMEntity_fPostProcess_RunRecipeCyclePurge;
            // Success leaves for Idle. Failure stays and posts an Error message, which leaves for
            // Error.
            Result ret = postProcessRoutine.Monitor();
            if (ret == Result.DONE)
            {
                _processStatus = Resources.PMEntity_fPostProcess_RecipeCompleted;
                return true;
            }
            else if (ret == Result.FAIL)
            {
                _processStatus = Resources.PMEntity_fPostProcess_RunRecipeCyclePurgeError;
                PostMsg(PMEntity.MSG.Error);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Used for Abort and RciepeAbort in PostProcess; fExitPostProcess still sends LotFinished
        /// afterwards.
        /// </summary>
        bool fAbortPostProcess(object[] objs)
        {
            _processStatus = Resources.PMEntity_fAbortPostProcess_RecipeAborted;
            postProcessRoutine.Abort();
            return true;
        }

        /// <summary>
        /// The start time is recorded before the routine starts. A start that is done, failed or
        /// timed out keeps the machine in Idle.
        /// </summary>
        bool fStartLeakCheck(object[] objs)
        {
            _leakCheckStartTime = DateTime.Now;

            Result ret = _leakCheckRoutine.Start(objs);
            if (ret == Result.DONE)
            {
                return false;
            }
            else if (ret == Result.FAIL)
            {
                return false;
            }
            else if (ret == Result.TIMEOUT)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the other monitors, a failure or timeout here also posts Error and a default
        /// alarm, besides returning true.
        /// </summary>
        bool fLeakCheck(object[] objs)
        {
            Result ret = _leakCheckRoutine.Monitor();
            if (ret == Result.DONE)
                return true;
            else if (ret == Result.FAIL || ret == Result.TIMEOUT)
            {
                PostMsg(PMEntity.MSG.Error);
                EV.PostMessage("System", EventEnum.DefaultAlarm, "Leak check stopped due to error");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls AbortLeakCheck rather than the general Abort.
        /// </summary>
        bool fAbortLeakCheck(object[] objs)
        {
            _leakCheckRoutine.AbortLeakCheck();
            return true;
        }

        #endregion

    }
}
