/*
 * Stops pumping after confirming that RF is off and that gas has stopped. It then closes the
 * chamber pumping valve within valveOpenCloseTimeout and ends. Start only resets the routine and
 * refreshes configuration values. Monitor maps a break to RUN, a failure to FAIL and completion to
 * DONE.
 */
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.Triton160.RT.Device;
using Properties = Torrozo.RT.Properties;

namespace Torrozo.Triton160.RT.Routine.PM
{
	public class StopPumpRoutine : CommonRoutine
	{
		private enum RoutineStep
		{
			CheckRF,
			CheckGasFlow,
			ClosePumpValve1,
			ClosePumpValve2,
			End
		};

		public StopPumpRoutine(string module, string name)
		{
			Module = module;
			Name = name;
			Display = Properties.Resources.StopPumpRoutine_StopPumpRoutine_StopPump;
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
				// These two checks run before the valve closes, so pumping is never stopped while
				// RF or gas is still active.
				CheckRfOff((int)RoutineStep.CheckRF, Properties.Resources.StopPumpRoutine_Monitor_CheckIfTheRfIsOn);
				CheckGasFlowStopped((int)RoutineStep.CheckGasFlow, Properties.Resources.StopPumpRoutine_Monitor_CheckIfTheGasStoppedFlowing);
				CloseValve((int)RoutineStep.ClosePumpValve2, Properties.Resources.StopPumpRoutine_Monitor_ClosePumpValve,
					DeviceModel.ValveChamberPumping, valveOpenCloseTimeout, Notify, Stop);
				End((int)RoutineStep.End, Properties.Resources.StopPumpRoutine_Monitor_StopPumpingCompleted, Notify, Stop);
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
	}
}
