using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace Torrozo.Core.WCF
{
    /// <summary>
    /// string[] and List&lt;string&gt; share the data contract name ArrayOfstring, so the
    /// serializer refuses them together as known types. string[] stays a known type and a
    /// List&lt;string&gt; returned as object (GetData of "RecipeList") travels under a name of its
    /// own. Inside a Dictionary&lt;string, object&gt; or object[] Mono writes it as ArrayOfstring
    /// whatever the resolver says, so there it arrives as string[].
    /// </summary>
    internal class StringListResolver : DataContractResolver
    {
        private const string Name = "ListOfstring";
        private const string Namespace = "http://torrozo/wcf";

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            if (type == typeof(List<string>))
            {
                XmlDictionary dictionary = new XmlDictionary(2);
                typeName = dictionary.Add(Name);
                typeNamespace = dictionary.Add(Namespace);
                return true;
            }
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            if (typeName == Name && typeNamespace == Namespace)
                return typeof(List<string>);
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }
    }
}
