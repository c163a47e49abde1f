using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torrozo.Core.Util
{
    /// <summary>
    /// A dictionary that crosses WCF as a list of key/value pairs.
    /// </summary>
    [Serializable]
    [CollectionDataContract(ItemName = "Item", KeyName = "Key", ValueName = "Value")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SerializableDictionary()
        {
        }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
