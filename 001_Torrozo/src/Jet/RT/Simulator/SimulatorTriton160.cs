/*
 * Simulates the "local" PLC in memory: a SimulatorBuffer set up with the local DI, DO, AI and AO
 * name lists stands in for the device, Read hands out its input image and Write stores output data
 * into it. A periodic job calls Monitor, which copies forced DI and AI values into the buffer and
 * then runs the monitor steps in a fixed order, each deriving inputs from the outputs callers
 * wrote. The steps share the buffer, so later ones see what earlier ones set in the same tick;
 * MonitorPressure, for example, reads the valve feedback MonitorValve has just copied.
 */
using System;
using System.Collections.Generic;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.SCCore;
using System.Threading;
using Torrozo.Core.Util;
using Torrozo.Triton160.RT.PLC;
using Torrozo.Core.RT.Simulator;
using Torrozo.Triton160.RT.Simulator;
namespace Torrozo.Jet.RT.Simulator
{
    class SimulatorTriton160 : ISimulatorManager
    {
        PeriodicJob _thread;
        /// <summary>
        /// Source of the noise added to pressure, flow and dry pump readings.
        /// </summary>
        Random _rd = new Random();
        SimulatorBuffer _bufferLocal = new SimulatorBuffer();

        public SimulatorTriton160()
        {
            // Runs ahead of SetDefaultValue and the periodic job, so the buffer is set up with the
            // local signal lists before any value is written into it.
            _bufferLocal.Initialize(
               Singleton<IOGroupManager>.Instance.GetIONameList("local", IOType.DI),
               Singleton<IOGroupManager>.Instance.GetIONameList("local", IOType.DO),
               Singleton<IOGroupManager>.Instance.GetIONameList("local", IOType.AI),
               Singleton<IOGroupManager>.Instance.GetIONameList("local", IOType.AO));
            Singleton<SimulatorCaseManager>.Instance.Initialize();
            SetDefaultValue();
            // Created last, so the first Monitor tick already sees the defaults; 200 is the period
            // handed to PeriodicJob.
            _thread = new PeriodicJob(200, Monitor, "SimulatorTriton160", true, true);
        }
        public object Read(string type)
        {
            if (type == "local")
                return _bufferLocal.Input;
            return null;
        }
        public bool Write(string type, PLC_OUTPUT_DATA buffer)
        {
            // For other types the data is not stored, yet true is returned, so callers see the
            // write as accepted.
            if (type == "local")
                return _bufferLocal.Write(buffer);
            return true;
        }

        bool Monitor()
        {
            

            // Forces are applied before the monitor steps, so a forced signal that a step also
            // writes, such as a door switch in MonitorSystem, ends the tick with the step's value.
            foreach (var force in Singleton<DiForce>.Instance.ForceValues)
            {
                _bufferLocal.SetDI(force.Key, force.Value ? (byte)1 : (byte)0);
            }

            foreach (var force in Singleton<AiForce>.Instance.ForceValues)
            {
                _bufferLocal.SetAI(force.Key,force.Value);
            }
            // An exception in one step is logged and skips the remaining steps for this tick only;
            // the next tick starts again from MonitorValve.
            try
            {
                MonitorValve();
                MonitorRf();
                MonitorPressure();
                MonitorFlowRamp();
                MonitorDryPump();
                MonitorSensor();
                MonitorSystem();
            }
            catch(Exception ex)
            {
                LOG.Write(ex);
            }
            return true;
        }

