using System.Collections.Generic;
using Torrozo.Core.RT.Fsm;
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.PLC
{
    /// <summary>
    /// Joins a PLC data device to the IO layer. Every cycle, for each data block (type) of the
    /// device: the input frame is read into the IO group of the same name (DI, AI), and the
    /// group's outputs (DO, AO) are written to the output frame. A block that is not open is
    /// reopened instead.
    /// </summary>
    public class PLCEntityT<TDevice, TBuffer, TIn, TOut> : Entity
        where TDevice : IDataDevice, new()
        where TBuffer : IDataBuffer<TIn, TOut>, new()
        where TIn : struct
        where TOut : struct
    {
        private readonly TDevice _device = new TDevice();
        private readonly Dictionary<string, TBuffer> _buffers = new Dictionary<string, TBuffer>();

        public PLCEntityT()
        {
            fsm = new StateMachine<PLCEntityT<TDevice, TBuffer, TIn, TOut>>(GetType().Name, 0, 100);
            Transition(0, FSM_MSG.TIMER, Monitor, (int)FSM_STATE.SAME_STATE);
        }

        /// <summary>
        /// Opens the device; a device that fails to open is retried every cycle.
        /// </summary>
        public override bool Initialize()
        {
            _device.Open();
            return base.Initialize();
        }

        protected override bool Init()
        {
            Running = true;
            return true;
        }

        private bool Monitor(object[] param)
        {
            foreach (string type in _device.GetTypes())
            {
                if (!_device.IsOpen(type))
                {
                    _device.Open(type);
                    continue;
                }
                IOGroup group = Singleton<IOGroupManager>.Instance.GetGroup(type);
                if (group == null)
                    continue;
                TBuffer buffer;
                if (!_buffers.TryGetValue(type, out buffer))
                    _buffers[type] = buffer = new TBuffer();

                object input = _device.Read<TIn>(type);
                if (input != null)
                {
                    buffer.Input = (TIn)input;
                    buffer.UpdateDI(group.DI);
                    buffer.UpdateAI(group.AI);
                }
                buffer.UpdateDO(group.DO);
                buffer.UpdateAO(group.AO);
                _device.Write(type, buffer.Output);
            }
            return true;
        }
    }
}
