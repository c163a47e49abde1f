using System.Collections.Generic;
using System.Linq;
using Torrozo.Common.Util;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.Module;

namespace Torrozo.RT.FactoryAutomation
{
    /// <summary>
    /// The bridge to the factory host. When System_EnableFa is set it creates and enables the
    /// host connection, forwards the equipment's events to it and answers its status requests and
    /// remote commands, which reach PM as the operator's operations do. The host's control and
    /// communication states are published as System.ControlStatus and System.CommunicationStatus
    /// (empty without a host).
    /// </summary>
    public class FaManager : IHostCallback
    {
        private IFaHost _host;

        public string FaControlState
        {
            get { return _host == null ? string.Empty : _host.FaControlState; }
        }

        public string FaCommunicationState
        {
            get { return _host == null ? string.Empty : _host.FaCommunicationState; }
        }

        public void Initialize()
        {
            DATA.Subscribe("System.ControlStatus", () => FaControlState);
            DATA.Subscribe("System.CommunicationStatus", () => FaCommunicationState);

            if (!SC.GetValue<bool>("System_EnableFa"))
                return;

            _host = new FaHostStandIn();
            _host.Initialize(this, PathManager.GetCfgDir() + "FaModel.xml");
            _host.Enable();
        }

        public void Terminate()
        {
            if (_host != null)
                _host.Terminate();
        }

        public void NotifyEvent(string eventName, Dictionary<string, string> dvid)
        {
            if (_host != null)
                _host.NotifyEvent(eventName, dvid);
        }

        #region IHostCallback

        public string GetSvidValue(string svName)
        {
            object value = DATA.Poll(svName);
            return value == null ? string.Empty : value.ToString();
        }

        public List<string> GetListSvidValue(string svName)
        {
            var values = DATA.Poll(svName) as IEnumerable<string>;
            return values == null ? new List<string>() : values.ToList();
        }

        /// <summary>
        /// A start needs the lot and the recipe, which only RunRecipe carries.
        /// </summary>
        public bool Start(out string reason)
        {
            reason = "Start is not supported, use RunRecipe with the lot and the recipe";
            return false;
        }

        public bool Pause(out string reason)
        {
            return Post(PMEntity.MSG.RecipePause, out reason);
        }

        public bool Resume(out string reason)
        {
            return Post(PMEntity.MSG.RecipeResume, out reason);
        }

        public bool Abort(out string reason)
        {
            return Post(PMEntity.MSG.RciepeAbort, out reason);
        }

        /// <summary>
        /// Runs as the operator's RunRecipe, which loads and checks the recipe; its second
        /// argument becomes the run's lot.
        /// </summary>
        public bool RunRecipe(string lotId, string recipeName, out string reason)
        {
            reason = string.Empty;
            if (OP.DoOperation(TritonOperation.RunRecipe.ToString(), recipeName, lotId))
                return true;
            reason = string.Format("Recipe {0} can not run for lot {1}", recipeName, lotId);
            return false;
        }

        #endregion

        private bool Post(PMEntity.MSG msg, out string reason)
        {
            PMEntity pm = Singleton<PMEntity>.Instance;
            if (!pm.Check((int)msg, out reason))
                return false;
            pm.PostMsg(msg);
            return true;
        }
    }
}
