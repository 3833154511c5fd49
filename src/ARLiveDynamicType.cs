/*
 * Produces instances of runtime-generated types implementing T, either from a plain creator or
 * from an ordered-contract creator, with the DefaultValueAttribute values from T's properties
 * already applied. The static constructor builds each creator once per T. It creates a probe
 * instance to learn the generated type's properties and records which of them receive which
 * default. Each NewInstance or NewOrderedInstance call then creates a fresh object and replays
 * those defaults by reflection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using BrightSword.Squid.TypeCreators;
using BrightSword.SwissKnife;
using VALNEVIK.ARLive.Dynamic.TypeCreator;

namespace VALNEVIK.ARLive.Dynamic
{
    public static class ARLiveDynamicType<T> where T : class
    {
        private static readonly IDictionary<PropertyInfo[], object> _defaultValues;
        private static readonly ARLiveDynamicTypeCreator<T> _creator;
        private static readonly OrderedContractDynamicTypeCreator<T> _orderedCreator;
        private static readonly IDictionary<PropertyInfo[], object> _orderedDefaultValues;

        static ARLiveDynamicType()
        {
            _creator = new ARLiveDynamicTypeCreator<T>();
            _creator.SaveAssemblyToDisk = false;
            // The probe instance is used only for its runtime type and is then discarded.
            _defaultValues = BuildDefaultValues(_creator.CreateInstance());

            _orderedCreator = new OrderedContractDynamicTypeCreator<T>();
            _orderedCreator.SaveAssemblyToDisk = false;
            _orderedDefaultValues = BuildDefaultValues(_orderedCreator.CreateInstance());
        }

        public static T NewInstance()
        {
            return CreateWithDefaults(_creator, _defaultValues);
        }

        public static T NewOrderedInstance()
        {
            return CreateWithDefaults(_orderedCreator, _orderedDefaultValues);
        }

        private static IDictionary<PropertyInfo[], object> BuildDefaultValues(object instance)
        {
            // Grouping by name keeps every public property that shares a name, so a default is
            // written to all of them.
            var instanceProperties =
                TypeMemberDiscoverer.GetAllProperties(instance.GetType(), BindingFlags.Instance | BindingFlags.Public)
                    .GroupBy(prop => prop.Name)
                    .ToDictionary(g => g.Key, g => g.ToArray());

            // Keys are arrays from the generated type, matched to T's attributed properties by
            // name; if the generated type has no property of that name, the indexer throws and
            // type initialization fails. Properties of T without the attribute contribute nothing.
            return
                TypeMemberDiscoverer.GetAllProperties(typeof (T), BindingFlags.Instance | BindingFlags.Public)
                    .Select(
                        propertyInfo =>
                            new
                            {
                                propertyInfo,
                                defaultValueAttribute = propertyInfo.GetCustomAttribute<DefaultValueAttribute>()
                            })
                    .Where(g => g.defaultValueAttribute != null)
                    .Select(g => new {Key = instanceProperties[g.propertyInfo.Name], g.defaultValueAttribute.Value}).ToDictionary(g => g.Key,
                        g => g.Value);
        }

        private static T CreateWithDefaults(BasicDataTransferObjectTypeCreator<T> creator, IDictionary<PropertyInfo[], object> defaultValues)
        {
            var instance = creator.CreateInstance();

            foreach (var defaultValue in defaultValues)
            {
                foreach (var propertyInfo in defaultValue.Key)
                {
                    propertyInfo.SetValue(instance, defaultValue.Value);
                }
            }

            return instance;
        }
    }
}
