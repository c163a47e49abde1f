/*
 * Stops all process gas. Start only resets the routine and refreshes configuration values. Monitor
 * runs a single step that closes each MFC valve, sets each MFC to zero and closes the final gas
 * valve, and then runs End.
 */
using System;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.Triton160.RT.Device;
using Properties = Torrozo.RT.Properties;

namespace Torrozo.Triton160.RT.Routine.PM
{
	public class StopGasFlowRoutine : CommonRoutine
	{
		private enum RoutineStep
		{
			StopGasFlow,
			End
		};

		public StopGasFlowRoutine(string module, string name)
		{
			Module = module;
			Name = name;
			Display = Properties.Resources.StopGasFlowRoutine_StopGasFlowRoutine_StopGasFlow;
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
			return Result.RUN;
		}

		public Result Monitor()
		{
			try
			{
				StopGasFlow((int)RoutineStep.StopGasFlow, Properties.Resources.StopGasFlowRoutine_Monitor_CloseValveAndStopMfc, Notify, Stop);
				End((int)RoutineStep.End, Properties.Resources.StopGasFlowRoutine_Monitor_StopGasFlowCompleted, Notify, Stop);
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

		public void StopGasFlow(int id, string name, Action<string> notify, Action<string> error)
		{
			// The action runs once and the completion check always passes, so the 10000 ms timeout
			// cannot expire in practice. A valve that refuses to close is reported and fails the
			// step once every line has been stopped.
			var tup = ExecuteAndWait(id,
				() =>
				{
					notify(name);
					// Valves and MFCs are paired by index; the loop is bounded by the MFC array,
					// and both arrays hold five entries.
					IoValve[] valves = new IoValve[] { DeviceModel.ValveMfc1, DeviceModel.ValveMfc2, DeviceModel.ValveMfc3, DeviceModel.ValveMfc4, DeviceModel.ValveMfc5 };
					IoMfc[] mfcs = new IoMfc[] { DeviceModel.MfcGas1, DeviceModel.MfcGas2, DeviceModel.MfcGas3, DeviceModel.MfcGas4, DeviceModel.MfcGas5 };

					string msg = string.Empty;
					bool closed = true;
					for (int i = 0; i < mfcs.Length; i++)
					{
						// A missing device is skipped. A valve that fails to close does not stop
						// the loop, so the remaining lines are still shut and zeroed.
						if (valves[i] != null && !valves[i].TurnValve(false, out msg))
						{
							error(msg);
							closed = false;
						}
						if (mfcs[i] != null)
							mfcs[i].Ramp(0, 0);
					}
					if (DeviceModel.ValveProcessGasFinal != null && !DeviceModel.ValveProcessGasFinal.TurnValve(false, out msg))
					{
						error(msg);
						closed = false;
					}
					return closed;
				}, () => true, 10000);

			// A failure or a timeout becomes RoutineFaildException. Any other result while the
			// step is active becomes a break, so Monitor returns RUN and polls again.
			if (tup.Item1)
			{
				if (tup.Item2 == Result.FAIL)
				{
					throw new RoutineFaildException();
				}
				if (tup.Item2 == Result.TIMEOUT)
					throw new RoutineFaildException();
				throw new RoutineBreakException();
			}
		}
	}
}
