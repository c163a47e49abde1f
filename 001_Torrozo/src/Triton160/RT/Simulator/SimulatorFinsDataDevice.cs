/*
 * Wraps a simulator behind IDataDevice. Open creates a SimulatorTriton160 and narrows the type
 * list to "local", and Read and Write forward to that simulator. Exceptions are logged, then Read
 * returns null and Write returns false. Read and Write need Open first; before that, _simulator is
 * null, and the resulting exception is caught and logged.
 */
using System;
using System.Collections.Generic;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.PLC;
using Torrozo.Triton160.RT.PLC;

namespace Torrozo.Triton160.RT.Simulator
{
    public class SimulatorFinsDataDevice : IDataDevice
    {
        private bool _isOpened = true;
        public bool IsOpened
        {
            get { return _isOpened; }
        }

        private ISimulatorManager _simulator;
        /// <summary>
        /// GetTypes returns "local" and "remote" until Open replaces the list with "local" only.
        /// </summary>
        private List<string> _types = new List<string> { "local", "remote" };

        public bool Open()
        {
            _simulator = new Jet.RT.Simulator.SimulatorTriton160();
            _types = new List<string>{"local"};
            return true;
        }

        public void Close()
        {

        }

        public object Read<T>(string type)
        {
            try
            {
                return _simulator.Read(type);
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
            return null;
        }

        public bool Write<T>(string type, T buffer)
        {
            try
            {
                // If T is not PLC_OUTPUT_DATA, the double cast throws InvalidCastException, which
                // is caught, so the method returns false.
                return _simulator.Write(type, (PLC_OUTPUT_DATA)(object)buffer);
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
            return false;
        }

        public List<string> GetTypes()
        {
            return _types;
        }

        public bool IsOpen(string type)
        {
            return IsOpened;
        }

        /// <summary>
        /// The type is ignored, and each call creates a new simulator instance, replacing the
        /// previous one.
        /// </summary>
        public bool Open(string type)
        {
            return Open();
        }

        public void Close(string type)
        {
            Close();
        }
    }
}
