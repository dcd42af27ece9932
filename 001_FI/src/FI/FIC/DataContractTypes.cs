using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zenlanix.ServiceModel;

namespace FI.FIC
{
    /// <summary>
    /// Makes the FIC transfer objects known to the service serializer. Type names read from a
    /// request or response are resolved by full name; types outside mscorlib are found only when
    /// registered, so every DataTransferObject2 type of the FIC contracts and of this assembly is
    /// registered, with its array type.
    /// </summary>
    public static class DataContractTypes
    {
        private static readonly object _Sync = new object();
        private static bool _Registered = false;

        /// <summary>
        /// Safe to call more than once and from several threads; the types are registered once.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            lock (_Sync)
            {
                if (_Registered)
                    return;
                Assembly[] assemblies = new Assembly[]
                {
                    typeof(FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes).Assembly,
                    typeof(DataContractTypes).Assembly,
                };
                List<Type> types = new List<Type>();
                foreach (Type t in assemblies.SelectMany(GetLoadableTypes))
                {
                    if (t.IsPublic && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(DataTransferObject2).IsAssignableFrom(t))
                    {
                        types.Add(t);
                        types.Add(t.MakeArrayType());
                    }
                }
                DataTransferObject2.RegisterKnownTypes(types);
                _Registered = true;
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
