using System;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.OperationCenter
{
    /// <summary>
    /// Operations by name, e.g. the UI's calls through the invoke service.
    /// </summary>
    public static class OP
    {
        public static void Subscribe(string operation, Func<string, object[], bool> handler)
        {
            Singleton<OperationManager>.Instance.Subscribe(operation, handler);
        }

        public static bool DoOperation(string operation, params object[] args)
        {
            return Singleton<OperationManager>.Instance.DoOperation(operation, args);
        }
    }
}
