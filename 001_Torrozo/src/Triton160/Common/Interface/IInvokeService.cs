using System.ServiceModel;

namespace Torrozo.Triton160.Common.Interface
{
    /// <summary>
    /// Runs an operation of RT by name (a TritonOperation name, or another subscribed operation)
    /// with its arguments.
    /// </summary>
    [ServiceContract]
    public interface IInvokeService
    {
        [OperationContract]
        void DoOperation(string operationName, params object[] args);
    }
}
