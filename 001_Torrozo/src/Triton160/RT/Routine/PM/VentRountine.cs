/*
 * Vents the chamber. Start resets the routine and reads the vent time. Monitor checks the sensor,
 * closes the pumping valve and then all valves, and waits. It then opens the vent valve, vents for
 * the configured time, closes the vent valve and ends. Abort closes the vent valve.
 */
using System;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.Triton160.RT.Device;
using Properties = Torrozo.RT.Properties;

namespace Torrozo.Triton160.RT.Routine.PM
{
	public class VentRountine : CommonRoutine
	{
		/// <summary>
		/// Monitor calls VentDelay before OpenVentValve, the opposite of their order here; each
		/// step is identified by its own value.
		/// </summary>
		private enum Routine
		{
			CheckPSW = 0,
			ClosePumpValve1,
			ClosePumpValve2,
			CloseALLValve,
			OpenVentValve,
			VentToPrecision,
			VentDelay,
			CloseVentValve,
			End
		}

		private int _ventTime;
		private int _ventTimeDelay = 2; //wait 2 second before open vent valve

		public VentRountine(string module, string name)
		{
			Module = module;
			Name = name;
			Display = Properties.Resources.VentRountine_VentRountine_Vent;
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
			// The configured vent time is truncated to whole seconds, so 30.9 becomes 30.
			_ventTime = (int)SC.GetSC<double>("System_VentTime").Value;
			return Result.RUN;
		}

		public Result Monitor()
		{
			try
			{
				CheckPSWCommunaction((int)Routine.CheckPSW, Properties.Resources.VentRountine_Monitor_CheckSensor, Notify, Stop);
				// The pumping valve is closed first, before venting begins.
				CloseValve((int)Routine.ClosePumpValve2, Properties.Resources.VentRountine_Monitor_PumpingCloseValve,
					DeviceModel.ValveChamberPumping, valveOpenCloseTimeout, Notify, Stop);
				CloseAllValve((int)Routine.CloseALLValve, Properties.Resources.VentRountine_Monitor_CloseAllTheValve, 10, Notify, Stop);
				Delay((int)Routine.VentDelay, String.Format(Properties.Resources.VentRountine_Monitor_VentDelay0SecondsBeforeOpenVentValve, _ventTimeDelay), _ventTimeDelay, Notify, Stop);
				OpenValve((int)Routine.OpenVentValve, Properties.Resources.VentRountine_Monitor_VentValve,
					DeviceModel.ValveChamberVent, valveOpenCloseTimeout, Notify, Stop);
				VentToPrecision((int)Routine.VentToPrecision, String.Format(Properties.Resources.VentRountine_Monitor_Vent0Seconds,  _ventTime),
					_ventTime, Notify, Stop);
				// The same vent valve is closed again under a separate step id once venting ends.
				CloseValve((int)Routine.CloseVentValve, Properties.Resources.VentRountine_Monitor_VentValve,
					DeviceModel.ValveChamberVent, valveOpenCloseTimeout, Notify, Stop);
				End((int)Routine.End, Properties.Resources.VentRountine_Monitor_VentCompleted, Notify, Stop);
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
		/// Closes the vent valve after the base abort; a missing valve counts as closed. A failure
		/// to close is reported through Notify and returns FAIL.
		/// </summary>
		public Result Abort()
		{
			base.Abort();

			string msg = String.Empty;
			if (DeviceModel.ValveChamberVent != null && !DeviceModel.ValveChamberVent.TurnValve(false, out msg))
			{
				Notify(msg);

				return Result.FAIL;
			}
			return Result.DONE;
		}
	}
}
