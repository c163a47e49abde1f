/*
 * Pumps the chamber down to the configured base pressure. Start resets the routine and reads the
 * base pressure and pump time limit from system configuration. Repeated Monitor calls then run the
 * door, pump, valve-closing, pumping-valve and vacuum steps in order. Monitor maps a break to RUN,
 * a failure to FAIL and completion to DONE. Abort closes the pumping valve.
 */
using System;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.Triton160.RT.Device;
using Properties = Torrozo.RT.Properties;

namespace Torrozo.Triton160.RT.Routine.PM
{
	public class PumpDownRoutine : CommonRoutine
	{
		private enum PumpDown
		{
			CheckDoor = 0,
			CheckDryPump,
			CloseAllVavle,
			OpenPumpingValve,
			CheckVAC,
			End
		};

		/// <summary>
		/// Both limits are reloaded from configuration on every Start, so a change takes effect at
		/// the next run.
		/// </summary>
		private double _basePressure;
		private double _pumpTimeLimit;

		public PumpDownRoutine(string module, string name)
		{
			Module = module;
			Name = name;
			Display = Properties.Resources.PumpDownRoutine_PumpDownRoutine_PumpingDown;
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

		public Result Start()
		{
			Reset();
			UpdateSCValue();
			_basePressure = SC.GetSC<double>("System_PumpBasePressure").Value;
			_pumpTimeLimit = SC.GetSC<double>("System_PumpTimeLimit").Value;
			return Result.RUN;
		}

		public Result Monitor()
		{
			try
			{
				CheckDoor((int)PumpDown.CheckDoor, Properties.Resources.PumpDownRoutine_Monitor_CheckDoorStatus, Notify, Stop);
				CheckDryPump((int)PumpDown.CheckDryPump, Properties.Resources.PumpDownRoutine_Monitor_CheckPumpStatus, Notify, Stop);
				// The 10 passed to the valve steps is a fixed value, unlike valveOpenCloseTimeout
				// used elsewhere.
				CloseAllValve((int)PumpDown.CloseAllVavle, Properties.Resources.PumpDownRoutine_Monitor_CloseAllTheValves, 10, Notify, Stop);
				OpenPumpingValve((int)PumpDown.OpenPumpingValve, Properties.Resources.PumpDownRoutine_Monitor_OpenPumpingValve, 10, Notify, Stop);
				// The pump time limit is truncated to int here, so 90.7 becomes 90.
				CheckVAC((int)PumpDown.CheckVAC, String.Format(Properties.Resources.PumpDownRoutine_Monitor_WaitChamberPressureUntilBelow0, _basePressure), _basePressure, (int)_pumpTimeLimit, Notify, Stop);
				End((int)PumpDown.End, Properties.Resources.PumpDownRoutine_Monitor_PumpingDownCompleted, Notify, Stop);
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
		/// Closes the chamber pumping valve (a missing one counts as closed) after the base abort;
		/// a failure to close is reported and returns FAIL.
		/// </summary>
		public Result Abort()
		{
			base.Abort();

			string msg = String.Empty;
			if (DeviceModel.ValveChamberPumping != null && !DeviceModel.ValveChamberPumping.TurnValve(false, out msg))
			{
				Notify(msg);

				return Result.FAIL;
			}
			return Result.DONE;
		}
	}
}
