/*
 * Starts the runtime layers in a fixed order at start-up: the IO layer (a dummy PLC in simulator
 * mode, the real PLC otherwise), then the device layer, then the PM module. Initalize picks the
 * entities and must run before Monitor. Monitor is polled until every launch step is done. A
 * launch still waiting makes it return RUN, and a failed or timed-out launch returns FAIL.
 */
using System;
using Torrozo.Core.Common;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Fsm;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.Routine;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.RT.PLC;
using Torrozo.Triton160.RT.Module;
using Torrozo.RT;

namespace Torrozo.Triton160.RT.Routine.RT
{
    public class InitRoutine : SeqenecRoutine
    {
        #region Extension Property        
        public string Module { get; set; }
        public string Name { get; set; }
        #endregion

        #region Constructor
        public InitRoutine(string module, string name)
        {
            Module = module;
            Name = name;
        }


        /// <summary>
        /// Set by Initalize; the concrete type of plcEntity depends on simulator mode at that
        /// moment.
        /// </summary>
        private Entity plcEntity = null;
        private Torrozo.Triton160.RT.Device.DeviceEntity deviceEntity = null;
        private Torrozo.Triton160.RT.Module.PMEntity pmEntity = null;

        #endregion

        #region ISubRoutine Members

        public bool Initalize()
        {
            if (SC.GetValue<bool>("System_IsSimulatorMode"))
                plcEntity = Singleton<PLCDummyEntity>.Instance;
            else
                plcEntity = Singleton<PLCEntity>.Instance;

            deviceEntity = Singleton<Torrozo.Triton160.RT.Device.DeviceEntity>.Instance;
            pmEntity = Singleton<Torrozo.Triton160.RT.Module.PMEntity>.Instance;
            
            return true;
        }

        public Result Start(params object[] objs)
        {
            Reset();
            LOG.Write(String.Format("Routine {0} {1} Start", Module, Name));
            return Result.RUN;
        }

        enum INIT
        {
            PLC,
            DEVICE,
            PM,            
        }

        /// <summary>
        /// The launches are chained: a step that has not finished throws before the later ones are
        /// reached. The device layer therefore starts only after the PLC entity is running, and the
        /// PM only after the device layer.
        /// </summary>
        public Result Monitor()
        {
            try
            {
                //IO
                LaunchMoudle<Entity>(INIT.PLC,plcEntity,"IOLayer");

                //刻蚀腔
                LaunchMoudle<Torrozo.Triton160.RT.Device.DeviceEntity>(INIT.DEVICE, deviceEntity,"DeviceLayer");

                //PM 
                LaunchMoudle<Torrozo.Triton160.RT.Module.PMEntity>(INIT.PM, pmEntity,"PM");
            }
            catch (RoutineBreakException ex)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException ex)
            {
                return Result.FAIL;
            }

            return Result.DONE;
        }


        /// <summary>
        /// Terminates the PM and PLC entities when Initalize has assigned them; the device entity
        /// is not terminated here.
        /// </summary>
        public void Abort()
        {
            if (pmEntity != null)pmEntity.Terminate();
            if (plcEntity != null)plcEntity.Terminate();
            
        }

        /// <summary>
        /// ExecuteAndWait uses Initialize as the start action, entity.Running as the completion
        /// condition and 10000 as its timeout value. When Item1 is false, the step needs no more
        /// waiting and control falls through to the next launch. Otherwise FAIL and TIMEOUT throw
        /// RoutineFaildException, with the timeout logging its own message, and any other result
        /// throws RoutineBreakException. A false Initialize is logged with the layer name.
        /// </summary>
        private void LaunchMoudle<T>(INIT id,T entity,string name)where T : Torrozo.Core.RT.Fsm.Entity
        {
            var result = ExecuteAndWait(id, () =>
                {
                    if (!entity.Initialize())
                    {
                        LOG.Error(string.Format("系统启动:{0}启动失败.", name ));
                        return false;
                    }
                    return true;
                },
                () => entity.Running
                , 10000);
            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (result.Item2 == Result.TIMEOUT)
                {
                    LOG.Error(string.Format("系统启动:{0}启动超时失败,超时时间为{1}秒", name,this.Timeout));
                    throw new RoutineFaildException();
                }
                else throw new RoutineBreakException();
            }
        }
        #endregion
    }
}
