/*
 * Copies property values from a source object into a destination object, by default a new
 * generated TDestination, through an action built once per TSource/TDestination/TBase combination.
 * For each property of TBase, GetPropertyAssignmentExpression finds same-named properties on the
 * source and destination, ignoring case, and chooses an assignment: direct, enum conversion,
 * Binary/byte[] conversion, downcast, or writing a decimal into an amount's Value. Unmatched or
 * unwritable pairs become no-ops, and unconvertible pairs throw when the copy runs. Callers may
 * name source properties to skip.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using BrightSword.Feber.Core;
using BrightSword.Feber.Utilities;
using BrightSword.SwissKnife;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Extensions;

namespace VALNEVIK.ARLive.Dynamic
{
    public static class CloneFactory
    {
        /// <summary>
        /// A static generic class gives each type combination its own builder, created once in the
        /// static constructor.
        /// </summary>
        private static class CloneFactoryClosure<TSource, TDestination, TBase>
        {
            private static readonly MapperBuilder _mapperBuilder;

            static CloneFactoryClosure()
            {
                _mapperBuilder = new MapperBuilder();
            }

            private class MapperBuilder : ActionBuilder<TBase, TSource, TDestination>
            {
                protected override Expression PropertyExpression(PropertyInfo property,
                    ParameterExpression leftInstanceParameterExpression,
                    ParameterExpression rightInstanceParameterExpression)
                {
                    // The left parameter is the source and the right parameter is the destination.
                    return GetPropertyAssignmentExpression(typeof (TDestination), property,
                        leftInstanceParameterExpression, rightInstanceParameterExpression, PropertiesToIgnore);
                }

                public IEnumerable<string> PropertiesToIgnore { get; set; }
            }

            private static Expression GetPropertyAssignmentExpression(Type type, PropertyInfo property,
                ParameterExpression expSource,
                ParameterExpression expDestination, IEnumerable<string> propertiesToIgnore)
            {
                var destinationPropertyName = property.Name;
                // SingleOrDefault throws if two destination properties differ only by letter case.
                var destinationPropertyInfo = typeof (TDestination).GetPublicProperties().SingleOrDefault(
                    g => string.Compare(g.Name, destinationPropertyName, StringComparison.OrdinalIgnoreCase) == 0);

                var sourcePropertyName = property.Name;
                var sourcePropertyInfos = typeof (TSource).GetPublicProperties();
                // Ignored names are matched case-sensitively and filter only source properties, so
                // an ignored property usually ends up with no source and its destination is left
                // as created, unless the fallback name below matches some other property.
                if (propertiesToIgnore != null && propertiesToIgnore.Any())
                {
                    sourcePropertyInfos =
                        sourcePropertyInfos.Where(p => !propertiesToIgnore.Contains(p.Name)).ToArray();
                }
                var sourcePropertyInfo =
                    sourcePropertyInfos.SingleOrDefault(
                        g => string.Compare(g.Name, sourcePropertyName, StringComparison.OrdinalIgnoreCase) == 0);

                if (sourcePropertyInfo == null)
                {
                    // Fallback: look up the source under the name that GetName gives for this
                    // property on the destination type.
                    sourcePropertyName = property.GetName(type);
                    sourcePropertyInfo =
                        sourcePropertyInfos.SingleOrDefault(
                            g => string.Compare(g.Name, sourcePropertyName, StringComparison.OrdinalIgnoreCase) == 0);
                }

                // A missing or write-only source property produces an empty expression, so this
                // property is skipped.
                if (sourcePropertyInfo == null || sourcePropertyInfo.GetGetMethod() == null)
                {
                    return Expression.Default(typeof (void));
                }

                // A destination without a setter is still accepted when it is an amount, because
                // the decimal branch below writes into the existing amount's Value instead of
                // replacing the amount.
                if (destinationPropertyInfo == null ||
                    (destinationPropertyInfo.GetSetMethod() == null &&
                     !typeof (IMutableAmount).IsAssignableFrom(destinationPropertyInfo.PropertyType)))
                {
                    return Expression.Default(typeof (void));
                }

                // The source is converted to the TBase property's type, so an int-typed source
                // value of 3 becomes the enum member whose value is 3.
                if (property.PropertyType.IsEnum || property.PropertyType.IsNullableEnum())
                {
                    return Expression.Assign(Expression.Property(expDestination, destinationPropertyInfo),
                        Expression.Convert(Expression.Property(expSource, sourcePropertyInfo), property.PropertyType));
                }

                if (!destinationPropertyInfo.PropertyType.IsAssignableFrom(sourcePropertyInfo.PropertyType))
                {
                    // IsIgnored is consulted only here, when the two types do not fit directly.
                    if (destinationPropertyInfo.IsIgnored())
                    {
                        return Expression.Default(typeof (void));
                    }

                    if (sourcePropertyInfo.PropertyType == typeof (Binary) &&
                        destinationPropertyInfo.PropertyType == typeof (byte[]))
                    {
                        // Reads the matched source property and turns its Binary into a byte array.
                        var toArrayCall = GetToArrayExpression(expSource, sourcePropertyInfo, sourcePropertyInfo.Name);

                        return Expression.Assign(Expression.Property(expDestination, destinationPropertyInfo), toArrayCall);
                    }

                    if (sourcePropertyInfo.PropertyType == typeof (byte[]) &&
                        destinationPropertyInfo.PropertyType == typeof (Binary))
                    {
                        // Wraps the source byte array in a new Binary through its byte[]
                        // constructor.
                        var @new = Expression.New(
                            typeof (Binary).GetConstructor(new[] {typeof (byte[])}),
                            new[] {Expression.Property(expSource, sourcePropertyInfo)});

                        return Expression.Assign(Expression.Property(expDestination, destinationPropertyInfo), @new);
                    }

                    // When the source type is a base of the destination type, the value is cast;
                    // the cast throws InvalidCastException during the copy if the runtime object
                    // is not of the destination type.
                    if (sourcePropertyInfo.PropertyType.IsAssignableFrom(destinationPropertyInfo.PropertyType))
                    {
                        return Expression.Assign(Expression.Property(expDestination, destinationPropertyInfo),
                            Expression.Convert(Expression.Property(expSource, sourcePropertyInfo),
                                destinationPropertyInfo.PropertyType));
                    }
                    // Applies when the destination is IMutableAmount or one of its bases and the
                    // source type can hold a decimal, such as decimal or decimal?.
                    if (destinationPropertyInfo.PropertyType.IsAssignableFrom(typeof (IMutableAmount)) &&
                        sourcePropertyInfo.PropertyType.IsAssignableFrom(typeof (decimal)))
                    {
                        Expression getValue = Expression.Property(expSource, sourcePropertyInfo);
                        // A null decimal? is written as 0.
                        if (sourcePropertyInfo.PropertyType == typeof (decimal?))
                        {
                            var getValueOrDefault = sourcePropertyInfo.PropertyType.GetMethod("GetValueOrDefault",
                                Type.EmptyTypes);
                            getValue = Expression.Call(getValue, getValueOrDefault);
                        }
                        var valueProperty = destinationPropertyInfo.PropertyType.GetPublicProperties()
                            .SingleOrDefault(
                                g => string.Compare(g.Name, "Value", StringComparison.OrdinalIgnoreCase) == 0 && g.CanWrite);
                        // The destination's existing amount object is updated in place, so it must
                        // be non-null when the copy runs; if the amount type has no writable
                        // Value, the property is skipped.
                        if (valueProperty != null)
                        {
                            return Expression.Assign(Expression.Property(Expression.Property(expDestination, destinationPropertyInfo), valueProperty), getValue);
                        }

                        return Expression.Default(typeof (void));
                    }

                    // The exception is built into the action, so it is raised only when a copy of
                    // this type pair runs, and its message names the source and destination
                    // properties.
                    return Expression.Throw(
                        Expression.New(typeof (Exception).GetConstructor(new[] {typeof (string)}),
                            new[]
                            {
                                Expression.Constant(
                                    string.Format("Cannot copy Source {0} to Target {1}. ", sourcePropertyName,
                                        destinationPropertyName), typeof (string))
                            }));
                }

                return Expression.Assign(Expression.Property(expDestination, destinationPropertyInfo),
                    Expression.Property(expSource, sourcePropertyInfo));
            }

            private static MethodCallExpression GetToArrayExpression(Expression expSource, PropertyInfo source,
                string binaryProperty)
            {
                // Binary.ToArray takes no parameters, so the parameter array passed to Call is
                // empty; the source property is looked up again by its exact name on the source
                // expression's type.
                var method = source.PropertyType.GetMethod("ToArray");
                var parameter =
                    method.GetParameters()
                        .Select(p => Expression.Parameter(p.ParameterType, p.Name))
                        .ToArray();
                var innerProperty = expSource.Type.GetPublicProperties().Single(x => x.Name == binaryProperty);
                var memberExpression = Expression.Property(expSource, innerProperty);
                return Expression.Call(memberExpression, method, parameter);
            }

            /// <summary>
            /// Stores the ignore list on the shared builder, where PropertyExpression reads it, and
            /// then runs the builder's action on the pair.
            /// </summary>
            public static void Map(TSource source, TDestination destination, IEnumerable<string> propertiesToIgnore = null)
            {
                _mapperBuilder.PropertiesToIgnore = propertiesToIgnore;
                _mapperBuilder.Action(source, destination);
            }
        }

        public static TDestination Copy<TSource, TDestination, TBase>(this TSource source,
            params Expression<Func<TSource, object>>[] selectorPropertiesToIgnore)
            where TDestination : class
        {
            // Each selector is reduced to a property name; an empty params array yields an empty
            // list, which the assignment logic treats the same as no list.
            var propertyNames = selectorPropertiesToIgnore.Select(ObjectDescriber.GetName).ToList();
            return source.Copy<TSource, TDestination, TBase>(
                ARLiveDynamicType<TDestination>.NewInstance, propertyNames);
        }

        public static TDestination Copy<TSource, TDestination, TBase>(this TSource source) where TDestination : class
        {
            // Uses ARLiveDynamicType<TDestination>.NewInstance, so the destination starts with its
            // DefaultValueAttribute values before copying.
            return source.Copy<TSource, TDestination, TBase>(ARLiveDynamicType<TDestination>.NewInstance, null);
        }

        public static TDestination Copy<TSource, TDestination, TBase>(this TSource source,
            Func<TDestination> instanceFactory,
            IEnumerable<string> propertiesToIgnore = null) where TDestination : class
        {
            var instance = instanceFactory();

            CloneFactoryClosure<TSource, TDestination, TBase>.Map(source, instance, propertiesToIgnore);
            return instance;
        }
    }
}