        void MonitorSystem()
        {
            // While ExLostHeartBeat is set, the heartbeat feedback stops echoing AO_heartbeat and
            // keeps its last value.
            if (!ExceptionCase.ExLostHeartBeat)
            {
                _bufferLocal.SetAI("AI_heartbeat_fb", _bufferLocal.GetAO("AO_heartbeat"));
            }

            // Switches read 1 when closed or on and 0 when the matching fault case is set; the
            // emergency stop is the reverse, 1 only while pushed.
            _bufferLocal.SetDI("DI_pump_door_sw", ExceptionCase.ExPumpDoorOpened?(byte)0:(byte)1);
            _bufferLocal.SetDI("DI_back_panle_door_sw", ExceptionCase.ExBackPanelDoorOpened ? (byte)0 : (byte)1);
            _bufferLocal.SetDI("DI_Chamber_door_sw", ExceptionCase.ExChamberDoorOpend ? (byte)0 : (byte)1);
            _bufferLocal.SetDI("DI_Main_conctactor", ExceptionCase.ExMainContactorOff ? (byte)0 : (byte)1);
            _bufferLocal.SetDI("DI_EMG_stop_botton", ExceptionCase.ExEmoButtonPushed ? (byte)1 : (byte)0);
            
            List<Tuple<string, string>> plcIODOPair = new List<Tuple<string, string>>()
            {                
                new Tuple<string, string>("DI_Red_light_fb","DO_Red_light"),
                new Tuple<string, string>("DI_Green_light_fb","DO_Green_light"),
                new Tuple<string, string>("DI_Yellow_light_fb","DO_Yellow_light"),
                new Tuple<string, string>("DI_Buzzer_fb","DO_Buzzer")                
            };
            foreach (var kvp in plcIODOPair)
            {
                _bufferLocal.SetDI(kvp.Item1, _bufferLocal.GetDO(kvp.Item2));
            }

            // Hour, minute and second are refreshed every tick, while year, month and day are set
            // only once in SetDefaultValue.
            _bufferLocal.SetAI("AI_Time", DateTime.Now.Hour);
            _bufferLocal.SetAI("AI_Minute", DateTime.Now.Minute);
            _bufferLocal.SetAI("AI_Second", DateTime.Now.Second);
        }
        
        void SetDefaultValue()
        {
            _bufferLocal.SetAI("AI_Thorttle_valve_real_position_fb", 100);
            _bufferLocal.SetAI("AI_Chamber_real_pressure_fb_", 50000);
            // Stored as an offset from 2000, giving a two-digit year.
            _bufferLocal.SetAI("AI_Year", DateTime.Now.Year - 2000);
            _bufferLocal.SetAI("AI_Month", DateTime.Now.Month);
            _bufferLocal.SetAI("AI_Day", DateTime.Now.Day);
            _bufferLocal.SetDI("DI_Main_conctactor", (byte)1);
            _bufferLocal.SetDI("DI_RF_hardware_interlock", (byte)1);
            _bufferLocal.SetDI("DI_Chamber_door_sw", (byte)1);
            _bufferLocal.SetDI("DI_pump_door_sw", (byte)1);
            _bufferLocal.SetDI("DI_back_panle_door_sw", (byte)1);
            _bufferLocal.SetAI("AI_thorttle_valve_state", 1);
            _bufferLocal.SetDI("DI_Lever1_pump_running", (byte)1);
            // Overwritten on the first tick by MonitorDryPump with a value between 80 and 85.
            _bufferLocal.SetAI("AI_Lever1_pump__water_flow_fb", 30);
            _bufferLocal.SetAI("AI_match_work_mode_fb", 0);
            _bufferLocal.SetAI("AI_match_hold_or_preset_fb", 0);
        }


        void MonitorValve()
        {
            List<Tuple<string, string>> plcIODOPair = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>("DI_MFC1_valve_state_fb","DO_MFC1_valve__"),//Feedback of process gas #1 valve opening, Close: 0, Open: 1
                new Tuple<string, string>("DI_MFC2_valve_state_fb","DO_MFC2_valve"),//Feedback of process gas #2 valve opening, Close: 0, Open: 1
                new Tuple<string, string>("DI_MFC3_valve_state_fb","DO_MFC3_valve"),
                new Tuple<string, string>("DI_MFC4_valve_state_fb","DO_MFC4_valve"),
                new Tuple<string, string>("DI_MFC5_valve_state_fb","DO_MFC5_valve"),
                new Tuple<string, string>("DI_Chamber_purge_valve_state_fb","DO_Chamber_purge_valve"),//Feedback of chamber purge valve opening, Close: 0, Open: 1
                new Tuple<string, string>("DI_Process_gas_final_valve_state_fb","DO_Process_gas_final_valve"),//Feedback of process gas final line valve opening, Close: 0, Open: 1
                new Tuple<string, string>("DI_Pumping_valve_state_fb","DO_Pumping_valve_"),//Feedback of pumping valve opening, Close: 0, Open: 1
                new Tuple<string, string>("DI_Chamber_vent_valve_state_fb","DO_Chamber_vent_valve")//Feedback of chamber vent valve opening, Close: 0, Open: 1
                

            };
            foreach (var kvp in plcIODOPair)
            {
                // Feedback follows the command with no delay: a valve reports open in the same
                // tick its DO is set.
                _bufferLocal.SetDI(kvp.Item1, _bufferLocal.GetDO(kvp.Item2));
            }
        }

