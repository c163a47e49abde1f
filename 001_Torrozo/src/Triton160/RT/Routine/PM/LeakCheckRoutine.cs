/*
 * Runs a chamber leak check as a step sequence. Start reads the pump settings and the caller's
 * arguments. Monitor is then called repeatedly and walks the steps: door and pump checks,
 * pump-down, isolation, a timed wait and a rate calculation. Monitor turns RoutineBreakException
 * into RUN, RoutineFaildException into FAIL, and reaching End into DONE. The start pressure
 * captured by DelayLeakCheck is read afterwards by CalcLeakCheck and by AbortLeakCheck, which
 * records an aborted result.
 */
using System;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.RT.Module;
using Properties = Torrozo.RT.Properties;

namespace Torrozo.Triton160.RT.Routine.PM
{
	public class LeakCheckRoutine : CommonRoutine
	{
		/// <summary>
		/// These values are the step ids passed to the step helpers, and Monitor calls the steps in
		/// this same order.
		/// </summary>
		private enum RoutineStep
		{
			CheckDoor = 0,
			CheckDryPump,
			CloseAllVavle,
			OpenPumpingValve,
			OpenGasFinalValve,
			CheckVAC,
			PumpDownDelay,
			ClosePumpValve,
			LeakCheckDelay,
			CalcLeakCheck,
			End
		};

		#region Para

		private int _leakCheckPumpDownTime;
		private int _leakCheckWaitTime;
		private LeakCheckMode _mode;
		private double _beginPressure;
		private double _basePressure;
		private double _pumpTimeLimit;
		/// <summary>
		/// Start fills only indexes 0 to 4, from objs[3] to objs[7].
		/// </summary>
		private bool[] _enableGasLine = new bool[10];
		public int ElapseTime
		{
			// Milliseconds from counter are truncated to whole seconds, so 1999 ms reads as 1.
			get { return (int)(counter.GetElapseTime() / 1000.0); }
		}

		#endregion

		public LeakCheckRoutine(string module, string name)
		{
			Module = module;
			Name = name;
			Display = Properties.Resources.LeakCheckRoutine_LeakCheckRoutine_LeakCheck;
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
			// AbortLeakCheck later reads delayTimer's elapsed time to report how long the check
			// ran.
			delayTimer.Start(0);
			_basePressure = SC.GetSC<double>("System_PumpBasePressure").Value;
			_pumpTimeLimit = SC.GetSC<double>("System_PumpTimeLimit").Value;
			try
			{
				// The arguments arrive in minutes, in this order: pump-down time, wait time, the
				// mode name, then five gas-line flags. For example "5" becomes 300 seconds. A
				// missing or unparsable argument throws, and the catch logs it and returns FAIL.
				_leakCheckPumpDownTime = Convert.ToInt32(objs[0].ToString()) * 60; //MIN->SEC
				_leakCheckWaitTime = Convert.ToInt32(objs[1].ToString()) * 60; //MIN->SEC
				_mode = (LeakCheckMode)Enum.Parse(typeof (LeakCheckMode), objs[2].ToString());
				for (int i = 0; i < 5; i++)
					_enableGasLine[i] = Convert.ToBoolean(objs[3 + i].ToString());
			}
			catch (Exception e)
			{
				LOG.Write(e);
				return Result.FAIL;
			}
			return Result.RUN;
		}

