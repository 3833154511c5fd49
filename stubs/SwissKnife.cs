// Stand-in for the BrightSword.SwissKnife library (not served by any registry here): the members
// that ARLive.Dynamic and the other stand-ins call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BrightSword.SwissKnife
{
    public static class TypeMemberDiscoverer
    {
        /// <summary>
        /// The type's properties under the flags; for an interface, those of every interface it
        /// extends too.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetAllProperties(Type type, BindingFlags bindingFlags)
        {
            if (!type.IsInterface) return type.GetProperties(bindingFlags);

            return new[] {type}.Concat(type.GetInterfaces()).SelectMany(t => t.GetProperties(bindingFlags));
        }
    }

    public static class ObjectDescriber
    {
        /// <summary>
        /// The name of the member in a selector such as x => x.Prop, through the Convert that a
        /// value type boxed to object carries.
        /// </summary>
        public static string GetName<TSource, TResult>(Expression<Func<TSource, TResult>> selector)
        {
            var body = selector.Body as UnaryExpression;
            return ((MemberExpression) (body != null ? body.Operand : selector.Body)).Member.Name;
        }
    }
}
