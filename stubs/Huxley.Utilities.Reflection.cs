// Stand-in for the VALNEVIK.Huxley.Utilities.Reflection library (not served by any registry here):
// the members that ARLive.Dynamic calls.
using System;
using System.Linq.Expressions;

namespace VALNEVIK.Huxley.Utilities.Reflection
{
    public static class ObjectDescriber
    {
        /// <summary>
        /// The name of the member in a selector such as () => Prop.
        /// </summary>
        public static string GetName<T>(Expression<Func<T>> selector)
        {
            return ((MemberExpression) selector.Body).Member.Name;
        }
    }
}
