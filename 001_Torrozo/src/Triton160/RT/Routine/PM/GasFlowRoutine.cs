/*
 * Opens the process gas path, ramps up to five mass flow controllers to setpoints passed to Start,
 * then waits until none of them reports being out of tolerance. Start clears the setpoint array,
 * copies the arguments into it in order, and refuses to run unless the chamber pumping valve
 * reports open. Monitor runs FlowMfc with a 10-second limit, then End. On failure or timeout,
 * FlowMfc closes every MFC valve, ramps every MFC to zero and closes the final gas valve before
 * failing the routine. CheckStable is a separate pressure-settle step: in pressure mode it waits
 * for chamber pressure to fall below the throttle valve setpoint, and otherwise it waits 10
 * seconds.
 */
using System;

using Torrozo.Common.Util;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Triton160.RT.Device;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.Platform;
using Torrozo.RT.Properties;

namespace Torrozo.Triton160.RT.Routine.PM
{
    public class GasFlowRoutine : CommonRoutine
    {
        private enum RoutineStep
        {
            CheckPressure,
            FlowMfc,
            CheckStable,
            End
        }

        private double _pressureAlarmRange;
        private double _pressureAlarmTime;

        /// <summary>
        /// Holds up to six setpoints, filled in argument order; a slot with no argument is zero.
        /// </summary>
        private double[] _mfcSetPoint = new double[6];

        public GasFlowRoutine(string module, string name)
        {
            Module = module;
            Name = name;
            Display = Resources.GasFlowRoutine_GasFlowRoutine_GasFlow;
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
            _pressureAlarmRange = SC.GetSC<double>("System_GasFlowPressureAlarmRange").Value;
            _pressureAlarmTime = SC.GetSC<double>("System_GasFlowPressureAlarmTime").Value;

            int i = 0;
            // Cleared on every Start so that setpoints from an earlier run do not carry into slots
            // this call leaves empty; for example, Start(20.0, 5.0) gives {20, 5, 0, 0, 0, 0}.
            Array.Clear(_mfcSetPoint, 0, _mfcSetPoint.Length);
            foreach (var obj in objs)
            {
                // Each argument is unboxed straight to double, so a boxed int or a string argument
                // throws InvalidCastException here.
                _mfcSetPoint[i++] = (double)obj;
            }

            // Gas may only start with the chamber pumping valve open. Otherwise a warning event is
            // posted and Start returns FAIL without moving any valve.
            if (!DeviceModel.ValveChamberPumping.Status)
            {
                EV.PostMessage("System",
                               EventEnum.DefaultWarning,
                               string.Format(Resources.GasFlowRoutine_Start_PumpingValveNotOpenOpenPumpValveFirst));
                return Result.FAIL;
            }

            return Result.RUN;
        }

