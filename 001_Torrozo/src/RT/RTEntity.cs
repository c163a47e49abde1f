/*
 * Routes named operator commands for the Triton160 module to the process-module and device state
 * machines, and forwards event-manager events onward. Initialize starts the route manager,
 * subscribes Invoke under every TritonOperation name and attaches the alarm and fire-event
 * handlers. After that, each command reaching Invoke is logged, parsed case-insensitively into a
 * TritonOperation, checked against the auto-mode restriction list and then dispatched. Most
 * dispatches go through the checked PostMsg overload, which asks the target entity to Check the
 * message before posting it. A rejected command is therefore reported with its reason and returns
 * false instead of being queued.
 */
using System;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Fsm;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Torrozo.Triton160.RT.Device;
using Torrozo.RT.Module;
using Torrozo.RT.Properties;
using Torrozo.Triton160.RT.Module;
using Torrozo.Triton160.Common;
using Torrozo.RT.FactoryAutomation;
using System.Collections.Generic;
using Torrozo.Core.RT.RecipeCenter;

namespace Torrozo.RT
{
    /// <summary>
    /// Process-wide singleton; operations only become reachable through Invoke after Initialize has
    /// subscribed them.
    /// </summary>
    public class RTEntity : Singleton<RTEntity>
    {
        /// <summary>
        /// Null until Initialize runs; Terminate tests it, so calling Terminate without Initialize
        /// does nothing.
        /// </summary>
        RouteManager _routeManager = null;

        public RTEntity()
        {
        }

        #region IEntity接口方法
        /// <summary>
        /// The route manager starts first, then every operation name is subscribed, then the event
        /// handlers are attached; the method returns true whenever it finishes, so failures reach
        /// the caller only as exceptions.
        /// </summary>
        public bool Initialize()
        {
            _routeManager = Singleton<RouteManager>.Instance;
            _routeManager.Initialize();

            RegisterMethod();
            // Alarm events become state-machine messages for PMEntity, while every fired event is
            // forwarded to the factory-automation manager by its event enum and data id.
            Singleton<EventManager>.Instance.OnAlarmEvent += new Action<EventItem>(Instance_OnAlarmEvent);
            Singleton<EventManager>.Instance.FireEvent += new Action<EventItem>(InstanceOnOnEvent);
            TestSuit();
            return true;
        }

        private void InstanceOnOnEvent(EventItem obj)
        {
            Singleton<FaManager>.Instance.NotifyEvent(obj.EventEnum, obj.dvid);
        }

        /// <summary>
        /// Maps the event level to a state-machine message: Warning gives WARNING, Alarm gives
        /// ALARM, and any other level leaves NONE, which is still posted.
        /// </summary>
        void Instance_OnAlarmEvent(EventItem obj)
        {
            FSM_MSG fm = FSM_MSG.NONE;
            if (obj.Level == EventLevel.Warning)
            {
                fm = FSM_MSG.WARNING;
            }
            else if (obj.Level == EventLevel.Alarm)
            {
                fm = FSM_MSG.ALARM;
            }
            // Without an out argument this resolves to the unchecked PostMsg overload, so the
            // message is queued on PMEntity with no Check call; the event id and description
            // travel as message arguments.
            PostMsg<PMEntity, FSM_MSG>(fm, obj.Id, obj.Description);
        }

        /// <summary>
        /// 将内部主要操作进行标记
        /// </summary>
        private void RegisterMethod()
        {
            // Each enum name becomes a subscription key, so a new TritonOperation member becomes
            // callable through OP without further registration here.
            foreach (string operation in System.Enum.GetNames(typeof(TritonOperation)))
                OP.Subscribe(operation, Invoke);
        }

        public void Terminate()
        {
            if (_routeManager != null)
            {
                _routeManager.Terminate();
            }
        }
        #endregion

        #region 数据操作

