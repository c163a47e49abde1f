/*
 * Defines the string names of the simulated IO channels, grouped as digital inputs, digital
 * outputs, analog outputs and analog inputs, and each constant's value is identical to its
 * identifier. The names are the keys that SimulatorBuffer's Find, Set and Get methods compare with
 * Item3 of the map tuples passed to its Initialize. A name reaches an array slot only if a map
 * holds an entry with exactly this text.
 */
namespace Torrozo.Triton160.RT.Simulator
{
    /// <summary>
    /// Holds only public const strings and no state. C# copies const values into each referencing
    /// assembly at compile time, so changing a value here needs callers in other assemblies
    /// rebuilt, and the map tuples must carry the same text. Renaming only the identifier leaves
    /// the matched string unchanged.
    /// </summary>
    public class IoNameTriton160
    {

        /// <summary>
        /// DI Module1 -IO Allocation TR_HW_EM-4WSFC-10 2022-03-26 (7").xlsx
        /// </summary>
        public const string DI_EMG_stop_botton = "DI_EMG_stop_botton";
        /// <summary>
        /// 37 DI names run from the line above through the Buzzer feedback. SimulatorBuffer stores
        /// a DI as a byte, 1 for true and 0 for false. A name listed in DiForce's ForceValues has
        /// its forced value stored instead of the written one.
        /// </summary>
        public const string DI_EMO_relay = "DI_EMO_relay";
        public const string DI_Main_conctactor = "DI_Main_conctactor";
        public const string DI_Booster_Alarm = "DI_Booster_Alarm";
        public const string DI_Booster_Running = "DI_Booster_Running";
        public const string DI_Syetem_reset_button = "DI_Syetem_reset_button";
        public const string DI_Lever1_pump_temp_warnning = "DI_Lever1_pump_temp_warnning";
        public const string DI_Lever1_pump_temp_alarm = "DI_Lever1_pump_temp_alarm";
        public const string DI_RF_hardware_interlock = "DI_RF_hardware_interlock";
        public const string DI_Chamber_door_sw = "DI_Chamber_door_sw";
        public const string DI_back_panle_door_sw = "DI_back_panle_door_sw";
        public const string DI_pump_door_sw = "DI_pump_door_sw";
        public const string DI_RF_power_state_fb = "DI_RF_power_state_fb";
        /// <summary>
        /// Matching is an exact, case-sensitive string comparison. The doubled underscore here, and
        /// trailing underscores in names such as DI_Booster_pump_power_on_ or DI_RF_over_temp_, are
        /// part of the key and must appear in the map the same way.
        /// </summary>
        public const string DI_N2_in__range = "DI_N2_in__range";
        public const string DI_Water_flow_in_range = "DI_Water_flow_in_range";
        public const string DI_Water_flow_over_range = "DI_Water_flow_over_range";
        public const string DI_Lever1_pump_running = "DI_Lever1_pump_running";
        public const string DI_Booster_pump_power_on_ = "DI_Booster_pump_power_on_";
        public const string DI_Lever1_pump_stop_bt = "DI_Lever1_pump_stop_bt";
        public const string DI_Lever1_pump_overload = "DI_Lever1_pump_overload";
        public const string DI_RF_over_temp_ = "DI_RF_over_temp_";
        public const string DI_Lever1_pump_start_bt = "DI_Lever1_pump_start_bt";
        public const string DI_Pump_N2_pressure_alam = "DI_Pump_N2_pressure_alam";
        public const string DI_Pump_water_flow_alam = "DI_Pump_water_flow_alam";
        public const string DI_Process_gas_final_valve_state_fb = "DI_Process_gas_final_valve_state_fb";
        public const string DI_Pumping_valve_state_fb = "DI_Pumping_valve_state_fb";
        public const string DI_Chamber_vent_valve_state_fb = "DI_Chamber_vent_valve_state_fb";
        /// <summary>
        /// SimulatorBuffer.SetDI(diName, doName) copies a DO slot's current byte into a DI slot.
        /// For example, a DO byte of 1 for doName becomes a DI byte of 1 for diName, unless that DI
        /// is forced.
        /// </summary>
        public const string DI_MFC1_valve_state_fb = "DI_MFC1_valve_state_fb";
        public const string DI_MFC2_valve_state_fb = "DI_MFC2_valve_state_fb";
        public const string DI_MFC3_valve_state_fb = "DI_MFC3_valve_state_fb";
        public const string DI_MFC4_valve_state_fb = "DI_MFC4_valve_state_fb";
        public const string DI_MFC5_valve_state_fb = "DI_MFC5_valve_state_fb";
        public const string DI_Chamber_purge_valve_state_fb = "DI_Chamber_purge_valve_state_fb";
        public const string DI_Yellow_light_fb = "DI_Yellow_light_fb";
        public const string DI_Green_light_fb = "DI_Green_light_fb";
        public const string DI_Red_light_fb = "DI_Red_light_fb";
        public const string DI_Buzzer_fb = "DI_Buzzer_fb";

