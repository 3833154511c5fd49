/*
 * Exposes a handler for the AppDomain AssemblyResolve event that passes the requested assembly
 * name to ResolveAssembly, with ARLiveDynamicType<> as the open generic type to close.
 */
using System;
using System.Reflection;
using VALNEVIK.ARLive.Dynamic.TypeCreator;

namespace VALNEVIK.ARLive.Dynamic.Resolver
{
    public class DynamicAssemblyResolver
    {
        public ResolveEventHandler ResolveEventHandler
        {
            get { return this.CurrentDomainOnAssemblyResolve; }
        }

        private Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return args.Name.ResolveAssembly(typeof (ARLiveDynamicType<>));
        }
    }
}
