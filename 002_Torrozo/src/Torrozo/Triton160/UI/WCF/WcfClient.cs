/*
 * Holds the desktop's connections to the controller: one client per service, plus an event client
 * whose callback feeds controller events into the UI event queue. After Initialize, a one-second
 * job re-registers with the event service under a per-run Guid. The registration result decides
 * whether operation requests are sent or only reported as events. Terminate stops the job and
 * unregisters with the same Guid.
 */
using System;
using System.Collections.Generic;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using Torrozo.Core.Utilities;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.UI.WCF;
using Torrozo.Core.Account;
using Torrozo.Core.WCF;
using Torrozo.Triton160.UI.Properties;

namespace Torrozo.Triton160.UI.Wcf
{
    class WcfClient : Singleton<WcfClient>
    {
        InvokeServiceClient _invoke;
        EventServiceClient _event;
        RecipeServiceClient _recipe;
        QueryDataServiceClient _query;
        AccountServiceClient _account;

        /// <summary>
        /// Generated once in Initialize; the same value is used to register and later to unregister
        /// this client.
        /// </summary>
        Guid _guid;

        PeriodicJob _runJob;
        Retry _retryConnectRT = new Retry();
        public bool IsConnectedWithRT
        {
            get { return _retryConnectRT.Result; }
        }

        public InvokeServiceClient Invoker
        {
            get { return _invoke; }
        }

        public RecipeServiceClient Recipe
        {
            get { return _recipe; }
        }

        public QueryDataServiceClient Query
        {
            get { return _query; }
        }

        public AccountServiceClient Account
        {
            get { return _account; }
        }


        public WcfClient()
        {
        }

        public void Initialize()
        {
            _invoke = new InvokeServiceClient();
            _recipe = new RecipeServiceClient();
            _query = new QueryDataServiceClient();
            _account = new AccountServiceClient();

            _event = new EventServiceClient(new EventServiceCallback());
            _event.OnEvent += EventService_OnEvent;

            _guid = Guid.NewGuid();

            // Run calls Register every second, so a failed first registration is retried on each
            // tick.
            _runJob = new PeriodicJob(1000, Run, "", true, true);

            // Register event
            Register();
        }

        void EventService_OnEvent(EventItem item)
        {
            // The event reaches screens only when the UI event pump next drains the queue.
            Singleton<Triton160UiSystem>.Instance.EV.Event(item);
        }

        public void Terminate()
        {
            _runJob.Stop();
            _event.UnRegister(_guid);
        }

        private RD_TRIG trigger = new RD_TRIG();
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Register()
        {
            // The result is stored in the Retry object, whose state selects the connecting or
            // connected message below.
            _retryConnectRT.Result = _event.Register(_guid);

            if (_retryConnectRT.IsErrored)
                Singleton<Triton160UiSystem>.Instance.EV.Event(Resources.WcfClient_Register_connecting_rt, EventLevel.Info);
            if (_retryConnectRT.IsSucceeded)
                Singleton<Triton160UiSystem>.Instance.EV.Event(Resources.WcfClient_Register_Connected_with_rt, EventLevel.Info);
        }

        public bool Run()
        {
            Register();
            return true;
        }

        public void InvokeService_DoOperation(TritonOperation operationName, params object[] args)
        {
            InvokeService_DoOperation(operationName.ToString(), args);
        }

        public void InvokeService_DoOperation(string operationName, params object[] args)
        {
            // When the last registration failed, the request is not sent but reported as an event;
            // for args 5 and "abc" the text ends in (5,abc,), and with no args in ().
            if (!_retryConnectRT.Result)
            {
                string message = "";
                if (args.Length == 0) message = "()";
                else
                {
                    message += "(";
                    foreach (var v in args) message += v + ",";
                    message += ")";
                }
                Singleton<Triton160UiSystem>.Instance.EV.Event(String.Format("未连接控制系统，无法操作{0}{1}", operationName, message), EventLevel.Info);
                return;
            }

            _invoke.DoOperation(operationName, args);
        }
    }
}
