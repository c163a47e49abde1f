/*
 * Common sequence steps shared by process routines: each public step method hands a step id, an
 * action and usually a completion test to the base routine's Check, ExecuteAndWait, Delay, Execute
 * or Loop helpers, then turns the returned outcome into RoutineFaildException or
 * RoutineBreakException. Progress and faults are reported through the caller's notify and error
 * callbacks, or through the virtual Notify, Warning and Stop methods in the later checks. Valves,
 * flow controllers, sensors and pressure meters are read from DeviceModel, and a null device is
 * skipped or counted as already in the wanted state. InitCommon has to run before UpdateSCValue,
 * and StopRamp is the shared shutdown used by both Stop and Abort.
 */
using System;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.Device;
using Torrozo.Triton160.Common;
using Torrozo.RT.Properties;
using Torrozo.Triton160.RT.Device;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.IOCore;

namespace Torrozo.Triton160.RT.Routine
{
    /// <summary>
    /// 刻蚀工艺阶段
    /// </summary>
    public class CommonRoutine : Core.RT.Routine.SeqenecRoutine
    {
        /// <summary>
        /// Read only by End, where it decides whether a popup dialog is posted alongside the
        /// recipe-ended message.
        /// </summary>
        protected bool bUINotify;

        /// <summary>
        /// Passed as the event source and first argument by End, Notify, Warning and Stop, so it
        /// must be set before any of those post messages.
        /// </summary>
        public string Module { get; set; }

        /// <summary>
        /// Used by End for the finished message and the popup title, while Notify and Stop use
        /// Display instead.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Shown in the UI notify message and in the stop popup title and aborted event, alongside
        /// Module.
        /// </summary>
        public string Display { get; set; }

        #region SC
        /// <summary>
        /// Each SCItem stays null until InitCommon runs; the paired int keeps its default (1, 2 or
        /// 2) until then.
        /// </summary>
        protected SCItem<int> scOpenGasVavleTimeout = null;
        protected int dOpenGasVavleTimeout = 1;       //打开气阀超时时间

        protected SCItem<int> scCloseGasVavleTimeout = null;
        protected int dCloseGasVavleTimeout = 2;      //关闭气阀超时时间

        /// <summary>
        /// Filled by InitCommon from System_TimeLimitForOpenCloseSlitVavle and refreshed by
        /// UpdateSCValue.
        /// </summary>
        protected SCItem<int> scOpenCloseSlitVavleTimeout = null;
        protected int valveOpenCloseTimeout = 2;      //开关槽阀的超时时间
        #endregion

        #region Devices
        protected IoValve PV1 = null;
        protected IoValve PV2 = null;
        protected IoValve PV3 = null;
        protected IoValve PV4 = null;
        protected IoValve PV5 = null;
        protected IoValve PV6 = null;
        protected IoValve PV7 = null;
        protected IoValve PV8 = null;
        protected IoValve PV9 = null;
        protected IoValve SV7 = null;

        protected IoMfc mfc1 = null;
        protected IoMfc mfc2 = null;
        protected IoMfc mfc3 = null;
        protected IoMfc mfc4 = null;
        protected IoMfc mfc5 = null;
        protected IoMfc MfcVapor = null;

        /// <summary>
        /// Built once when the object is created, from whatever DeviceModel holds at that moment;
        /// entries may be null, and CloseAllValve and StopRamp skip null entries rather than
        /// failing.
        /// </summary>
        IoValve[] _valvesForPumping = new IoValve[] { DeviceModel.ValveChamberPurge, DeviceModel.ValveChamberVent, DeviceModel.ValveMfc1, DeviceModel.ValveMfc2
                                                    , DeviceModel.ValveMfc3, DeviceModel.ValveMfc4, DeviceModel.ValveMfc5, DeviceModel.ValveProcessGasFinal };
        #endregion

        public CommonRoutine()
        {
            // Starting false means End posts no popup unless a derived routine sets the flag.
            bUINotify = false;
            PV1 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            PV2 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            PV3 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            PV4 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            PV5 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            PV6 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            PV7 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            PV8 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            PV9 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            SV7 = DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString());
            mfc1 = DEVICE.GetDevice<IoMfc>(TritonDevice.T160.ToString());
            mfc2 = DEVICE.GetDevice<IoMfc>(TritonDevice.T160.ToString());
            mfc3 = DEVICE.GetDevice<IoMfc>(TritonDevice.T160.ToString());
            mfc4 = DEVICE.GetDevice<IoMfc>(TritonDevice.T160.ToString());
            mfc5 = DEVICE.GetDevice<IoMfc>(TritonDevice.T160.ToString());
            MfcVapor = DEVICE.GetDevice<IoMfc>(TritonDevice.T160.ToString());
        }

        /// <summary>
        /// Fetches the three setting items and copies their current values into the int fields; it
        /// returns true on every path it reaches. It must run before UpdateSCValue, which
        /// dereferences the SCItem fields without a null check.
        /// </summary>
        public bool InitCommon()
        {
            scOpenGasVavleTimeout = SC.GetSC<int>("System_TimeLimitOfOpenGasVavle");
            dOpenGasVavleTimeout = scOpenGasVavleTimeout.Value;
            scCloseGasVavleTimeout = SC.GetSC<int>("System_TimeLimitOfCloseGasValve");
            dCloseGasVavleTimeout = scCloseGasVavleTimeout.Value;
            scOpenCloseSlitVavleTimeout = SC.GetSC<int>("System_TimeLimitForOpenCloseSlitVavle");
            valveOpenCloseTimeout = scOpenCloseSlitVavleTimeout.Value;
            return true;
        }

