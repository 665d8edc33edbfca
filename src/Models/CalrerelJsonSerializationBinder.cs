/*
 * Restricts which CLR types Json.NET may instantiate from the type names stored in a project file.
 * BindToType resolves only the bare type name and ignores the assembly named in the JSON. It hands
 * back the type only when IsPermittedType accepts it, and returns null otherwise. IsPermittedType
 * recurses through array elements and generic arguments, so every type in the tree must pass.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Calrerel.Stratus.Works.Revit.Models {
    /// <summary>
    /// This custom type binder is necessary to allow migration of schema version 1.0 to 1.1
    /// </summary>
    internal class CalrerelJsonSerializationBinder : SerializationBinder {
        public override Type BindToType(string assemblyName, string typeName) {
            // ignore assemblyName on purpose

            try {
                // A name that is not assembly-qualified is looked up only in the executing
                // assembly and mscorlib. A malformed name can throw, and the catch below turns
                // that into null.
                Type type = Type.GetType(typeName);
                if (type != null && IsPermittedType(type)) {
                    return type;
                }
            }
            catch (Exception) {
            }

            // default return null for when types don't exist anymore in new schema version
            return null;
        }

        private static bool IsPermittedType(Type type) {
            if (type.IsArray) {
                return IsPermittedType(type.GetElementType());
            }

            // For example, List<string> passes. Nullable<int> fails because its definition is in
            // the System namespace, not System.Collections.Generic.
            if (type.IsGenericType) {
                Type definition = type.GetGenericTypeDefinition();
                bool ownDefinition = definition.Assembly == typeof(CalrerelJsonSerializationBinder).Assembly;
                bool collectionDefinition = definition.Assembly == typeof(System.Collections.Generic.List<>).Assembly
                    && definition.Namespace == "System.Collections.Generic";
                if (!ownDefinition && !collectionDefinition) {
                    return false;
                }
                return type.GetGenericArguments().All(IsPermittedType);
            }

            return type.Assembly == typeof(CalrerelJsonSerializationBinder).Assembly
                || type.IsPrimitive
                || type.IsEnum
                || type == typeof(string)
                || type == typeof(decimal)
                || type == typeof(Guid)
                || type == typeof(DateTime);
        }
    }
}
