/*
 * Turns RF power on only when the chamber is being pumped and gas is flowing. Start checks both
 * conditions, posting a message and returning FAIL if either is unmet. Otherwise it resets the
 * routine and reads the power-on time argument and the alarm settings. Monitor runs the RF step
 * and then End. AbortRf switches the RF generator off.
 */
using System;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.Triton160.RT.Device;
using Properties = Torrozo.RT.Properties;

namespace Torrozo.Triton160.RT.Routine.PM
{
	public class RfPowerRoutine : CommonRoutine
	{
		private enum RoutineStep
		{
			RFPowerOn,
			End
		};

		private double _rfAlarmRange;
		private double _rfAlarmTime;
		private double _rfPowerOnTime;

		public RfPowerRoutine(string module, string name)
		{
			Module = module;
			Name = name;
			Display = name;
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
			// The pumping valve must report open before anything else is checked.
			if (!DeviceModel.ValveChamberPumping.Status)
			{
				EV.PostMessage("System", EventEnum.GeneralInfo, String.Format(Properties.Resources.GasFlowRoutine_Start_PumpingValveNotOpenOpenPumpValveFirst));
				return Result.FAIL;
			}
			else
			{
				// A missing final valve counts as open. When gas is possible, at least one MFC
				// valve must be open and at least one MFC must read above 0.1. The two need not be
				// on the same line: valve 1 open with MFC 3 reading 0.2 passes.
				bool isGasFlowing = DeviceModel.ValveProcessGasFinal == null || DeviceModel.ValveProcessGasFinal.Status;
				if (isGasFlowing)
				{
					IoValve[] valves = new IoValve[] { DeviceModel.ValveMfc1, DeviceModel.ValveMfc2, DeviceModel.ValveMfc3, DeviceModel.ValveMfc4, DeviceModel.ValveMfc5 };
					if (!Array.Exists(valves, v => v != null && v.Status))
					{
						isGasFlowing = false;
					}
					IoMfc[] mfcs = new IoMfc[] { DeviceModel.MfcGas1, DeviceModel.MfcGas2, DeviceModel.MfcGas3, DeviceModel.MfcGas4, DeviceModel.MfcGas5 };

					if (!Array.Exists(mfcs, m => m != null && m.FeedBack > 0.1))
					{
						isGasFlowing = false;
					}
				}


				if (!isGasFlowing)
				{
					EV.PostMessage("System", EventEnum.GeneralInfo, String.Format("No gas flowing for RF power on"));
					return Result.FAIL;
				}
				// Reset runs only after the checks pass, so a refused Start leaves the previous
				// step state untouched.
				Reset();
				UpdateSCValue();
				// objs[0] must be convertible to double; an index or conversion exception here
				// propagates to the caller.
				_rfPowerOnTime = Convert.ToDouble(objs[0]);
				_rfAlarmRange = SC.GetValue<double>("System_RfPowerAlarmRange");
				_rfAlarmTime = SC.GetValue<double>("System_RfPowerAlarmTime");
				return Result.RUN;
			}
		}

		public Result Monitor()
		{
			try
			{
				// Settings are narrowed for the helper: the on-time to int, and the alarm range
				// and time to float.
				RFPowerOn((int)RoutineStep.RFPowerOn, Properties.Resources.RfPowerRoutine_Monitor_RFPowerOn, (int)_rfPowerOnTime, (float)_rfAlarmRange, (float)_rfAlarmTime, Notify, Stop);
				End((int)RoutineStep.End, Properties.Resources.RfPowerRoutine_Monitor_RfPowerCompleted, Notify, Stop);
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
		/// A refusal to switch off is logged together with the device message. Any exception is
		/// logged. Nothing is returned, so callers cannot tell whether RF stopped.
		/// </summary>
		public void AbortRf()
		{
			try
			{
				var msg = string.Empty;
				if (DeviceModel.Rf != null && !DeviceModel.Rf.SetPowerOnOff(false, ref msg))
				{
					LOG.Error(msg + Properties.Resources.RfPowerRoutine_AbortRf_StopRFError);
				}
			}
			catch (Exception e)
			{
				LOG.Write(e);
			}
		}
	}
}
