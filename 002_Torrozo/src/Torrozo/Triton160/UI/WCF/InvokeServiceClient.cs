/*
 * Forwards named operation requests to the controller's invoke service through the wrapper's
 * Invoke.
 */
using System;
using Torrozo.Core.WCF;
using Torrozo.Triton160.Common.Interface;

namespace Torrozo.Triton160.UI.Wcf
{
      public class InvokeServiceClient : ServiceClientWrapper<IInvokeService>, IInvokeService
      {
            public InvokeServiceClient()
                  : base("Client_IInvokeService", "InvokeService")
            {

            }

            #region IInvokeService Members
            public void DoOperation(string operationName, params Object[] args)
            {
                  Invoke(svc =>
                  {
                        // The params array is passed on as one array, so the service receives
                        // exactly the arguments the caller gave.
                        svc.DoOperation(operationName, args);
                  });
            }
            #endregion
      }
}
