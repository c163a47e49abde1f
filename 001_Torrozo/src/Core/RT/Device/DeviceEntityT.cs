using Torrozo.Core.RT.Fsm;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Device
{
    /// <summary>
    /// The device layer's entity: monitors every device of the manager T each cycle (100 ms) and
    /// resets them all on ResetAlarm.
    /// </summary>
    public class DeviceEntityT<T> : Entity, IEntity where T : DeviceManagerBase, new()
    {
        public enum MSG
        {
            ResetAlarm,
        }

        private enum STATE
        {
            Running,
        }

        public DeviceEntityT()
        {
            fsm = new StateMachine<DeviceEntityT<T>>("DeviceLayer", (int)STATE.Running, 100);
            fsm.MapState((int)STATE.Running, STATE.Running.ToString());
            fsm.MapMessage((int)MSG.ResetAlarm, MSG.ResetAlarm.ToString());

            Transition(STATE.Running, FSM_MSG.TIMER, fMonitor, STATE.Running);
            Transition(STATE.Running, MSG.ResetAlarm, fResetAlarm, STATE.Running);
        }

        /// <summary>
        /// True for the messages the entity handles (ResetAlarm).
        /// </summary>
        public bool Check(int msg, out string reason, params object[] args)
        {
            reason = "";
            if (fsm.FindTransition(fsm.State, msg))
                return true;
            reason = string.Format("DeviceLayer can not do {0}", msg);
            return false;
        }

        protected override bool Init()
        {
            Running = true;
            return true;
        }

        private bool fMonitor(object[] param)
        {
            Singleton<T>.Instance.Monitor();
            return true;
        }

        private bool fResetAlarm(object[] param)
        {
            Singleton<T>.Instance.Reset();
            return true;
        }
    }
}
