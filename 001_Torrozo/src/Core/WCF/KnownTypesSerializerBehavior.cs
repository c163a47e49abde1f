using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;
using Torrozo.Core.RT.Event;

namespace Torrozo.Core.WCF
{
    /// <summary>
    /// Mono ignores known types in synchronous operations, so a data contract inside object,
    /// object[] or Dictionary&lt;string, object&gt; fails to (de)serialize. This serializer
    /// behaviour hands the known types to the DataContractSerializer itself: the operation's own,
    /// every [DataContract] type of this assembly, and the collections the services return as
    /// object (List&lt;string&gt; through StringListResolver, the alarm list PM.Alarm). An object[] parameter is
    /// serialized as object: Mono fails to write a string[] passed as params object[] (the UI's
    /// leak-check arguments) under the declared type object[], but writes it as object.
    /// </summary>
    internal class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private static readonly Lazy<Type[]> _sharedTypes = new Lazy<Type[]>(() =>
            typeof(KnownTypesSerializerBehavior).Assembly.GetTypes()
                .Where(t => !t.IsGenericTypeDefinition && t.IsDefined(typeof(DataContractAttribute), false))
                .Concat(new[] { typeof(string[]), typeof(int[]), typeof(object[]), typeof(Dictionary<string, object>), typeof(List<EventItem>) })
                .ToArray());

        private KnownTypesSerializerBehavior(OperationDescription operation)
            : base(operation)
        {
        }

        /// <summary>
        /// Replaces the serializer behaviour of every operation of endpoint; called before the
        /// host or the channel opens.
        /// </summary>
        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            XmlDictionary dictionary = new XmlDictionary(2);
            return CreateSerializer(type, dictionary.Add(name), dictionary.Add(ns), knownTypes);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type == typeof(object[]) ? typeof(object) : type, name, ns, knownTypes.Concat(_sharedTypes.Value).Distinct(),
                MaxItemsInObjectGraph, IgnoreExtensionDataObject, false, DataContractSurrogate, new StringListResolver());
        }
    }
}
