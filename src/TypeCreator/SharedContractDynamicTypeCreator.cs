/*
 * Names the emitted class and its assembly after T using the unordered prefix, so the resolver can
 * later rebuild the type from that assembly name.
 */
using System.Reflection;
using System.Reflection.Emit;
using BrightSword.Squid.TypeCreators;
using VALNEVIK.ARLive.Dynamic.Resolver;

namespace VALNEVIK.ARLive.Dynamic.TypeCreator
{
    internal class SharedContractDynamicTypeCreator<T> : CloudSafeTypeCreator<T>
        where T : class
    {
        public override sealed string ClassName
        {
            // Always derived from T; a value passed to the setter reaches only the base property.
            get { return NameResolverExtensions.GetDynamiceTypeClassName(typeof (T)); }
            set { base.ClassName = value; }
        }

        public override string AssemblyName
        {
            get { return NameResolverExtensions.GetDynamicTypeAssemblyName(typeof (T)); }
        }
    }
}