        /// <summary>
        /// Re-reads the values from the SCItem objects stored by InitCommon, so a later change to a
        /// setting is picked up only when this is called.
        /// </summary>
        protected void UpdateSCValue()
        {
            dOpenGasVavleTimeout = scOpenGasVavleTimeout.Value;
            dCloseGasVavleTimeout = scCloseGasVavleTimeout.Value;
            valveOpenCloseTimeout = scOpenCloseSlitVavleTimeout.Value;
        }

        #region 基本操作
        /// <summary>
        /// Runs the base Loop step for this id with count as the repeat count, posting the
        /// one-based iteration number each time the step is entered.
        /// </summary>
        public void Loop(int id, string name, int count, Action<string> notify, Action<string> error)
        {
            var result = Loop(id, () =>
            {
                // LoopCounter is zero-based, so with name "Clean" and LoopCounter 0 the message
                // reads "Clean, Loop 1".
                notify(string.Format("{0}, Loop {1}", name, LoopCounter + 1));
                return true;
            }, count);

            // Only a FAIL outcome is turned into an exception here; any other settled outcome lets
            // the caller continue with the steps inside the loop.
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL) throw new Core.RT.Routine.RoutineFaildException();
            }
        }

        /// <summary>
        /// The step body never fails by itself, so the outcome comes from the base EndLoop; once
        /// the flag is set, FAIL throws RoutineFaildException and every other outcome throws
        /// RoutineBreakException.
        /// </summary>
        public void EndLoop(int id, Action<string> notify, Action<string> error)
        {
            var result =EndLoop(id, () =>
            {
                return true;
            });

            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL) throw new Core.RT.Routine.RoutineFaildException();
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// A single Check step that reports the step name and then tests the chamber door before
        /// the back panel door; the first open door found is the only one reported.
        /// </summary>
        public void CheckDoor(int id, string name, Action<string> notify, Action<string> error)
        {
            var result = Check(id, () =>
            {
                notify(name);
                notify(Resources.CommonRoutine_CheckDoor_CheckChamberDoor);
                // A sensor Value of false means the door is not closed; a missing sensor is
                // skipped, so a machine without it passes this part.
                if (DeviceModel.SensorChamberDoor != null &&!DeviceModel.SensorChamberDoor.Value)
                {
                    error(Resources.CommonRoutine_CheckDoor_ChamberDoorNotClosed);
                    return false;
                }
                // Reached only when the chamber door test passed or was skipped.
                notify(Resources.CommonRoutine_CheckDoor_CheckBackpanelDoor);
                if (DeviceModel.SensorBackPanelDoor != null &&!DeviceModel.SensorBackPanelDoor.Value)
                {
                    error(Resources.CommonRoutine_CheckDoor_BackpanelDoorNotClosed);
                    return false;
                }
                return true;
            });
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Tests the main pump in a fixed order, error state, then warning state, then running, and
        /// reports only the first condition that fails; a pump that is running with a warning still
        /// fails the check.
        /// </summary>
        public void CheckDryPump(int id, string name, Action<string> notify, Action<string> error)
        {
            var result = Check(id, () =>
            {
                notify(name);
                if (DeviceModel.MainPump.HasError)
                {
                    error("pump is in error state");
                    return false;
                }
                if (DeviceModel.MainPump.HasWarning)
                {
                    error("pump is in warning state");
                    return false;
                }
                if (!DeviceModel.MainPump.IsRunning)
                {
                    error("pump not running");
                    return false;
                }
                return true;
            });
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
            }
        }

        public void CheckPSWCommunaction(int id, string name, Action<string> notify, Action<string> error)
        {
            var result = Check(id, () =>
            {
                notify(name);
                return true;
            });
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    error("Pressure Switch Lost Communcation");
                    throw new Core.RT.Routine.RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Commands every valve in _valvesForPumping shut, then waits up to time seconds (time 5
        /// gives 5000 ms) until none of them reports an open Status.
        /// </summary>
        public void CloseAllValve(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);
                string reason;
                foreach (var valve in _valvesForPumping)
                {
                    // A refused close is reported but does not stop the loop, so the remaining
                    // valves are still commanded.
                    if (valve != null && !valve.TurnValve(false, out reason))
                    {
                        error(string.Format(Resources.CommonRoutine_CloseAllValve_CanNotCloseValve01, valve.Name, reason));
                    }
                }
                // Returning true even after a refusal leaves the decision to the wait test below,
                // which catches any valve still open.
                return true;
            }, () =>
            {
                // The wait finishes only once every non-null valve reads closed; one open valve
                // keeps the step waiting.
                foreach (var valve in _valvesForPumping)
                {
                    if (valve!= null && valve.Status)
                    {
                        return false;
                    }
                }
                return true;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                // On timeout each valve still open is named with the limit in seconds before the
                // step fails, so the operator sees exactly which valves stuck.
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    foreach (var valve in _valvesForPumping)
                    {
                        if (valve != null && valve.Status)
                        {
                            error(string.Format(Resources.CommonRoutine_CloseAllValve_CanNotCloseValve0In1S, valve.Name, time));
                        }
                    }
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// Ramps gas controllers 1 to 5 to zero and waits up to time seconds for all of their
        /// feedback readings to fall to 1.0 or below.
        /// </summary>
        public void StopAllGasFlow(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);
                IoMfc[] mfcs = new IoMfc[] 
            { 
                DeviceModel.MfcGas1, 
                DeviceModel.MfcGas2,
                DeviceModel.MfcGas3, 
                DeviceModel.MfcGas4, 
                DeviceModel.MfcGas5
            };
                foreach (var mfc in mfcs)
                {
                    // Ramp(0.0, 0) asks for a zero setpoint with a zero ramp time argument; null
                    // controllers are skipped.
                    if (mfc != null)
                        mfc.Ramp(0.0, 0);
                }

                return true;
            }, () =>
            {
                IoMfc[] mfcs = new IoMfc[] 
            { 
                DeviceModel.MfcGas1, 
                DeviceModel.MfcGas2,
                DeviceModel.MfcGas3, 
                DeviceModel.MfcGas4, 
                DeviceModel.MfcGas5
            };
                foreach (var mfc in mfcs)
                {
                    if (mfc != null)
                    {
                        // The 1.0 limit is inclusive of a small residual: feedback 0.8 or exactly
                        // 1.0 passes, while 1.5 keeps the step waiting.
                        if (mfc.FeedBack > 1.0)
                            return false;
                    }
                }

                return true;
            }, time * 1000);

            // Any settled outcome of this step throws RoutineBreakException; FAIL and TIMEOUT are
            // not treated separately here.
            if (result.Item1)
            {
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// A null pumping valve counts as opened at once.
        /// </summary>
        public void OpenPumpingValve(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            // The valve command's reason is appended to the error text when it is refused, and the
            // action returns false so the step outcome becomes FAIL.
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);
                string reason = string.Empty;
                if (DeviceModel.ValveChamberPumping != null && !DeviceModel.ValveChamberPumping.TurnValve(true, out reason))
                {
                    error("can not set chamber pumping open valve to open, " + reason);
                    return false;
                }
                return true;
            }, () =>
            {
                return DeviceModel.ValveChamberPumping == null || DeviceModel.ValveChamberPumping.Status;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    // On timeout the message is posted only if the valve still reads closed, and
                    // the step fails either way.
                    if (!DeviceModel.ValveChamberPumping.Status)
                    {
                        error("can not set chamber pumping open valve to open");
                    }

                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 打开某个阀
        /// </summary>
        /// <param name="id">步骤ID</param>
        /// <param name="name">阀名称</param>
        /// <param name="valve">阀门对象</param>
        /// <param name="time">阀超时时间</param>
        /// <param name="notify">阀打开时通知</param>
        /// <param name="error">阀不能打开时报警</param>
        public void OpenValve(int id, string name, IoValve valve, int time, Action<string> notify, Action<string> error)
        {
            // Opens one valve and waits up to time seconds for its Status to read open; the reason
            // from TurnValve is not passed on, and both FAIL and TIMEOUT post the same "cannot be
            // opened" message built from name.
            var result = ExecuteAndWait(id, () =>
            {
                notify(string.Format(Resources.CommonRoutine_OpenValve_Open0, name));
                string reason = string.Empty;
                // A null valve is not commanded and the action still returns true, so the step
                // passes straight through.
                if (valve != null &&!valve.TurnValve(true, out reason))
                {
                    return false;
                }
                return true;
            }, () =>
            {
                // The valve != null part is redundant after the null test but keeps the meaning
                // plain: null or open counts as done.
                return valve==null||(valve!=null&&valve.Status);
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    error(string.Format(Resources.CommonRoutine_OpenValve_0CanNotBeOpen, name));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    error(string.Format(Resources.CommonRoutine_OpenValve_0CanNotBeOpen, name));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// Same shape as OpenValve for DeviceModel.ValveChamberPumping, but in the closing
        /// direction and with fixed English messages instead of resource strings.
        /// </summary>
        public void ClosePumpValve(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);
                string reason = string.Empty;
                if (DeviceModel.ValveChamberPumping != null &&!DeviceModel.ValveChamberPumping.TurnValve(false, out reason))
                {
                    return false;
                }
                return true;
            }, () =>
            {
                // A missing pumping valve counts as closed, so the wait ends at once.
                if (DeviceModel.ValveChamberPumping != null && DeviceModel.ValveChamberPumping.Status)
                    return false;
                else return true;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    error(string.Format("pump valve can not be closed"));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    // The time value is shown in seconds, as passed in; with time 10 the message
                    // reads "pump valve can not be closed in 10 seconds".
                    error(string.Format("pump valve can not be closed in {0} seconds", time));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 关闭某个阀
        /// </summary>
        /// <param name="id">步骤ID</param>
        /// <param name="name">阀名称</param>
        /// <param name="valve">阀门对象</param>
        /// <param name="time">阀超时时间</param>
        /// <param name="notify">阀关闭时通知</param>
        /// <param name="error">阀不能关闭时报警</param>
        public void CloseValve(int id, string name, IoValve valve, int time, Action<string> notify, Action<string> error)
        {
            // Closes one valve and waits up to time seconds for its Status to read closed; a
            // refused command and a timeout both post the same "cannot be closed" message built
            // from name.
            var result = ExecuteAndWait(id, () =>
            {
                notify(string.Format(Resources.CommonRoutine_CloseValve_Close0, name));
                string reason = string.Empty;
                if (valve != null && !valve.TurnValve(false, out reason))
                {
                    return false;
                }
                return true;
            }, () =>
            {
                // Null counts as closed, so calling this with no valve passes the step without any
                // command.
                return valve == null || (valve != null && !valve.Status);
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    error(string.Format(Resources.CommonRoutine_CloseValve_0CanNotBeClose, name));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    error(string.Format(Resources.CommonRoutine_CloseValve_0CanNotBeClose, name));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 打开某组阀
        /// </summary>
        /// <param name="id">步骤ID</param>
        /// <param name="name">阀名称</param>
        /// <param name="valves">阀门对象集</param>
        /// <param name="time">阀超时时间</param>
        /// <param name="notify">阀打开时通知</param>
        /// <param name="error">阀不能打开时报警</param>
        public void OpenValve(int id, string name, IoValve[] valves, int time, Action<string> notify, Action<string> error)
        {
            // Group open: valves are commanded in array order, and the first one that refuses is
            // named and ends the action, so valves after it are never commanded.
            var result = ExecuteAndWait(id, () =>
            {
                notify(string.Format(Resources.CommonRoutine_OpenValve_Open0, name));
                string reason = string.Empty;
                // valves itself must not be null, since the foreach dereferences it; null entries
                // inside the array are skipped.
                foreach (var valve in valves)
                {
                    if (valve != null && !valve.TurnValve(true, out reason))
                    {
                        error(string.Format(Resources.CommonRoutine_OpenValve_0CanNotBeOpen, valve.Name));
                        return false;
                    }
                }
                return true;
            }, () =>
            {
                // The wait ends only once every non-null valve reads open; an empty array passes
                // immediately.
                foreach (var valve in valves)
                {
                    if (valve != null && !valve.Status)
                    {
                        return false;
                    }
                }
                return true;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    // After a timeout each valve that is still closed is named separately, then
                    // the step fails.
                    foreach (var valve in valves)
                    {
                        if (valve != null && !valve.Status)
                        {
                            error(string.Format(Resources.CommonRoutine_OpenValve_0CanNotBeOpen, valve.Name));
                        }
                    }
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 关闭某组阀
        /// </summary>
        /// <param name="id">步骤ID</param>
        /// <param name="name">阀名称</param>
        /// <param name="valves">阀组集合</param>
        /// <param name="time">阀超时时间</param>
        /// <param name="notify">阀关闭时通知</param>
        /// <param name="error">阀不能关闭时报警</param>
        public void CloseValve(int id, string name, IoValve[] valves, int time, Action<string> notify, Action<string> error)
        {
            // Group close, the mirror of the group open: it stops at the first refused valve,
            // waits until no non-null valve reads open, and names each valve still open on
            // timeout.
            var result = ExecuteAndWait(id, () =>
            {
                notify(string.Format(Resources.CommonRoutine_CloseValve_Close0, name));
                string reason = string.Empty;
                foreach (var valve in valves)
                {
                    if (valve != null && !valve.TurnValve(false, out reason))
                    {
                        error(string.Format(Resources.CommonRoutine_CloseValve_0CanNotBeClose, valve.Name));
                        return false;
                    }
                }
                return true;
            }, () =>
            {
                // A single valve with Status true keeps the step waiting until the limit.
                foreach (var valve in valves)
                {
                    if (valve != null && valve.Status)
                    {
                        return false;
                    }
                }
                return true;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    foreach (var valve in valves)
                    {
                        if (valve != null && valve.Status)
                        {
                            error(string.Format(Resources.CommonRoutine_CloseValve_0CanNotBeClose, valve.Name));
                        }
                    }
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        public void OpenMFC(int id, string name, IoMfc[] mfcs, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id, () =>
            {
                notify(string.Format("Open {0}", name));
                string reason = string.Empty;
                foreach (var mfc in mfcs)
                {
                    error(string.Format("{0} Can Not Be Open", mfc.Name));
                    return false;
                }
                return true;
            }, () =>
            {
                foreach (var mfc in mfcs)
                {
                    return false;
                }
                return true;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    foreach (var mfc in mfcs)
                    {
                        error(string.Format("{0} Can Not Be Open", mfc.Name));
                    }
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 关闭加热器
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="time"></param>
        /// <param name="notify"></param>
        /// <param name="error"></param>
        public void StopHeater(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id, () =>
            {
                notify(string.Format("Close {0}", name));
                string reason = string.Empty;
                return true;
            }, () =>
            {
                return true;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    error(string.Format("Heater Not Stop"));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 检测温度
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="target"></param>
        /// <param name="time"></param>
        /// <param name="notify"></param>
        /// <param name="error"></param>
        public void CheckTemper(int id, string name, double target, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);
                return true;
            }, () =>
            {
                return true;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    error(string.Format("Cooling Time out"));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// Waits up to time seconds for the chamber pressure to reach the threshold, reporting
        /// "Vent Time out" through error if it does not.
        /// </summary>
        public void CheckATM(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);
                return true;
            }, () =>
            {
                // The comparison is inclusive, so a reading of exactly 750000.0 ends the wait;
                // DeviceModel.PressureMeterChamber is read without a null test here.
                return DeviceModel.PressureMeterChamber.Value >= 750000.0;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    error(string.Format("Vent Time out"));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 抽真空
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="target"></param>
        /// <param name="time"></param>
        /// <param name="notify"></param>
        /// <param name="error"></param>
        public void CheckVAC(int id, string name, double target, int time, Action<string> notify, Action<string> error)
        {
            // Waits up to time seconds for chamber pressure to fall strictly below target, posting
            // a notify message with the target once it does.
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);
                return true;
            }, () =>
            {
                // Strict less-than: with target 5, a reading of 5 keeps waiting and 4.9 completes
                // the step.
                if (DeviceModel.PressureMeterChamber.Value < target)
                {
                    notify(string.Format(Resources.CommonRoutine_CheckVAC_PumpBelow0, target));
                    return true;
                }
                return false;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    // The timeout goes through the virtual Warning method rather than the error
                    // callback, and still fails the step.
                    Warning(string.Format("Can not pump to base pressure {0} in {1} seconds", target, time));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// Runs func as a Check step and reports the outcome through the ref flag instead of
        /// throwing, so the caller can branch on it.
        /// </summary>
        public void CheckCondition(int id, string name, ref bool result, Action<string> notify, Action<string> error, Func<bool> func)
        {
            var check = Check(id, () =>
            {
                notify(name);
                return func();
            });
            // result is written only when the check has settled; otherwise the caller's value is
            // left as it was, so the caller should initialise it.
            if (check.Item1)
            {
                if (check.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }

        }

        /// <summary>
        /// Final step: posts the elapsed run time in minutes, the recipe-ended event, and
        /// optionally a popup when bUINotify is set.
        /// </summary>
        public void End(int id, string name, Action<string> notify, Action<string> error)
        {
            Execute(id, () =>
            {
                // The elapsed value is divided by 1000 and then by 60, so 90000 gives 1.5 and is
                // shown as "1.5" through the "0.0" format.
                double interval = (counter.GetElapseTime() / 1000.0) / 60.0;
                string msg = string.Format(Resources.CommonRoutine_End_0FinishedIn1Minitues, Name, interval.ToString("0.0"));
                notify(msg);
                EV.PostMessage(Module, EventEnum.DefaultRecipeEnded, Module, Name);
                // The popup text joins Module and the finished message, while the dialog title is
                // Name.
                if (bUINotify)
                    EV.PostPopDialogMessage(EventLevel.Info, Name, string.Format("{0} {1}", Module, msg));
                return true;
            });
        }

        /// <summary>
        /// Holds the step for time seconds, with fractions allowed (2.5 gives 2500 ms), and reports
        /// the name when the step starts.
        /// </summary>
        public void Delay(int id, string name, double time, Action<string> notify, Action<string> error)
        {
            var result = Delay(id, () =>
            {
                notify(name);
                return true;
            }, time * 1000);
            if (result.Item1)
            {
                // Only a DONE outcome throws RoutineBreakException; any other settled outcome
                // returns without an exception.
                if (result.Item2 == Core.RT.Routine.Result.DONE)
                {
                    throw new Core.RT.Routine.RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// 等待DI状态与设定相同
        /// </summary>
        /// <param name="id">工艺流程ID</param>
        /// <param name="name">工艺节点名称</param>
        /// <param name="di">DI对象</param>
        /// <param name="value">DI对象状态值</param>
        /// <param name="time">等待时间z</param>
        /// <param name="notify">通知方法</param>
        /// <param name="error">报错方法</param>
        public void WaitDI(int id, string name, DIAccessor di, bool value, int time, Action<string> notify, Action<string> error)
        {
            // Waits up to time seconds for the digital input to read the wanted value; a match on
            // the first test ends the step at once.
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);
                return true;
            }, () =>
            {
                return di.Value == value;
            }, time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    // The timeout message names the step and the limit in seconds, for example
                    // name "Door" with time 3 reports a 3 second limit.
                    error(string.Format("{0}超时失败，超时时间为{1}秒", name, time));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 检测DI状态与设定是否相同
        /// </summary>
        /// <param name="id">工艺流程ID</param>
        /// <param name="name">工艺节点名称</param>
        /// <param name="di">DI对象</param>
        /// <param name="value">DI值</param>
        /// <param name="result"></param>
        /// <param name="notify">通知方法</param>
        /// <param name="error">报错方法</param>
        public void CheckDI(int id, string name, DIAccessor di, bool value, ref bool result, Action<string> notify, Action<string> error)
        {
            // Single test of a digital input against value, reported through the ref flag rather
            // than by exception.
            var check = Check(id, () =>
             {
                 notify(name);
                 return di.Value == value;
             });
            // As in CheckCondition, the flag changes only after the check settles, and a non-FAIL
            // outcome sets it true.
            if (check.Item1)
            {
                if (check.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
        }

        public void DefautAndCloseFinal()
        {
            string reason = string.Empty;
            Default();
        }

        public void AlarmEvent()
        {
        }

        protected void Default()
        {
            string reason = string.Empty;
        }

        /// <summary>
        /// Shared shutdown: switches DeviceModel.Rf off, ramps gas controllers 1 to 5 to zero, then
        /// closes every valve in _valvesForPumping. Each failure is logged and the next step still
        /// runs, so a single stuck device does not block the rest.
        /// </summary>
        protected void StopRamp()
        {
            string reason = string.Empty;
            // A refusal here is only written to the log; the gas and valve steps below run
            // regardless.
            if (!DeviceModel.Rf.SetPowerOnOff(false, ref reason))
            {
                LOG.Write(reason);
            }

            // Null controllers are skipped, so machines fitted with fewer than five gas lines
            // still go through the loop.
            IoMfc[] mfcs = new IoMfc[] 
            { 
                DeviceModel.MfcGas1, 
                DeviceModel.MfcGas2,
                DeviceModel.MfcGas3, 
                DeviceModel.MfcGas4, 
                DeviceModel.MfcGas5
            };
            foreach (var mfc in mfcs)
            {
                if (mfc != null)
                    mfc.Ramp(0.0, 0);
            }

            // The same reason variable is reused for each valve, so the logged text always belongs
            // to the valve named with it.
            foreach (var valve in _valvesForPumping)
            {
                if (valve != null && !valve.TurnValve(false, out reason))
                {
                    LOG.Write(string.Format("can not close valve {0}, {1}", valve.Name, reason));
                }
            }
        }

        /// <summary>
        /// Derived routines may override this; the default posts a UI notify event carrying Module,
        /// Display and the message.
        /// </summary>
        protected virtual void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.DefaultRecipeUINotify, Module, Display, message);
        }

        /// <summary>
        /// Derived routines may override this; the default posts a chamber state event with the
        /// message, which is how CheckVAC reports its timeout.
        /// </summary>
        protected virtual void Warning(string message)
        {
            EV.PostMessage(Module, EventEnum.ChamberStateInfo, message);
        }

        /// <summary>
        /// Runs StopRamp first so devices are shut down before the error popup and the aborted
        /// event are posted.
        /// </summary>
        protected virtual void Stop(string reason)
        {
            StopRamp();

            EV.PostPopDialogMessage(EventLevel.Error, string.Format("{0} '{1}' stopped", Module, Display), string.Format("stop reason：{0}", reason));
            EV.PostMessage(Module, EventEnum.DefaultRecipeAborted, Module, Display, reason);
        }

        /// <summary>
        /// 配方中断
        /// </summary>
        public void Abort()
        {
            // Performs the same device shutdown as Stop but posts no popup or aborted event.
            StopRamp();
        }

        /// <summary>
        /// Sets up pumping: opens the pumping valve, then closes the process gas final valve and
        /// the purge valve. Each null valve is skipped, and the first refusal returns false with
        /// its reason.
        /// </summary>
        bool DeviceCyclePump(out string reason)
        {
            reason = "";
            if (DeviceModel.ValveChamberPumping != null &&!DeviceModel.ValveChamberPumping.TurnValve(true, out reason)) return false;

            if (DeviceModel.ValveProcessGasFinal != null &&!DeviceModel.ValveProcessGasFinal.TurnValve(false, out reason)) return false;

            if (DeviceModel.ValveChamberPurge != null&&!DeviceModel.ValveChamberPurge.TurnValve(false, out reason)) return false;

            // The vent valve is closed only when there is no purge valve, so on a machine with
            // both, the vent valve is left as it is.
            if (DeviceModel.ValveChamberPurge == null && DeviceModel.ValveChamberVent != null)
            {
                if (!DeviceModel.ValveChamberVent.TurnValve(false, out reason)) return false;
            }

            return true;
        }

        /// <summary>
        /// Undoes the pumping set-up by closing the pumping valve only; the other valves stay as
        /// DeviceCyclePump left them.
        /// </summary>
        bool DeviceStopCyclePump(out string reason)
        {
            reason = "";
            if (DeviceModel.ValveChamberPumping != null && !DeviceModel.ValveChamberPumping.TurnValve(false, out reason)) return false;

            return true;
        }

        /// <summary>
        /// Sets up venting, the reverse of DeviceCyclePump: closes the pumping valve, then opens
        /// the process gas final valve and the purge valve. The first refusal returns false with
        /// its reason.
        /// </summary>
        bool DeviceCycleVent(out string reason)
        {
            reason = "";
            if (DeviceModel.ValveChamberPumping != null && !DeviceModel.ValveChamberPumping.TurnValve(false, out reason)) return false;

            if (DeviceModel.ValveProcessGasFinal != null &&!DeviceModel.ValveProcessGasFinal.TurnValve(true, out reason)) return false;

            if (DeviceModel.ValveChamberPurge != null && !DeviceModel.ValveChamberPurge.TurnValve(true, out reason)) return false;

            // As with pumping, the vent valve is used only when no purge valve exists.
            if (DeviceModel.ValveChamberPurge == null)
            {
                if (DeviceModel.ValveChamberVent != null && !DeviceModel.ValveChamberVent.TurnValve(true, out reason)) return false;   
            }

            return true;
        }

        /// <summary>
        /// Closes the valves DeviceCycleVent opened, except the pumping valve, which stays closed.
        /// </summary>
        bool DeviceStopCycleVent(out string reason)
        {
            reason = "";
            if (DeviceModel.ValveProcessGasFinal != null && !DeviceModel.ValveProcessGasFinal.TurnValve(false, out reason)) return false;

            if (DeviceModel.ValveChamberPurge != null && !DeviceModel.ValveChamberPurge.TurnValve(false, out reason)) return false;

            if (DeviceModel.ValveChamberPurge == null )
            {
                if (DeviceModel.ValveChamberVent != null && !DeviceModel.ValveChamberVent.TurnValve(false, out reason)) return false;        
            }

            return true;
        }

        /// <summary>
        /// 压力抽气--压力小于目标值则完成，否大于目标值则关闭bline阀、开尾气阀抽气
        /// </summary>
        public void CyclePump(int id, string name, int target, int timeLimit, bool isStopPumpOnceDone, Action<string> notify, Action<string> error)
        {
            // Sets the valves for pumping, then waits up to timeLimit seconds for chamber pressure
            // to fall below target. When isStopPumpOnceDone is set, the pumping valve is closed as
            // soon as the target is reached.
            var result = ExecuteAndWait(id, () =>
            {
                notify(string.Format(Resources.CommonRoutine_CyclePump_PumpingPressureTo0MTor, target));

                string reason;
                if (!DeviceCyclePump(out reason))
                {
                    error(reason);
                    return false;
                }

                return true;
            }, () =>
            {
                // A missing pressure meter never completes the wait, so the step can only end by
                // timeout; with target 100, a reading of 80 completes it and 100 does not.
                if (DeviceModel.PressureMeterChamber != null && DeviceModel.PressureMeterChamber.Value < target)
                {
                    // A failure to close the pumping valve here returns false and posts its
                    // reason; the step completes only after the valve is closed.
                    if (isStopPumpOnceDone)
                    {
                        string stopReason;
                        if(!DeviceStopCyclePump(out stopReason))
                        {
                            error(stopReason);
                            return false;
                        }
                    }
                    return true;
                }
                else return false;
            }, timeLimit * 1000);
            // FAIL comes from a refused valve in the action, and TIMEOUT posts the target and
            // limit before failing.
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    error(string.Format("Can not pump to pressure {0} in time {1}", target, timeLimit));
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 压力Vent--压力大于目标值则完成，否大于目标值则关闭尾气阀、开bline阀Vent
        /// </summary>
        public void CycleVent(int id, string name, int target, int timeLimit, bool isStopVentOnceDone, Action<string> notify, Action<string> error)
        {
            // Sets the valves for venting, then waits up to timeLimit seconds for chamber pressure
            // to rise above target, closing the vent path afterwards when isStopVentOnceDone is
            // set.
            var result = ExecuteAndWait(id, () =>
            {
                notify(string.Format(Resources.CommonRoutine_CycleVent_VentPressureTo0Mtor, target));

                string reason;
                if (!DeviceCycleVent(out reason))
                {
                    error(reason);
                    return false;
                }

                return true;
            }, () =>
            {
                // Strictly greater than: with target 700, a reading of 700 keeps waiting and 701
                // completes the step.
                if (DeviceModel.PressureMeterChamber != null && DeviceModel.PressureMeterChamber.Value  > target)
                {
                    if (isStopVentOnceDone)
                    {
                        string stopReason;
                        if (!DeviceStopCycleVent(out stopReason))
                        {
                            error(stopReason);
                            return false;
                        }
                    }
                    return true;
                }
                else return false;
            }, timeLimit * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                if (result.Item2 == Core.RT.Routine.Result.TIMEOUT)
                {
                    error(string.Format("Can not purge to purge pressure {0} in purge time {1}", target, timeLimit));
                    // On timeout the vent path is still closed when requested, so a failed vent
                    // step does not leave gas flowing; a close failure is reported but the step
                    // fails anyway.
                    if (isStopVentOnceDone)
                    {
                        string stopReason;
                        if (!DeviceStopCycleVent(out stopReason))
                        {
                            error(stopReason);
                        }
                    }
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 射频上电
        /// </summary>
        /// <param name="id">步骤ID</param>
        /// <param name="name">名称</param>
        /// <param name="rfOnTime">上电等待时间</param>
        /// <param name="alarmRange">异常报警的能量波动容许范围 单位叫W</param>
        /// <param name="alarmTime">射频能量异常波动维持时间则报警 单位秒</param>
        /// <param name="notify">通知函数</param>
        /// <param name="error">报警函数</param>
        public void RFPowerOn(int id, string name, int rfOnTime, float alarmRange, float alarmTime, Action<string> notify, Action<string> error)
        {
            // Switches DeviceModel.Rf on, then holds until Elapsed reaches rfOnTime, watching
            // forward power against the setpoint. At the end it closes the gas line valves, ramps
            // the controllers to zero, closes the final valve and switches DeviceModel.Rf off.
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);

                string reason = string.Empty;
                // A refusal here posts its reason and returns false, which leads to the FAIL
                // branch below and its full gas and power shutdown.
                if (!DeviceModel.Rf.SetPowerOnOff(true, ref reason))
                {
                    error(reason);
                    return false;
                }
                return true;
            }, () =>
            {
                // Elapsed is compared directly against rfOnTime and alarmTime, while the wait
                // limit passed below is rfOnTime * 1000.
                if (Elapsed >= rfOnTime)
                {
                    notify(string.Format("RF stop"));
                    IoValve[] valves = { DeviceModel.ValveMfc1, DeviceModel.ValveMfc2, DeviceModel.ValveMfc3, DeviceModel.ValveMfc4, DeviceModel.ValveMfc5 };
                    IoMfc[] mfcs = new IoMfc[] 
                        { 
                            DeviceModel.MfcGas1, 
                            DeviceModel.MfcGas2, 
                            DeviceModel.MfcGas3, 
                            DeviceModel.MfcGas4, 
                            DeviceModel.MfcGas5 
                        };
                    string reason = string.Empty;
                    for (int i = 0; i < mfcs.Length && i < valves.Length; i++)
                    {
                        if (valves[i] != null) valves[i].TurnValve(false, out reason);
                        if (mfcs[i] != null) mfcs[i].Ramp(0, 0);
                    }
                    if (DeviceModel.ValveProcessGasFinal != null) DeviceModel.ValveProcessGasFinal.TurnValve(false, out reason);
                    // The earlier valve and ramp calls ignore their results, and only a refused
                    // power-off is reported; null is returned on this path instead of true.
                    if (!DeviceModel.Rf.SetPowerOnOff(false, ref reason))
                    {
                        error(reason);
                        return null;
                    }
                    return true;
                }
                else if (Math.Abs(DeviceModel.Rf.RFForwardPower - DeviceModel.Rf.PowerSetPoint) > alarmRange && Elapsed > alarmTime)
                {
                    // Fires only when both limits are passed: setpoint 300 with forward power 280
                    // and alarmRange 10 gives a gap of 20, but it is reported only once Elapsed is
                    // above alarmTime.
                    error(string.Format("RF power can not stable within {0} in power alarm time {1}", alarmRange, alarmTime));
                    return null;
                }
                else return false;
            }, rfOnTime * 1000);
            if (result.Item1)
            {
                // On FAIL, power is switched off before the gas lines are shut, and valve and ramp
                // results are not checked before the step fails.
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    string reason = string.Empty;
                    if (!DeviceModel.Rf.SetPowerOnOff(false, ref reason))
                    {
                        error(reason);
                    }
                    IoValve[] valves = { DeviceModel.ValveMfc1, DeviceModel.ValveMfc2, DeviceModel.ValveMfc3, DeviceModel.ValveMfc4, DeviceModel.ValveMfc5 };
                    IoMfc[] mfcs = new IoMfc[] 
                    { 
                    DeviceModel.MfcGas1, 
                    DeviceModel.MfcGas2, 
                    DeviceModel.MfcGas3, 
                    DeviceModel.MfcGas4, 
                    DeviceModel.MfcGas5 
                    };
                    for (int i = 0; i < mfcs.Length && i < valves.Length; i++)
                    {
                        if (valves[i] != null) valves[i].TurnValve(false, out reason);
                        if (mfcs[i] != null) mfcs[i].Ramp(0, 0);
                    }
                    if (DeviceModel.ValveProcessGasFinal != null) DeviceModel.ValveProcessGasFinal.TurnValve(false, out reason);
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 射频关闭
        /// </summary>
        public void RFPowerOff(int id, string name, Action<string> notify, Action<string> error)
        {
            // Switches DeviceModel.Rf off in the action, with an always-true test and a zero wait
            // limit, so the outcome depends only on whether the command is accepted.
            var result = ExecuteAndWait(id, () =>
            {
                notify(name);

                string reason = string.Empty;
                if (!DeviceModel.Rf.SetPowerOnOff(false, ref reason))
                {
                    error(reason);
                    return false;
                }
                return true;
                }, () =>
            {
                return true;
                }, 0);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 检查射频是否关闭
        /// </summary>
        public void CheckRfOff(int id, string name)
        {
            // Checks that DeviceModel.Rf reports IsRfOn as false, using the virtual Notify instead
            // of a callback.
            var result = Check(id, () =>
            {
                Notify(name);
                return !DeviceModel.Rf.IsRfOn;
            });
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    // Stop shuts devices down and posts the reason before the exception ends the
                    // step.
                    Stop("RF power is on");
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 检测抽气阀及MECH泵是否在工作状态
        /// </summary>
        public void CheckPumpingOn(int id, string name)
        {
            // Both the main pump and the pumping valve must be on; a missing pumping valve counts
            // as open.
            var result = Check(id, () =>
            {
                Notify(name);
                return DeviceModel.MainPump.IsRunning && (DeviceModel.ValveChamberPumping == null || DeviceModel.ValveChamberPumping.Status);
            });
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    // The same message is used whether the pump is not running or the valve is
                    // closed, since both are combined in one test.
                    Stop("pump valve not open");
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 工艺检测当前气阀是否关闭
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public void CheckGasFlowStopped(int id, string name)
        {
            // Passes only when none of gas valves 1 to 5 or the process gas final valve reads
            // open; null valves are ignored.
            var result = Check(id, () =>
            {
                Notify(name);
                IoValve[] valves = new IoValve[]
                                {
                                    DeviceModel.ValveMfc1, DeviceModel.ValveMfc2, DeviceModel.ValveMfc3,
                                    DeviceModel.ValveMfc4, DeviceModel.ValveMfc5, DeviceModel.ValveProcessGasFinal
                                };
                // Array.Exists stops at the first open valve, and the result is negated so that
                // "no open valve found" means success.
                return !Array.Exists(valves,
                    v => (v != null && v.Status));
            });
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    Stop("Gas flow valves not all closed");
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 设置射频匹配模式
        /// </summary>
        public void SetRfMatchMode(int stepId, string name, int mode)
        {
            // Sends the match mode to DeviceModel.Rf; the completion test is always true with a
            // zero limit, so only a refused command fails the step.
            var result = ExecuteAndWait(stepId, () =>
            {
                Notify(name);
                string reason = string.Empty;
                if (!DeviceModel.Rf.SetMatchMode(mode, ref reason))
                {
                    // Stop is called inside the action, so devices are shut down and the popup
                    // posted before the FAIL outcome throws below.
                    Stop(reason);
                    return false;
                }
                return true;
            }, () => true, 0);
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }

        /// <summary>
        /// 暂用
        /// </summary>
        public void VentToPrecision(int stepId, string name, int timeVent, Action<string> notify, Action<string> error)
        {
            // The pumping valve is closed before the vent valve opens; a missing valve counts as
            // done. The step then holds for timeVent seconds, so 30 gives 30000 ms.
            var result = Delay(stepId, () =>
            {
                notify(name);
                string reason;
                if (DeviceModel.ValveChamberPumping != null && !DeviceModel.ValveChamberPumping.TurnValve(false, out reason))
                {
                    error(reason);
                    return false;
                }
                if (DeviceModel.ValveChamberVent != null && !DeviceModel.ValveChamberVent.TurnValve(true, out reason))
                {
                    error(reason);
                    return false;
                }
                return true;
            }, timeVent * 1000);
            // Once the delay settles, FAIL from a refused valve throws RoutineFaildException and
            // every other outcome throws RoutineBreakException.
            if (result.Item1)
            {
                if (result.Item2 == Core.RT.Routine.Result.FAIL)
                {
                    throw new Core.RT.Routine.RoutineFaildException();
                }
                throw new Core.RT.Routine.RoutineBreakException();
            }
        }
        #endregion
    }
}