        /// <summary>
        ///  DO Map
        /// </summary>
        public const string DO_N2_pressure_alarm = "DO_N2_pressure_alarm";
        /// <summary>
        /// 17 DO names. GetDO returns the byte at the mapped slot, and 0 when the name has no map
        /// entry, so a misspelled name reads as an off output instead of failing.
        /// </summary>
        public const string DO_Pump_water_flow_alarm_ = "DO_Pump_water_flow_alarm_";
        public const string DO_RF_on_off = "DO_RF_on_off";
        public const string DO_reset_signal = "DO_reset_signal";
        public const string DO_MFC1_valve__ = "DO_MFC1_valve__";
        public const string DO_MFC2_valve = "DO_MFC2_valve";
        public const string DO_MFC3_valve = "DO_MFC3_valve";
        public const string DO_MFC4_valve = "DO_MFC4_valve";
        public const string DO_MFC5_valve = "DO_MFC5_valve";
        public const string DO_Chamber_purge_valve = "DO_Chamber_purge_valve";
        public const string DO_Yellow_light = "DO_Yellow_light";
        public const string DO_Green_light = "DO_Green_light";
        public const string DO_Red_light = "DO_Red_light";
        public const string DO_Buzzer = "DO_Buzzer";
        public const string DO_Process_gas_final_valve = "DO_Process_gas_final_valve";
        public const string DO_Pumping_valve_ = "DO_Pumping_valve_";
        public const string DO_Chamber_vent_valve = "DO_Chamber_vent_valve";

        /// <summary>
        /// AO Map
        /// </summary>
        public const string AO_match_C1_position_setpoint = "AO_match_C1_position_setpoint";
        /// <summary>
        /// 29 AO names, read by GetAO as floats from the output image that SimulatorBuffer.Write
        /// fills. An unmapped name gives 0f.
        /// </summary>
        public const string AO_match_C2_position_setpoint = "AO_match_C2_position_setpoint";
        public const string AO_match_work_mode_setpoint = "AO_match_work_mode_setpoint";
        public const string AO_match_hold_or_preset_setpoint = "AO_match_hold_or_preset_setpoint";//hold or preset cmd to set preset mode or hold mode
        public const string AO_RF_work_mode_set = "AO_RF_work_mode_set";//RF work mode: CW, pulse mode
        public const string AO_RF_power_setpoint = "AO_RF_power_setpoint";
        public const string AO_RF_Pulsing_Frequency_setpoint = "AO_RF_Pulsing_Frequency_setpoint";
        public const string AO_RF_Pulsing_duty_cycle_setpoint = "AO_RF_Pulsing_duty_cycle_setpoint";
        public const string AO_MFC1_flow_setpoint = "AO_MFC1_flow_setpoint";
        public const string AO_MFC2_flow_setpoint = "AO_MFC2_flow_setpoint";
        public const string AO_MFC3_flow_setpoint = "AO_MFC3_flow_setpoint";
        public const string AO_MFC4_flow_setpoint = "AO_MFC4_flow_setpoint";
        public const string AO_MFC5_flow_setpoint = "AO_MFC5_flow_setpoint";
        public const string AO_Throttle_valve_work_mode = "AO_Throttle_valve_work_mode";
        public const string AO_Throttle_valve_pressure_setpoint = "AO_Throttle_valve_pressure_setpoint";
        public const string AO_Throttle_valve_position_setpoint = "AO_Throttle_valve_position_setpoint";
        public const string AO_heartbeat = "AO_heartbeat";
        /// <summary>
        /// These range names belong to the AO group, so the simulator reads them from the output
        /// image like the setpoints and does not set them through SetAI.
        /// </summary>
        public const string AO_MFC1_actual_range = "AO_MFC1_actual_range";
        public const string AO_MFC2_actual_range = "AO_MFC2_actual_range";
        public const string AO_MFC3_actual_range = "AO_MFC3_actual_range";
        public const string AO_MFC4_actual_range = "AO_MFC4_actual_range";
        public const string AO_MFC5_actual_range = "AO_MFC5_actual_range";
        public const string AO_booster_pressure_control_enable = "AO_booster_pressure_control_enable";
        public const string AO_booster_pressure_control_setpoint = "AO_booster_pressure_control_setpoint";
        public const string AO_RF_match_coefficient = "AO_RF_match_coefficient";
        public const string AO_N2_pressure_alarm_setpoint_Min_ = "AO_N2_pressure_alarm_setpoint_Min_";
        public const string AO_N2_pressure_alarm_setpoint_Max_ = "AO_N2_pressure_alarm_setpoint_Max_";
        public const string AO_Water_flow_alarm_setpoint_Min_ = "AO_Water_flow_alarm_setpoint_Min_";
        public const string AO_Water_flow_alarm_setpoint_Max_ = "AO_Water_flow_alarm_setpoint_Max_";

