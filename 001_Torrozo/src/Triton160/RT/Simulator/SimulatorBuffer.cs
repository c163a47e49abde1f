/*
 * Holds a simulated PLC input image (DI bytes, AI floats) and output image (DO bytes, AO floats),
 * and maps IO names to array slots through four tuple lists. In each tuple, Item1 is an index,
 * Item2 the array slot and Item3 the name. SetDI and SetAI apply forced values from the DiForce
 * and AiForce singletons before storing, and Write copies a whole output image in. Initialize must
 * run before any Find, Set or Get, since the maps are null until then and the lookup would throw
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torrozo.Core.RT.PLC;
using Torrozo.Core.RT.Simulator;
using Torrozo.Core.Util;
using Torrozo.Triton160.RT.PLC;

namespace Torrozo.Triton160.RT.Simulator
{
    public class SimulatorBuffer : IDataBuffer<PLC_INPUT_DATA, PLC_OUTPUT_DATA>
    {
        private PLC_INPUT_DATA _input;
        private PLC_OUTPUT_DATA _output;
        private List<Tuple<int, int, string>> _diMap;
        private List<Tuple<int, int, string>> _doMap;
        private List<Tuple<int, int, string>> _aiMap;
        private List<Tuple<int, int, string>> _aoMap;


        #region Properties
        public PLC_INPUT_DATA Input
        {
            get { return _input; }
            set { _input = value; }
        }

        public PLC_OUTPUT_DATA Output
        {
            get { return _output; }
            set { _output = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Each array gets 200 entries, so a map Item2 that is negative or 200 or more throws
        /// IndexOutOfRangeException in the Set and Get methods.
        /// </summary>
        public SimulatorBuffer()
        {
            this._input = new PLC_INPUT_DATA();
            this._input.DI = new byte[200];
            this._input.AI = new float[200];
            this._output = new PLC_OUTPUT_DATA();
            this._output.DO = new byte[200];
            this._output.AO = new float[200];
        }

        #endregion

        #region IDataBuffer Members

        /// <summary>
        /// Keeps references to the caller's lists, so later changes to those lists are seen by
        /// every lookup.
        /// </summary>
        public void Initialize(List<Tuple<int, int, string>> diMap, List<Tuple<int, int, string>> doMap,
                               List<Tuple<int, int, string>> aiMap, List<Tuple<int, int, string>> aoMap)
        {
            _diMap = diMap;
            _doMap = doMap;
            _aiMap = aiMap;
            _aoMap = aoMap;
        }

        public Tuple<int, int, string> FindAI(string name)
        {
            // List.Find returns the first matching tuple or null. When a name appears twice, the
            // first entry wins.
            return _aiMap.Find(item => item.Item3 == name);
        }

        public Tuple<int, int, string> FindAI(int iodefineIndex)
        {
            return _aiMap.Find(item => item.Item1 == iodefineIndex);
        }

        public Tuple<int, int, string> FindAO(string name)
        {
            return _aoMap.Find(item => item.Item3 == name);
        }

        public Tuple<int, int, string> FindAO(int iodefineIndex)
        {
            return _aoMap.Find(item => item.Item1 == iodefineIndex);
        }

        public Tuple<int, int, string> FindDI(string name)
        {
            return _diMap.Find(item => item.Item3 == name);
        }

        public Tuple<int, int, string> FindDI(int iodefineIndex)
        {
            return _diMap.Find(item => item.Item1 == iodefineIndex);
        }

        public Tuple<int, int, string> FindDO(int iodefineIndex)
        {
            return _doMap.Find(item => item.Item1 == iodefineIndex);
        }

        public Tuple<int, int, string> FindDO(string name)
        {
            return _doMap.Find(item => item.Item3 == name);
        }

        /// <summary>
        /// The Update methods have empty bodies and leave the buffer unchanged.
        /// </summary>
        public void UpdateDI(bool[] values)
        { }

        public void SetDI(string name, bool value)
        {
            SetDI(name, value ? (byte)1 : (byte)0);
        }

        public void SetDI(string name, byte value)
        {
            // The force check uses the name before the map lookup, so a forced value overrides the
            // argument. For example, SetDI(name, true) with the force set to false stores 0. An
            // unmapped name stores nothing.
            if (Singleton<DiForce>.Instance.ForceValues.ContainsKey(name))
                value = Singleton<DiForce>.Instance.ForceValues[name] ? (byte)1 : (byte)0;

            var di = FindDI(name);
            if (di != null)
            {
                _input.DI[di.Item2] = value;
            }
        }

        public void SetDI(string diName, string doName)
        {
            // If the DO name is unmapped, the DI keeps its value. Otherwise the DO byte passes
            // through SetDI(string, byte), so a DI force still wins.
            var dev = FindDO(doName);
            if (dev == null)
                return;
            SetDI(diName, _output.DO[dev.Item2]);
        }

        public void SetAI(string aiName, float value)
        {
            if (Singleton<AiForce>.Instance.ForceValues.ContainsKey(aiName)) 
                value = Singleton<AiForce>.Instance.ForceValues[aiName];

            var chn = FindAI(aiName);
            if (chn != null)
            {
                _input.AI[chn.Item2] = value;
            }
        }

        public float GetAI(string aiName)
        {
            var ai = FindAI(aiName);
            if (ai != null)
            {
                return _input.AI[ai.Item2];
            }
            // A 0f here also means the name is unmapped.
            return 0f;
        }

        public float GetAO(string aoName)
        {
            var ao = FindAO(aoName);
            if (ao != null)
            {
                return _output.AO[ao.Item2];
            }
            return 0f;
        }

        public byte GetDI(string diName)
        {
            var di = FindDI(diName);
            if (di != null)
            {
                return _input.DI[di.Item2];
            }
            return 0;
        }
        public byte GetDO(string doName)
        {
            var channel = FindDO(doName);
            if (channel != null)
            {
                return _output.DO[channel.Item2];
            }
            return 0;
        }

        public void UpdateAI(float[] values)
        { }

        public void UpdateDO(bool[] values)
        { }

        public void UpdateAO(float[] values)
        { }

        public bool Write(PLC_OUTPUT_DATA data)
        {
            // Copies data.DO.Length elements. Arrays shorter than 200 leave the tail unchanged,
            // and longer ones throw ArgumentException. The method returns true whenever no
            // exception occurs.
            Array.Copy(data.DO, this._output.DO, data.DO.Length);
            Array.Copy(data.AO, this._output.AO, data.AO.Length);
            return true;
        }
        #endregion

    }
}