        /// <summary>
        /// 操作调用方法
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool Invoke(string cmd, params Object[] args)
        {
            // Returns false for an unknown name, an auto-mode restriction, a failed Check, a bad
            // recipe or any exception during dispatch; otherwise true.
            bool res = true;
            string reason = "";



            // Builds a printable argument list for the operation log: no args gives "()", and args
            // {"Valve1", null, 3} give "(Valve1, NULL, 3)" once the trailing ", " is trimmed.
            string para = "";
            if (args.Length == 0)
                para = "()";
            else
            {
                para += "(";
                foreach (object arg in args)
                {
                    if (arg == null)
                    {
                        para += "NULL, ";
                    }
                    else
                    {
                        para += arg.ToString();
                        para += ", ";
                    }
                }
                if (para.Length > 2)
                    para = para.Remove(para.Length - 2, 2);
                para += ")";
            }
            // ReSet is not logged here, so clearing alarms does not add an operation message.
            if (cmd != TritonOperation.ReSet.ToString())
                EV.PostMessage(ModuleName.Triton160.ToString(), EventEnum.DefaultOP,
                    string.Format(Resources.RTEntity_Invoke_Operation01, cmd, para));

            TritonOperation op;
            // Parsing ignores case, so "pumpdown" maps to PumpDown; a name matching no member is
            // reported and rejected before any dispatch.
            if (!Enum.TryParse(cmd, true, out op))
            {
                EV.PostMessage(ModuleName.Triton160.ToString(), EventEnum.DefaultOP,
                    string.Format(Resources.RTEntity_Invoke_UndefinedOperation0, cmd));
                return false;
            }

            try
            {
                // In auto mode the listed manual operations are refused with a DefaultOPFA
                // message; operations not in the list, such as the mode switches, Abort and recipe
                // control, pass through.
                var isAuto = Singleton<PMEntity>.Instance.IsAutoMode;
                var checkReason = string.Empty;
                //自动模式下限制以下操作
                if (isAuto)
                {
                    List<TritonOperation> restrictSet = new List<TritonOperation> {
                        TritonOperation.DeviceCmd,
                        TritonOperation.GasFlow,
                        TritonOperation.LeakCheck,
                        TritonOperation.PumpDown,
                        TritonOperation.CyclePurge,
                        TritonOperation.RfPower,
                        TritonOperation.StopGasFlow,
                        TritonOperation.StopPumpDown,
                        TritonOperation.Vent
                    };

                    checkReason = string.Format("System in auto mode, can not do {0}", op.ToString());
                    if (restrictSet.Contains(op))
                    {
                        EV.PostMessage(ModuleName.Triton160.ToString(), EventEnum.DefaultOPFA,
                            checkReason);
                        return false;
                    }
                }
                switch (op)
                {
                    case TritonOperation.DeviceCmd:
                        // Expects at least a device path and a command name; the remaining args
                        // are converted to strings, so {"Valve1", "Open", 5} calls
                        // DEVICE.Do("Valve1.Open", 0, true, "5"). Fewer than two args, or a null
                        // extra arg, throws and is caught below, giving false.
                        string path = (string)args[0];
                        string controlCmd = (string)args[1];
                        object[] p = new object[args.Length - 2];
                        for (int i = 2; i < args.Length; i++)
                            p[i - 2] = args[i].ToString();
                        DeviceCmd(path, controlCmd, p);
                        break;
                    case TritonOperation.PumpDown:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.PumpDown, out reason);
                        break;
                    case TritonOperation.StopPumpDown:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.StopPumpDown, out reason);
                        break;
                    case TritonOperation.GasFlow:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.GasFlow, out reason, args);
                        break;
                    case TritonOperation.StopGasFlow:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.StopGasFlow, out reason);
                        break;
                    case TritonOperation.RfPower:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.RfPower, out reason, args);
                        break;
                    case TritonOperation.Vent:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.Vent, out reason);
                        break;
                    case TritonOperation.CyclePurge:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.CyclePurge, out reason);
                        break;
                    case TritonOperation.SetManualMode:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.SetManualMode, out reason);
                        break;
                    case TritonOperation.SetAutoMode:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.SetAutoMode, out reason);
                        break;
                    case TritonOperation.Abort:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.Abort, out reason);
                        break;
                    case TritonOperation.SCCommand:
                        SC.SetItemValue((string)args[0], args[1]);
                        // Changing System_Language also switches the UI resources: a stored value
                        // of 2 selects zh-CN, and any other value selects en-US.
                        if ((string)args[0] == "System_Language")
                        {
                            RtApplication.UpdateCultureResource((int)SC.GetItemValue("System_Language") == 2 ? "zh-CN" : "en-US");
                        }
                        break;
                    case TritonOperation.RunRecipe:
                        {
                            string name = (string)args[0];
                            string mode = (string)args[1];
                            // The recipe is loaded and then validated, and only a non-empty, valid
                            // recipe is posted; name, full content and mode go together as the
                            // message arguments.
                            var content = Singleton<RecipeFileManager>.Instance.LoadRecipe(ModuleName.Triton160.ToString(), name, true);
                            if (string.IsNullOrEmpty(content))
                            {
                                EV.PostMessage(ModuleName.Triton160.ToString(), EventEnum.DefaultWarning, ModuleName.Triton160.ToString(), string.Format(Resources.RTEntity_Invoke_ErrorDuringReadRecipeFile0, name));
                                return false;
                            }
                            List<string> ret;
                            if (!Singleton<RecipeFileManager>.Instance.CheckRecipe(ModuleName.Triton160.ToString(), content, out ret))
                            {
                                EV.PostMessage(ModuleName.Triton160.ToString(), EventEnum.DefaultWarning, ModuleName.Triton160.ToString(), string.Format(Resources.RTEntity_Invoke_RecipeFileContentNotValid0, name));
                                var reasons = "";
                                // Validation messages are concatenated without separators into the
                                // alarm dialog's detail text.
                                foreach (string s in ret) reasons += s;
                                EV.PostPopDialogMessage(EventLevel.Alarm, string.Format(Resources.RTEntity_Invoke_RecipeFileNotValid0, name), reasons);
                                return false;
                            }
                            res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.RunRecipe, out reason, new object[] { name, content, mode });
                        }
                        break;
                    case TritonOperation.SkipStep:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.RecipeSkipStep, out reason);
                        break;
                    case TritonOperation.RecipeAbort:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.RciepeAbort, out reason);
                        break;
                    case TritonOperation.LeakCheck:
                        res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.LeakCheck, out reason, args);
                        break;
                    case TritonOperation.LeakCheckResultDelete:
                        Singleton<LeakCheckResultManager>.Instance.Delete(args[0].ToString());
                        break;
                    case TritonOperation.ReSet:
                        {
                            EV.ClearAlarmEvent();
                            res = PostMsg<PMEntity, PMEntity.MSG>(PMEntity.MSG.Reset, out reason);
                            // Alarms are cleared and both entities receive a reset, but res is
                            // overwritten here, so only the DeviceEntity check decides the return
                            // value.
                            res = PostMsg<DeviceEntity, DeviceEntity.MSG>(DeviceEntity.MSG.ResetAlarm, out reason);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Cast, index and null errors caused by malformed args in any case land here; they
                // are logged with the command name and turn into a false result.
                LOG.Error(string.Format(Resources.RTEntity_Invoke_Invoke0Exception, cmd), ex);
                res = false;
            }

            if (!res)
            {
                return false;
            }

            return true;
        }

        private void PostMsg<TEntity, TMsg>(TMsg msg, params object[] objs) where TEntity : class, IEntity, new()
    where TMsg : struct
        {
            Singleton<TEntity>.Instance.PostMsg<TMsg>(msg, objs);
        }

        /// <summary>
        /// Checked dispatch: the enum value is converted to int for the entity's Check; on
        /// rejection the reason is posted as a DefaultOPFA message and nothing is queued.
        /// </summary>
        private bool PostMsg<TEntity, TMsg>(TMsg msg, out string reason, params object[] objs) where TEntity : class, IEntity, new()
                                                                                                     where TMsg : struct
        {
            if (!Singleton<TEntity>.Instance.Check(Convert.ToInt32(msg), out reason, objs))
            {
                EV.PostMessage(ModuleName.Triton160.ToString(), EventEnum.DefaultOPFA, reason);
                return false;
            }

            Singleton<TEntity>.Instance.PostMsg<TMsg>(msg, objs);
            return true;
        }

        private void DeviceCmd(string name, string cmd, params object[] args)
        {
            // Device operations are addressed by joining the device name and the command with a
            // dot.
            DEVICE.Do(string.Format("{0}.{1}", name, cmd), 0, true, args);
        }

        private void TestSuit()
        {
        }
        #endregion

    }
}
