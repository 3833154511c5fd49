/*
 * Reflection helpers for emitting types. They attach DataContract, DataMember and other
 * parameterless attributes to type, property and field builders, and each returns its builder so
 * calls can be chained. They also list a type's public properties, including those inherited
 * through interface bases, and cache the results for interfaces. IsNullableEnum supports the enum
 * check used during cloning.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;

namespace VALNEVIK.ARLive.Dynamic
{
    public static class Extensions
    {
        public static FieldBuilder AddCustomAttribute<TAttribute>(this FieldBuilder _this)
            where TAttribute : Attribute
        {
            // The attribute type must have a public parameterless constructor, and none of its
            // properties are set.
            var constructorInfo = typeof (TAttribute).GetConstructor(Type.EmptyTypes);
            _this.SetCustomAttribute(new CustomAttributeBuilder(constructorInfo, new object[] {}));
            return _this;
        }


        public static TypeBuilder AddDataContractAttribute(this TypeBuilder typeBuilder)
        {
            var attributeCtor = typeof (DataContractAttribute).GetConstructor(Type.EmptyTypes);
            typeBuilder.SetCustomAttribute(new CustomAttributeBuilder(attributeCtor, new object[] {}));

            return typeBuilder;
        }

        public static PropertyBuilder AddDataMemberAttribute(this PropertyBuilder propertyBuilder, int order,
            bool isRequired)
        {
            ApplyDataMemberAttribute(propertyBuilder.SetCustomAttribute, order, isRequired, null);

            return propertyBuilder;
        }

        public static FieldBuilder AddDataMemberAttribute(this FieldBuilder fieldBuilder, int order, bool isRequired,
            string name)
        {
            ApplyDataMemberAttribute(fieldBuilder.SetCustomAttribute, order, isRequired, name);

            return fieldBuilder;
        }

        /// <summary>
        /// Shared by the property and field overloads through the builder's SetCustomAttribute
        /// delegate. For order 2, isRequired true and no name, it produces DataMember(Order = 2,
        /// IsRequired = true).
        /// </summary>
        private static void ApplyDataMemberAttribute(Action<CustomAttributeBuilder> setCustomAttribute, int order,
            bool isRequired, string name)
        {
            var attributeCtor = typeof (DataMemberAttribute).GetConstructor(Type.EmptyTypes);
            var orderProperty = typeof (DataMemberAttribute).GetProperty("Order");
            var isRequiredProperty = typeof (DataMemberAttribute).GetProperty("IsRequired");
            var nameProperty = typeof (DataMemberAttribute).GetProperty("Name");

            // A null or empty name omits Name, so the serializer uses the member's own name.
            if (string.IsNullOrEmpty(name))
            {
                setCustomAttribute(new CustomAttributeBuilder(attributeCtor, new object[] {},
                    new[] {orderProperty, isRequiredProperty}, new object[] {order, isRequired}));
            }
            else
            {
                setCustomAttribute(new CustomAttributeBuilder(attributeCtor, new object[] {},
                    new[] {orderProperty, isRequiredProperty, nameProperty},
                    new object[] {order, isRequired, name}));
            }
        }

        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> CacheDictionary =
            new ConcurrentDictionary<Type, PropertyInfo[]>();

        public static PropertyInfo[] GetPublicProperties(this Type type)
        {
            PropertyInfo[] properties;

            // Only interface results are stored, so class types are reflected again on every call.
            if (CacheDictionary.TryGetValue(type, out properties))
                return properties;

            // GetProperties on an interface omits the members of its base interfaces, so the
            // interface graph is walked breadth-first, and the considered list prevents repeat
            // visits when bases are shared.
            if (type.IsInterface)
            {
                var propertyInfos = new List<PropertyInfo>();

                var considered = new List<Type>();
                var queue = new Queue<Type>();
                considered.Add(type);
                queue.Enqueue(type);
                while (queue.Count > 0)
                {
                    var subType = queue.Dequeue();
                    foreach (var subInterface in subType.GetInterfaces())
                    {
                        if (considered.Contains(subInterface)) continue;

                        considered.Add(subInterface);
                        queue.Enqueue(subInterface);
                    }

                    var typeProperties = subType.GetProperties(
                        BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);

                    var newPropertyInfos = typeProperties.Where(x => !propertyInfos.Contains(x));

                    // Inserting at the front puts later-visited base interfaces first: for IB :
                    // IA, the result lists IA's properties before IB's.
                    propertyInfos.InsertRange(0, newPropertyInfos);
                }

                properties = propertyInfos.ToArray();
                // If concurrent callers race here, the first array stored wins, but each caller
                // still returns its own equivalent array.
                CacheDictionary.TryAdd(type, properties);
                return properties;
            }

            return type.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);
        }

        public static bool IsNullableEnum(this Type type)
        {
            // GetUnderlyingType returns null for non-nullable types, so DayOfWeek? gives true,
            // while DayOfWeek and int? give false.
            var underlyingType = Nullable.GetUnderlyingType(type);
            return underlyingType != null && underlyingType.IsEnum;
        }
    }
}