        public Result Monitor()
        {
            // FlowMfc is given a fixed limit of 10 seconds, which it turns into 10000 ms for the
            // wait.
            try
            {
                //開啟主閥並開啟MFC
                FlowMfc((int)RoutineStep.FlowMfc,
                        Resources.GasFlowRoutine_Monitor_OpenValveAndFlowMfc,
                        _mfcSetPoint,
                        10, Notify, Stop);

                // End is reached only on a pass where FlowMfc returns without throwing, which
                // happens when its wait result has Item1 false.
                End((int)RoutineStep.End,
                    Resources.GasFlowRoutine_Monitor_GasFlowCompleted,
                    Notify,
                    Stop);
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

        /// <summary>
        /// 开启流量计并流入MFC
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name">Begin at log message</param>
        /// <param name="mfcValues"></param>
        /// <param name="time">限制时间 10秒</param>
        /// <param name="notify"></param>
        /// <param name="error"></param>
        public void FlowMfc(int id, string name, double[] mfcValues, int time, Action<string> notify, Action<string> error)
        {
            //Func<bool> 返回true表示正常正常执行完，返回false表示报警
            var ret = ExecuteAndWait<int>(id,
                                          () =>
                                          {
                                              notify(name);

                                              string retMsg = string.Empty;

                                              // A positive sixth setpoint fails the step before
                                              // any valve moves, since only five MFC and valve
                                              // pairs are driven below. retMsg is still empty when
                                              // it is passed to error.
                                              if (mfcValues.Length > 5 && mfcValues[5] > 0)                //DeviceModel.MfcGas6 null
                                              {
                                                  error(retMsg);
                                                  return false;
                                              }

                                              // The final gas valve is optional. When it is absent
                                              // the MFC lines are still driven; when it is
                                              // present, a failure to open it stops the step with
                                              // the valve's message.
                                              if (DeviceModel.ValveProcessGasFinal != null)
                                              {
                                                  if (!DeviceModel.ValveProcessGasFinal.TurnValve(true, out retMsg))
                                                  {
                                                      error(retMsg);
                                                      return false;
                                                  }
                                              }

                                              // Index i pairs valve i with MFC i and setpoint i,
                                              // so setpoint slot 0 belongs to MfcGas1 and
                                              // ValveMfc1.
                                              IoValve[] valves = new IoValve[] { DeviceModel.ValveMfc1, DeviceModel.ValveMfc2, DeviceModel.ValveMfc3, DeviceModel.ValveMfc4, DeviceModel.ValveMfc5};
                                              IoMfc[] mfcs = new IoMfc[] { DeviceModel.MfcGas1, DeviceModel.MfcGas2, DeviceModel.MfcGas3, DeviceModel.MfcGas4, DeviceModel.MfcGas5 };

                                              // 打开所有MFC气路
                                              for (int i = 0; i < mfcs.Length && i < valves.Length; i++)
                                              {
                                                  // A missing MFC skips its valve as well, so a line
                                                  // without an MFC is neither opened nor closed here.
                                                  if (mfcs[i] == null)
                                                      continue;

                                                  // The inner if runs only for a present valve. The
                                                  // valve is opened for a positive setpoint and closed
                                                  // for zero or negative. A refusal aborts the step
                                                  // and leaves earlier lines as they were already set.
                                                  if(valves[i] != null)
                                                  if (!valves[i].TurnValve(mfcValues[i] > 0, out retMsg))
                                                  {
                                                      error(retMsg);
                                                      return false;
                                                  }

                                                  // Only positive setpoints are ramped. For example,
                                                  // setpoints {50, 0, ...} open valve 1 and ramp MFC 1
                                                  // to 50, while valve 2 is closed and MFC 2 gets no
                                                  // ramp call.
                                                  if (mfcValues[i] <= 0) continue;

                                                  if (mfcs[i] != null) mfcs[i].Ramp(mfcValues[i]);
                                              }

                                              return true;
                                          },
                                          () =>
                                          {
                                              // The check passes only when no present MFC is out
                                              // of tolerance. Absent MFCs are ignored, so with
                                              // none configured the check passes at once.
                                              IoMfc[] mfcs = new IoMfc[] { DeviceModel.MfcGas1, DeviceModel.MfcGas2, DeviceModel.MfcGas3, DeviceModel.MfcGas4, DeviceModel.MfcGas5 };
                                              foreach (IoMfc mfc in mfcs)
                                              {
                                                  if (mfc==null)
                                                      continue;

                                                  if (mfc.IsOutOfTolerance)
                                                      return false;
                                              }

                                              return true;
                                          },
                                        time * 1000);

            // When Item1 is set, this pass needs handling. FAIL and TIMEOUT shut the gas path down
            // and throw RoutineFaildException. Any other result throws RoutineBreakException, so
            // Monitor returns RUN and is polled again. When Item1 is clear, the method returns and
            // Monitor moves on.
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    // Shutdown covers all five lines whatever their setpoints: each present valve
                    // is closed and each present MFC is ramped to zero, and the valve results are
                    // ignored.
                    IoValve[] valves = new IoValve[] { DeviceModel.ValveMfc1, DeviceModel.ValveMfc2, DeviceModel.ValveMfc3, DeviceModel.ValveMfc4, DeviceModel.ValveMfc5 };
                    IoMfc[] mfcs = new IoMfc[] { DeviceModel.MfcGas1, DeviceModel.MfcGas2, DeviceModel.MfcGas3, DeviceModel.MfcGas4, DeviceModel.MfcGas5 };
                    string retMsg = string.Empty;

                    for (int i = 0; i < mfcs.Length && i < valves.Length; i++)
                    {
                        if(valves[i] != null)
                            valves[i].TurnValve(false, out retMsg);
                        if (mfcs[i] != null)
                            mfcs[i].Ramp(0);
                    }

                    // The final gas valve is closed last, after every MFC line.
                    if (DeviceModel.ValveProcessGasFinal != null)
                        DeviceModel.ValveProcessGasFinal.TurnValve(false, out retMsg);

                    throw new RoutineFaildException();
                }
                else if(ret.Item2 == Result.TIMEOUT)
                {
                    IoValve[] valves = new IoValve[] { DeviceModel.ValveMfc1, DeviceModel.ValveMfc2, DeviceModel.ValveMfc3, DeviceModel.ValveMfc4, DeviceModel.ValveMfc5 };
                    IoMfc[] mfcs = new IoMfc[] { DeviceModel.MfcGas1, DeviceModel.MfcGas2, DeviceModel.MfcGas3, DeviceModel.MfcGas4, DeviceModel.MfcGas5 };
                    string retMsg = string.Empty;

                    for (int i = 0; i < mfcs.Length && i < valves.Length; i++)
                    {
                        if (valves[i] != null)
                            valves[i].TurnValve(false, out retMsg);
                        if (mfcs[i] != null)
                            mfcs[i].Ramp(0);
                    }

                    if (DeviceModel.ValveProcessGasFinal != null)
                        DeviceModel.ValveProcessGasFinal.TurnValve(false, out retMsg);
                    
                    // Only the timeout path reports a message here, naming the limit in seconds
                    // (10 for the value Monitor passes).
                    error(string.Format("MFC not flow noramlly in {0} seconds", time));

                    throw new RoutineFaildException();
                }
                else
                    throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// 检查压力到达设定值或者10秒达预设值
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="alarmTime"></param>
        /// <param name="notify"></param>
        /// <param name="error"></param>
        public void CheckStable(int id, string name, int alarmTime, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait<int>(id,
                                          () =>
                                          {
                                              notify(name);
                                              // delayTimer restarts when the step begins, so the
                                              // 10-second fallback below counts from this point.
                                              delayTimer.Start(0);
                                              return true;
                                          },
                                          () => 
                                          {
                                              // With a throttle valve in pressure mode, the step
                                              // waits on pressure alone: it passes once chamber
                                              // pressure is below the throttle setpoint and never
                                              // falls back to the timer.
                                              if (DeviceModel.ThrottleValve != null)
                                              {
                                                  if (DeviceModel.ThrottleValve.PressureMode == PressureCtrlMode.Pressure)
                                                      return DeviceModel.PressureMeterChamber.Value < DeviceModel.ThrottleValve.PressureSetpoint;
                                              }

                                              // Without a throttle valve, or in any other mode,
                                              // the step passes once more than 10 seconds have
                                              // elapsed. An elapsed 10500 ms gives 10.5 and
                                              // passes; 10000 ms gives exactly 10 and does not.
                                              return delayTimer.GetElapseTime() / 1000.0 > 10;
                                          },
                                        alarmTime * 1000);

            // The outcomes map as in FlowMfc, but nothing is shut down here. A timeout after
            // alarmTime seconds reports the pressure-not-stable message.
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if(ret.Item2 == Result.TIMEOUT)   //超过预定时间
                {
                    error(string.Format(Resources.GasFlowRoutine_CheckStable_GasFlowPressureNotStableIn0Seconds, alarmTime));
                    throw new RoutineFaildException();
                }
                else
                    throw new RoutineBreakException();
            }
        }
    }
}
