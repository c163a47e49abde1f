using System;
using System.Collections.Generic;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.RT.OperationCenter
{
    /// <summary>
    /// The operations the program offers, each a handler registered under its name.
    /// </summary>
    public class OperationManager
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Func<string, object[], bool>> _handlers = new Dictionary<string, Func<string, object[], bool>>();

        /// <summary>
        /// Nothing to load: the entities subscribe their operations as they start.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// A later handler for the same name replaces the earlier one.
        /// </summary>
        public void Subscribe(string operation, Func<string, object[], bool> handler)
        {
            lock (_lock)
            {
                _handlers[operation] = handler;
            }
        }

        /// <summary>
        /// Runs the handler of operation with its name and args; false (and a log line) when
        /// no handler has that name, otherwise the handler's answer.
        /// </summary>
        public bool DoOperation(string operation, object[] args)
        {
            Func<string, object[], bool> handler;
            lock (_lock)
            {
                _handlers.TryGetValue(operation, out handler);
            }
            if (handler == null)
            {
                LOG.Error("No operation " + operation);
                return false;
            }
            return handler(operation, args);
        }
    }
}
