/*
 * Encodes a contract type into the class and assembly names of its dynamic counterpart, and
 * decodes such names later to build that type on demand. A class name is a prefix followed by the
 * type's full name. An assembly name also adds a five-underscore separator and the contract
 * assembly's simple name. ResolveAssembly passes on only names with a known prefix;
 * ResolveAssemblyType then unpacks the name, finds the already loaded contract assembly, closes
 * the given open generic type over the contract type and calls its static NewInstance or
 * NewOrderedInstance. Both methods take the same static lock, which a thread can re-enter, so the
 * nested call does not block.
 */
using System;
using System.Linq;
using System.Reflection;

namespace VALNEVIK.ARLive.Dynamic.Resolver
{
    public static class NameResolverExtensions
    {
        /// <summary>
        /// Shared by both resolution methods so that only one thread at a time unpacks a name and
        /// creates a dynamic type.
        /// </summary>
        static object thisLock = new object();

        const string TypeAndAssemblyNameSeparator = "_____";
        const string DynamicTypeNamePrefix = "Dynamic.SharedContract.";
        const string OrderedDynamicTypeNamePrefix = "Dynamic.OrderedSharedContract.";

        public static string GetDynamiceTypeClassName(Type t)
        {
            return string.Format("{0}{1}", DynamicTypeNamePrefix, t.FullName);
        }

        public static string GetDynamicTypeAssemblyName(Type t)
        {
            var huxleyAssemblyName = t.Assembly.FullName.Split(',')[0];
            return Pack(DynamicTypeNamePrefix, t.FullName, huxleyAssemblyName);
        }

        public static string GetOrderedDynamicTypeClassName(Type t)
        {
            return string.Format("{0}{1}", OrderedDynamicTypeNamePrefix, t.FullName);
        }

        public static string GetOrderedDynamicTypeAssemblyName(Type t)
        {
            var huxleyAssemblyName = t.Assembly.FullName.Split(',')[0];
            return Pack(OrderedDynamicTypeNamePrefix, t.FullName, huxleyAssemblyName);
        }

        /// <summary>
        /// Example: the type Foo.Bar from assembly Contracts, with the unordered prefix, packs to
        /// "Dynamic.SharedContract.Foo.Bar_____Contracts".
        /// </summary>
        static string Pack(string prefix, string typeName, string huxleyAssemblyName)
        {
            return string.Format("{0}{1}{2}{3}", prefix, typeName, TypeAndAssemblyNameSeparator, huxleyAssemblyName);
        }

        static void Unpack(this string _this, out string typeName, out string huxleyAssemblyName)
        {
            // Neither prefix starts with the other, so testing for the ordered one tells which
            // length to strip. Stripping the wrong length would corrupt the type name.
            var prefixLength = _this.StartsWith(OrderedDynamicTypeNamePrefix)
                ? OrderedDynamicTypeNamePrefix.Length
                : DynamicTypeNamePrefix.Length;
            // Splits on the whole separator string rather than on single underscores, so
            // underscores inside the type name survive; a name without the separator yields one
            // part, and reading split[1] below then throws.
            var split = _this.Substring(prefixLength).Split(new[] {TypeAndAssemblyNameSeparator}, StringSplitOptions.None);
            typeName = split[0];
            // A requested assembly name can carry display-name parts, such as a version, after a
            // comma; these are dropped to recover the simple name.
            huxleyAssemblyName = split[1].Split(',')[0];
        }

        public static Assembly ResolveAssembly(this string dynamicTypePackedClassName, Type typeCreatorOpenGenericType)
        {
            lock (thisLock)
            {
                // Names without either prefix belong to other assemblies, so null is returned and
                // nothing is created.
                if (!dynamicTypePackedClassName.IsDynamicTypeAssemblyName())
                    return null;

                var instance = ResolveAssemblyType(dynamicTypePackedClassName, typeCreatorOpenGenericType);
                if(instance == null)
                {
                    throw new InvalidOperationException(string.Format("Unable to create a dynamic type for {0}",
                                                                     dynamicTypePackedClassName));
                }
                // Hands back the assembly of the created instance's runtime type, not the contract
                // assembly.
                return instance.GetType().Assembly;
            }
        }

        public static object ResolveAssemblyType(string dynamicTypePackedClassName, Type typeCreatorOpenGenericType)
        {
            lock (thisLock)
            {
                string huxleyAssemblyName;
                string typeName;

                // Checked before unpacking because only the prefix tells which of the two factory
                // methods to call.
                var isOrdered = dynamicTypePackedClassName.StartsWith(OrderedDynamicTypeNamePrefix);
                
                dynamicTypePackedClassName.Unpack(out typeName, out huxleyAssemblyName);

                // This matches on the simple name and throws if no loaded assembly matches, so the
                // contract assembly must already be loaded.
                var huxleyAssembly =
                    AppDomain.CurrentDomain
                             .GetAssemblies()
                             .First(g => g.GetName().Name == huxleyAssemblyName);

                var type = Type.GetType(string.Format("{0}, {1}", typeName
                                                        , huxleyAssembly.FullName));

                var t = typeCreatorOpenGenericType.MakeGenericType(type);
                // Invokes a public static parameterless member on the closed type; the object it
                // returns is what ResolveAssembly inspects.
                return t.InvokeMember(
                    isOrdered ? "NewOrderedInstance" : "NewInstance",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
                    null,
                    null,
                    null
                );
            }
        }

        static bool IsDynamicTypeAssemblyName(this string dynamicTypePackedClassName)
        {
            return dynamicTypePackedClassName.StartsWith(DynamicTypeNamePrefix)
                || dynamicTypePackedClassName.StartsWith(OrderedDynamicTypeNamePrefix);
        }
    }
}
