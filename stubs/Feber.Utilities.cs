// Stand-in for the BrightSword.Feber.Utilities library (not served by any registry here): the
// members that ARLive.Dynamic calls.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BrightSword.SwissKnife;

namespace BrightSword.Feber.Utilities
{
    public static class PropertyInfoExtensions
    {
        /// <summary>
        /// The name under which type knows the property: the Name of the [DataMember] on type's
        /// public property of the same name, else the property's own name.
        /// </summary>
        public static string GetName(this PropertyInfo property, Type type)
        {
            var dataMember = TypeMemberDiscoverer.GetAllProperties(type, BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.Name == property.Name)
                .Select(p => p.GetCustomAttribute<DataMemberAttribute>())
                .FirstOrDefault(a => a != null && !string.IsNullOrEmpty(a.Name));
            return dataMember != null ? dataMember.Name : property.Name;
        }
    }
}
