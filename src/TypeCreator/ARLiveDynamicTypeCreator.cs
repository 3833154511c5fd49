/*
 * Supplies the shared-contract type creator for ARLive types. It fixes the emitted base type to
 * ARLiveDynamicBaseType and yields ICloneable ahead of the inherited facet interfaces.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BrightSword.Squid.TypeCreators;

namespace VALNEVIK.ARLive.Dynamic.TypeCreator
{
    internal class ARLiveDynamicTypeCreator<T> : SharedContractDynamicTypeCreator<T>
        where T : class
    {
        public override Type BaseType
        {
            get { return typeof (ARLiveDynamicBaseType); }
        }

        protected override IEnumerable<Func<FieldBuilder, FieldInfo, FieldBuilder>> EventFieldOperations
        {
            get
            {
                // Marks event backing fields NonSerialized before the inherited field operations
                // run, which keeps event delegates out of serialized data.
                yield return (b, i) => b.AddCustomAttribute<NonSerializedAttribute>();
                foreach (var p in base.EventFieldOperations)
                    yield return p;
            }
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
    }
}
