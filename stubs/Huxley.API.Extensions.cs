// Stand-in for the VALNEVIK.Huxley.API.Extensions library (not served by any registry here): the
// members that ARLive.Dynamic calls.
using System.Reflection;
using System.Runtime.Serialization;

namespace VALNEVIK.Huxley.API.Extensions
{
    public static class PropertyInfoExtensions
    {
        /// <summary>
        /// True where the property carries [IgnoreDataMember].
        /// </summary>
        public static bool IsIgnored(this PropertyInfo property)
        {
            return property.IsDefined(typeof (IgnoreDataMemberAttribute), true);
        }
    }
}