        void MonitorPressure()
        {
            bool bPumping = _bufferLocal.GetDI("DI_Pumping_valve_state_fb") == (byte)1;
            bool bPurge = _bufferLocal.GetDI("DI_Chamber_purge_valve_state_fb") == (byte)1;
            bool bProcess = _bufferLocal.GetDI("DI_Process_gas_final_valve_state_fb") == (byte)1;
            bool bVent = _bufferLocal.GetDI("DI_Chamber_vent_valve_state_fb") == (byte)1;
            bool bDryPumpRuning = _bufferLocal.GetDI("DI_Lever1_pump_running") == (byte)1;

            // Per-tick step in either direction; from the default 50000, pumping reaches the 100
            // floor after about ten ticks.
            double deltaP = 5000;

            if (bDryPumpRuning && bPumping)
            {
                double data = _bufferLocal.GetAI("AI_Chamber_real_pressure_fb_");
                data -= deltaP;
                if (data < 100)
                    data = 100;
                // Noise of -10 to +9 is added after the floor, so the reading settles between 90
                // and 109.
                data += _rd.Next(0, 20) - 10;
                _bufferLocal.SetAI("AI_Chamber_real_pressure_fb_", (float)data);
            }

            // If pumping is also active, both blocks run in the same tick and the changes cancel
            // apart from noise.
            if ((bPurge && bProcess) || bVent)
            {
                double data = _bufferLocal.GetAI("AI_Chamber_real_pressure_fb_");
                data += deltaP;
                // Capped before noise is added, so the reading can reach 756009.
                if (data > 756000)
                    data = 756000;
                data += _rd.Next(0, 20) - 10;
                _bufferLocal.SetAI("AI_Chamber_real_pressure_fb_", (float)data);
            }

        }