        /// <summary>
        /// AI MAP
        /// </summary>
        public const string AI_Chamber_real_pressure_fb_ = "AI_Chamber_real_pressure_fb_";
        /// <summary>
        /// 24 AI names. SetAI stores a float at the mapped slot, or the AiForce value when the name
        /// is forced. GetAI returns 0f for a name missing from the map, which cannot be told apart
        /// from a stored 0.
        /// </summary>
        public const string AI_MFC1_real_flow__fb = "AI_MFC1_real_flow__fb";
        public const string AI_MFC2_real_flow_fb = "AI_MFC2_real_flow_fb";
        public const string AI_MFC3_real_flow_fb = "AI_MFC3_real_flow_fb";
        public const string AI_MFC4_real_flow_fb = "AI_MFC4_real_flow_fb";
        public const string AI_MFC5_real_flow_fb = "AI_MFC5_real_flow_fb";
        public const string AI_RF_forward_power_fb = "AI_RF_forward_power_fb";
        public const string AI_RF_reflect_power_fb = "AI_RF_reflect_power_fb";
        public const string AI_Thorttle_valve_real_position_fb = "AI_Thorttle_valve_real_position_fb";
        public const string AI_Thorttle_valve_real_pressure_fb = "AI_Thorttle_valve_real_pressure_fb";
        public const string AI_thorttle_valve_state = "AI_thorttle_valve_state";
        public const string AI_heartbeat_fb = "AI_heartbeat_fb";
        public const string AI_match_c1_positon_fb = "AI_match_c1_positon_fb";
        public const string AI_match_c2_positon_fb = "AI_match_c2_positon_fb";
        public const string AI_match_work_mode_fb = "AI_match_work_mode_fb";
        public const string AI_match_hold_or_preset_fb = "AI_match_hold_or_preset_fb";
        public const string AI_Lever1_pump__water_flow_fb = "AI_Lever1_pump__water_flow_fb";
        public const string AI_Lever1_N2_pressure_fb = "AI_Lever1_N2_pressure_fb";
        /// <summary>
        /// These time-part names are ordinary AI channels. Nothing in the buffer limits their
        /// values, so GetAI returns whatever float SetAI stored.
        /// </summary>
        public const string AI_Second = "AI_Second";
        public const string AI_Minute = "AI_Minute";
        public const string AI_Time = "AI_Time";
        public const string AI_Day = "AI_Day";
        public const string AI_Month = "AI_Month";
        public const string AI_Year = "AI_Year";
    }
}
