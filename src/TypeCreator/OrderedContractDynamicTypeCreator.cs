/*
 * Builds the emitted ordered-contract type for T by adding operations to the pipelines of
 * CloudSafeTypeCreator. The constructor records where each public property name first appears; the
 * property operations and AddProperty read that map to set DataMember orders. Each override yields
 * its own operation first and then the base ones. Class and assembly names use the ordered prefix,
 * so the resolver recognises them and calls NewOrderedInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BrightSword.Squid.TypeCreators;
using VALNEVIK.ARLive.Dynamic.Resolver;

namespace VALNEVIK.ARLive.Dynamic.TypeCreator
{
    /// <summary>
    /// Dynamic type creator that preserves the declared order of contract properties by
    /// emitting explicit DataMember attributes with sequential Order values. Also tags
    /// the backing fields of read-only properties of complex types with DataMemberAttribute
    /// so DataContractSerializer can round-trip them.
    /// </summary>
    internal class OrderedContractDynamicTypeCreator<T> : CloudSafeTypeCreator<T>
        where T : class
    {
        /// <summary>
        /// Maps each property name, compared ordinally, to its zero-based position in T's public
        /// property list; filled once in the constructor and only read afterwards.
        /// </summary>
        private readonly IDictionary<string, int> _dataMemberOrders;

        public OrderedContractDynamicTypeCreator()
        {
            _dataMemberOrders = BuildDeclarationOrderMap(typeof (T));
        }

        public override Type BaseType
        {
            get { return typeof (ARLiveDynamicBaseType); }
        }

        public override string ClassName
        {
            get { return NameResolverExtensions.GetOrderedDynamicTypeClassName(typeof (T)); }
        }

        public override string AssemblyName
        {
            get { return NameResolverExtensions.GetOrderedDynamicTypeAssemblyName(typeof (T)); }
        }

        public override IEnumerable<Type> FacetInterfaces
        {
            get
            {
                yield return typeof (ICloneable);
                foreach (var p in base.FacetInterfaces)
                    yield return p;
            }
        }

        protected override IEnumerable<Func<FieldBuilder, FieldInfo, FieldBuilder>> EventFieldOperations
        {
            get
            {
                yield return (b, i) => b.AddCustomAttribute<NonSerializedAttribute>();
                foreach (var p in base.EventFieldOperations)
                    yield return p;
            }
        }

        protected override IEnumerable<Func<TypeBuilder, TypeBuilder>> CustomClassOperations
        {
            get
            {
                // A data contract makes DataContractSerializer serialize only members that carry
                // DataMember attributes, which is why every property or its backing field is
                // tagged.
                yield return b => b.AddDataContractAttribute();
                foreach (var p in base.CustomClassOperations)
                    yield return p;
            }
        }

        protected override IEnumerable<Func<PropertyBuilder, PropertyInfo, PropertyBuilder>> PropertyOperations
        {
            get
            {
                yield return (b, info) =>
                {
                    // Read-only complex properties are left untagged here; their backing field
                    // receives the attribute in TryAddBackingFieldDataMember instead.
                    if (RequiresBackingFieldDataMember(info))
                        return b;
                    // A name missing from the map gets int.MaxValue, which sorts it after every
                    // declared property.
                    if (!_dataMemberOrders.TryGetValue(info.Name, out var order))
                        order = int.MaxValue;
                    return b.AddDataMemberAttribute(order, false);
                };
                foreach (var p in base.PropertyOperations)
                    yield return p;
            }
        }

        protected override TypeBuilder AddProperty(TypeBuilder typeBuilder, PropertyInfo propertyInfo)
        {
            // The backing-field lookup comes after base.AddProperty so that any field created for
            // this property can be found.
            var result = base.AddProperty(typeBuilder, propertyInfo);
            TryAddBackingFieldDataMember(propertyInfo);
            return result;
        }

        private void TryAddBackingFieldDataMember(PropertyInfo propertyInfo)
        {
            if (!RequiresBackingFieldDataMember(propertyInfo))
                return;
            // Without a backing-field map nothing can be tagged, so the property stays without a
            // DataMember.
            if (BackingFieldProperties == null)
                return;

            // In the name fallback, entries whose key is null are ignored and the first match
            // wins.
            if (!BackingFieldProperties.TryGetValue(propertyInfo, out var map))
            {
                // Fall back to matching the property by name.
                map = BackingFieldProperties
                    .Where(pair => pair.Key != null && string.Equals(pair.Key.Name, propertyInfo.Name, StringComparison.Ordinal))
                    .Select(pair => pair.Value)
                    .FirstOrDefault();
            }

            // If there is no map entry or no backing field, the property is skipped without error.
            if (map == null || map.BackingField == null)
                return;

            if (!_dataMemberOrders.TryGetValue(propertyInfo.Name, out var order))
                order = int.MaxValue;

            map.BackingField.AddDataMemberAttribute(order, false, propertyInfo.Name);
        }

        internal static bool RequiresBackingFieldDataMember(PropertyInfo info)
        {
            if (info == null) return false;
            // Writable properties are tagged through the property attribute, so only read-only
            // ones qualify.
            if (info.CanWrite) return false;

            // Nullable wrappers are removed first: int? becomes int and is rejected as primitive,
            // while a read-only List<string> falls through to true.
            var pt = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
            if (pt.IsPrimitive || pt.IsEnum) return false;
            if (pt == typeof (string) || pt == typeof (decimal) || pt == typeof (DateTime)
                || pt == typeof (DateTimeOffset) || pt == typeof (TimeSpan) || pt == typeof (Guid)
                || pt == typeof (byte[])) return false;

            return true;
        }

        internal static IDictionary<string, int> BuildDeclarationOrderMap(Type root)
        {
            var properties = root.GetPublicProperties();
            var map = new Dictionary<string, int>(StringComparer.Ordinal);
            int order = 0;
            foreach (var info in properties)
            {
                // A duplicate name keeps its first position and does not advance the counter, so
                // A, B, A, C maps to A=0, B=1, C=2.
                if (!map.ContainsKey(info.Name))
                    map[info.Name] = order++;
            }
            return map;
        }
    }
}