        void MonitorFlowRamp()
        {
            List<Tuple<string, string>> plcAIAOPair = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>("AI_MFC1_real_flow__fb","AO_MFC1_flow_setpoint"),
                new Tuple<string, string>("AI_MFC2_real_flow_fb","AO_MFC2_flow_setpoint"),
                new Tuple<string, string>("AI_MFC3_real_flow_fb","AO_MFC3_flow_setpoint"),
                new Tuple<string, string>("AI_MFC4_real_flow_fb","AO_MFC4_flow_setpoint"),
                new Tuple<string, string>("AI_MFC5_real_flow_fb","AO_MFC5_flow_setpoint"),
            };
            foreach (var kvp in plcAIAOPair)
            {
                float flowSetPoint = 0;
                float realValue = 0;
                float readBack = 0;
                // If the feedback signal is absent, readback and setpoint stay 0 and the result is
                // noise alone.
                if (_bufferLocal.FindAI(kvp.Item1) != null)
                {
                    readBack = _bufferLocal.GetAI(kvp.Item1);
                    flowSetPoint = _bufferLocal.GetAO(kvp.Item2);
                }

                // Moves the reading toward the setpoint by at most 20 per tick: with setpoint 50
                // and reading 0 it goes 20, 40, then 50.
                if (readBack >= flowSetPoint)
                {
                    realValue = readBack - 20;
                    if (realValue < flowSetPoint)
                        realValue = flowSetPoint;
                }

                if (readBack < flowSetPoint)
                {
                    realValue = readBack + 20;
                    if (realValue > flowSetPoint)
                        realValue = flowSetPoint;
                }
                // Noise of 0 to 1 is added after clamping, so a settled reading sits just above
                // the setpoint; the next tick takes the first branch, clamps back to the setpoint
                // and adds fresh noise.
                realValue += (float)_rd.NextDouble();
                _bufferLocal.SetAI(kvp.Item1, realValue);
            }
        }

        void MonitorRf()
        {
            // The RF state feedback is updated first, so bRF below already reflects this tick's
            // DO_RF_on_off.
            _bufferLocal.SetDI("DI_RF_power_state_fb", _bufferLocal.GetDO("DO_RF_on_off"));
            _bufferLocal.SetAI("AI_match_work_mode_fb", _bufferLocal.GetAO("AO_match_work_mode_setpoint"));
            _bufferLocal.SetAI("AI_match_hold_or_preset_fb", _bufferLocal.GetAO("AO_match_hold_or_preset_setpoint"));
            _bufferLocal.SetAI("AI_match_c1_positon_fb", _bufferLocal.GetAO("AO_match_C1_position_setpoint"));
            _bufferLocal.SetAI("AI_match_c2_positon_fb", _bufferLocal.GetAO("AO_match_C2_position_setpoint"));
          
            float power = _bufferLocal.GetAO("AO_RF_power_setpoint");
            bool bRF = _bufferLocal.GetDI("DI_RF_power_state_fb") == (byte)1;
            
            // Switching RF off drops both powers to 0 at once, so the next power-on ramps up from
            // 0.
            if (!bRF)
            {
                _bufferLocal.SetAI("AI_RF_forward_power_fb", 0);
                _bufferLocal.SetAI("AI_RF_reflect_power_fb", 0);
            }
            else
            {
                // Forward power climbs 18 per tick up to 90% of the setpoint: with setpoint 100 it
                // reads 18, 36, 54, 72, then 90.
                double data = 18;
                double realForwardPower =  _bufferLocal.GetAI("AI_RF_forward_power_fb");
                realForwardPower += data;
                // Lowering the setpoint while RF is on clamps the reading down in the same tick.
                if (realForwardPower > power * 0.9)
                    realForwardPower = power * 0.9;
                _bufferLocal.SetAI("AI_RF_forward_power_fb", (float)realForwardPower);

                // Reflected power climbs 2 per tick up to 10% of the setpoint, reaching 10 after
                // five ticks at setpoint 100.
                data = 2;

                double realReflectPower = _bufferLocal.GetAI("AI_RF_reflect_power_fb");
                realReflectPower += data;
                if (realReflectPower > power * 0.1)
                    realReflectPower = power * 0.1;
                _bufferLocal.SetAI("AI_RF_reflect_power_fb", (float)realReflectPower);
            }
        }

        void MonitorDryPump()
        {
            // Start and stop buttons are rewritten every tick, so forces on them do not hold.
            _bufferLocal.SetDI("DI_Lever1_pump_start_bt", (byte)1);
            _bufferLocal.SetDI("DI_Lever1_pump_stop_bt", 0);
            _bufferLocal.SetAI("AI_Lever1_N2_pressure_fb", (float)_rd.NextDouble());
            // 80 plus Next(5), which gives 0 to 4, plus a fraction gives a flow in [80, 85).
            _bufferLocal.SetAI("AI_Lever1_pump__water_flow_fb", (float)(80 + _rd.Next(5) + _rd.NextDouble()));
            
        }
        void MonitorSensor()
        {
            // The C1 position setpoint is truncated to int before the comparisons, so 51.7 counts
            // as 51.
            int faultCode = (int)_bufferLocal.GetAO("AO_match_C1_position_setpoint");

            if (faultCode == 51)
            {
                // No monitor step writes 0 back to these alarm inputs, so once set they stay set.
                _bufferLocal.SetDI("DI_Lever1_pump_overload", (byte)1); // overload
            }
            if (faultCode == 59)
            {
                _bufferLocal.SetDI("DI_Pump_N2_pressure_alam", (byte)1);
                _bufferLocal.SetDI("DI_Pump_water_flow_alam", (byte)1);
            }
        }
      

    }


}