		public Result Monitor()
		{
			try
			{
				CheckDoor((int)RoutineStep.CheckDoor, Properties.Resources.PumpDownRoutine_Monitor_CheckDoorStatus, Notify, Stop);
				CheckDryPump((int)RoutineStep.CheckDryPump, Properties.Resources.PumpDownRoutine_Monitor_CheckPumpStatus, Notify, Stop);
				CloseAllValve((int)RoutineStep.CloseAllVavle, Properties.Resources.PumpDownRoutine_Monitor_CloseAllTheValves, 10, Notify, Stop);
				OpenPumpingValve((int)RoutineStep.OpenPumpingValve, Properties.Resources.PumpDownRoutine_Monitor_OpenPumpingValve, 10, Notify, Stop);
				// The gas-final valve step runs only in Pump_Vent mode and only when that valve
				// exists; otherwise its step id is skipped.
				if (_mode == LeakCheckMode.Pump_Vent)
					if (DeviceModel.ValveProcessGasFinal != null)
						OpenValve((int)RoutineStep.OpenGasFinalValve, Properties.Resources.LeakCheckRoutine_Monitor_OpenGasFinalValve, DeviceModel.ValveProcessGasFinal, 10, Notify, Stop);
				CheckVAC((int)RoutineStep.CheckVAC, string.Format(Properties.Resources.PumpDownRoutine_Monitor_WaitChamberPressureUntilBelow0, _basePressure), _basePressure, (int)_pumpTimeLimit, Notify, Stop);
				Delay((int)RoutineStep.PumpDownDelay, string.Format(Properties.Resources.LeakCheckRoutine_Monitor_PumpDelay0Seconds, _leakCheckPumpDownTime), _leakCheckPumpDownTime, Notify, Stop);
				ClosePumpValve((int)RoutineStep.ClosePumpValve, Properties.Resources.StopPumpRoutine_Monitor_ClosePumpValve, valveOpenCloseTimeout, Notify, Stop);
				DelayLeakCheck((int)RoutineStep.LeakCheckDelay, string.Format(Properties.Resources.LeakCheckRoutine_Monitor_LeakCheckDelay0Seconds, _leakCheckWaitTime), _leakCheckWaitTime, Notify, Stop);
				CalcLeakCheck((int)RoutineStep.CalcLeakCheck, Properties.Resources.LeakCheckRoutine_Monitor_CalculateLeakCheckRate, _leakCheckWaitTime, Notify, Stop);
				End((int)RoutineStep.End, Properties.Resources.LeakCheckRoutine_Monitor_LeakCheckFinished, Notify, Stop);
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
		/// The action runs when the delay begins: it notifies and snapshots the chamber pressure as
		/// the start value. The time is converted from seconds to milliseconds. While the delay is
		/// still pending, this method throws a break, so Monitor returns RUN and the check resumes
		/// on the next call.
		/// </summary>
		public void DelayLeakCheck(int id, string name, double time, Action<string> notify, Action<string> error)
		{
			var tup = Delay(id,
				() =>
				{
					notify(name);
					_beginPressure = DeviceModel.PressureMeterChamber.Value;
					return true;
				}, time * 1000);
			if (tup.Item1)
			{
				if (tup.Item2 == Result.RUN)
				{
					throw new RoutineBreakException();
				}
			}
		}

		/// <summary>
		/// The rate is the pressure rise per minute of wait. For example, 10 rising to 16 over 600
		/// s gives 6 / 10 = 0.6. The logged duration uses integer division, so 90 s records as 1
		/// minute. Both pressures are truncated to int in the record. With a zero wait, the double
		/// division yields infinity, or NaN if the pressure is unchanged.
		/// </summary>
		public void CalcLeakCheck(int id, string name, int time, Action<string> notify, Action<string> error)
		{
			var tup = Execute(id,
				() =>
				{
					double pressure = DeviceModel.PressureMeterChamber.Value;
					double leakRate = (pressure - _beginPressure) / (time / 60.0);
					Singleton<LeakCheckResultManager>.Instance.AddLeakCheck(DateTime.Now,
																			time / 60,
																			(int)_beginPressure,
																			(int)pressure,
																			leakRate,
						LeakCheckStatus.Finished.ToString(),
						_mode.ToString());
					EV.PostMessage("System", EventEnum.GeneralInfo,
								   String.Format(Properties.Resources.LeakCheckRoutine_CalcLeakCheck_LeakCheckTime0StartPressure1StopPressure2LeakTime3LeakRate4,
												 DateTime.Now.ToString("F"),
												 _beginPressure,
												 pressure,
												 time,
												 leakRate));
					return true;
				});
		}

		/// <summary>
		/// Records an aborted check with a leak rate of 0. The duration is delayTimer's elapsed
		/// minutes since Start, truncated, so 150000 ms gives 2. Any exception is logged and not
		/// rethrown.
		/// </summary>
		public void AbortLeakCheck()
		{
			try
			{
				Singleton<LeakCheckResultManager>.Instance.AddLeakCheck(DateTime.Now,
					(int)(delayTimer.GetElapseTime() / 1000.0 / 60.0),
					(int)_beginPressure,
					(int)DeviceModel.PressureMeterChamber.Value,
					0,
					LeakCheckStatus.AbortByUser.ToString(),
					_mode.ToString());
			}
			catch (Exception e)
			{
				LOG.Write(e);
			}
		}
	}
}
