/*
 * Type creator that emits run-only dynamic assemblies and maps amount interfaces to the concrete
 * Amount and MutableAmount classes instead of generating types for them.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BrightSword.Squid.TypeCreators;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.ARLive.Dynamic.TypeCreator
{
    internal class CloudSafeTypeCreator<T> : BasicDataTransferObjectTypeCreator<T> where T : class
    {
        protected override AssemblyBuilder GetAssemblyBuilder(System.Reflection.AssemblyName assemblyName)
        {
            return AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
        }

        protected override ModuleBuilder GetModuleBuilder(AssemblyBuilder assemblyBuilder)
        {
            return assemblyBuilder.DefineDynamicModule(AssemblyName);
        }

        protected override IEnumerable<Func<Type, Type>> TypeMaps
        {
            get
            {
                // IMutableAmount is tested first because it is also an IAmount, as MutableAmount's
                // explicit IAmount member shows; in the reverse order, mutable properties would
                // get Amount. A null result passes the property type to the next map, ending with
                // the base maps.
                yield return g =>
                    (typeof (IMutableAmount).IsAssignableFrom(g) ? typeof (MutableAmount) : null);

                yield return g =>
                    (typeof (IAmount).IsAssignableFrom(g) ? typeof (Amount) : null);

                foreach (var typeMap in base.TypeMaps)
                {
                    yield return typeMap;
                }
            }
        }

        public override Type Type
        {
            get
            {
                // When T is itself an amount interface, no type is emitted.
                if (typeof (IMutableAmount).IsAssignableFrom(typeof (T))) return typeof (MutableAmount);

                if (typeof (IAmount).IsAssignableFrom(typeof (T))) return typeof (Amount);

                return base.Type;
            }
        }
    }
}
