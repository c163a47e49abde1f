using System.ServiceModel;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Triton160.Common.Interface;

namespace Torrozo.Triton160.RT.WCF
{
    /// <summary>
    /// Runs the UI's operations through OP, where RTEntity subscribes every TritonOperation.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class InvokeService : IInvokeService
    {
        public void DoOperation(string operationName, params object[] args)
        {
            OP.DoOperation(operationName, args);
        }
    }
}
