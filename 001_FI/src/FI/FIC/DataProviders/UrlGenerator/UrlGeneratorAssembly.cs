/*
 * Runs inside the separate plug-in AppDomain: it derives from MarshalByRefObject, so
 * UrlGeneratorManager calls it through a proxy, and it loads a plug-in assembly from raw bytes
 * there. GetUrlGeneratorByAssembly lists the IUrlGenerator types the assembly exports, and
 * GetIUrlGenerator creates one named type. Both replace any exception with the same FIError code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALRITRA.FI.UrlGenerator;


namespace FI.FIC.DataProviders.UrlGenerator
{
    public class UrlGeneratorAssembly : MarshalByRefObject
    {
        public List<UrlGenerator> GetUrlGeneratorByAssembly(byte[] rawAssembly)
        {
            var generators = new List<UrlGenerator>();
            try
            {
                // Loads the bytes into the current domain, which is the plug-in domain when this
                // is called through the proxy.
                Assembly assembly = Assembly.Load(rawAssembly);
                if (assembly != null)
                {
                    int index = 1;
                    Type[] aTypes = assembly.GetExportedTypes();
                    foreach (Type item in aTypes)
                    {
                        // Every exported type is instantiated to test it, so an exception while
                        // creating any one type fails the whole listing and no partial list is
                        // returned.
                        object o = assembly.CreateInstance(item.FullName);
                        if (o is IUrlGenerator)
                        {
                            var g = o as IUrlGenerator;
                            var u = new UrlGenerator()
                            {
                                UrlGeneratorID = g.ID.ToString(),
                                Name = g.Name,
                                Description = g.Description,
                                RunDLL = assembly.FullName,
                                FullClassName = item.FullName,
                                Version = g.Version,
                                OrderIndex = index,
                                Params = g.Parameters?.ToList() ?? new List<string>()
                            };
                            generators.Add(u);
                            index++;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw FIError.Exception(1694630166);
            }
            return generators;
        }


        public IUrlGenerator GetIUrlGenerator(byte[] rawAssembly, string typeFullName)
        {
            try
            {
                IUrlGenerator iUrlGenerator = null;
                Assembly assembly = Assembly.Load(rawAssembly);
                if (assembly != null)
                {
                    // CreateInstance yields null when the name is not found, and a type that is
                    // not an IUrlGenerator also leads to null.
                    object o = assembly.CreateInstance(typeFullName);
                    if (o is IUrlGenerator)
                    {
                        iUrlGenerator = o as IUrlGenerator;
                    }
                }
                return iUrlGenerator;
            }
            catch (Exception)
            {
                throw FIError.Exception(1694630166);
            }
        }
    }
}
