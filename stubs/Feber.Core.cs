// Stand-in for the BrightSword.Feber.Core library (not served by any registry here): the members
// that ARLive.Dynamic calls.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using BrightSword.SwissKnife;

namespace BrightSword.Feber.Core
{
    /// <summary>
    /// Compiles one action from an expression for each property of TProto.
    /// </summary>
    public abstract class ActionBuilder<TProto, TLeftInstance, TRightInstance>
    {
        protected abstract Expression PropertyExpression(PropertyInfo property,
            ParameterExpression leftInstanceParameterExpression,
            ParameterExpression rightInstanceParameterExpression);

        /// <summary>
        /// Built on each read, so it sees the builder's state at that moment.
        /// </summary>
        public Action<TLeftInstance, TRightInstance> Action
        {
            get
            {
                var left = Expression.Parameter(typeof (TLeftInstance), "left");
                var right = Expression.Parameter(typeof (TRightInstance), "right");
                var body = TypeMemberDiscoverer.GetAllProperties(typeof (TProto), BindingFlags.Instance | BindingFlags.Public)
                    .Select(p => PropertyExpression(p, left, right))
                    .Concat(new[] {Expression.Empty()});
                return Expression.Lambda<Action<TLeftInstance, TRightInstance>>(Expression.Block(body), left, right)
                    .Compile();
            }
        }
    }
}
