// Stand-in for the BrightSword.Squid library (not served by any registry here): the type creator
// members that ARLive.Dynamic overrides or calls. It emits the class with Reflection.Emit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrightSword.Squid.TypeCreators
{
    /// <summary>
    /// The backing field that AddProperty gave a property.
    /// </summary>
    public class BackingFieldMap
    {
        public FieldBuilder BackingField { get; set; }
    }

    /// <summary>
    /// Emits a public serializable class named ClassName that derives BaseType and implements T and
    /// the facet interfaces, with a field-backed property for each of their properties and a
    /// delegate-backed event for each of their events. Interfaces that BaseType already implements
    /// keep BaseType's members.
    /// </summary>
    public abstract class BasicDataTransferObjectTypeCreator<T> where T : class
    {
        // NewSlot as a compiler marks an interface implementation, or DataContractSerializer takes
        // the accessors for overrides and skips their [DataMember].
        private const MethodAttributes PublicAccessor = MethodAttributes.Public | MethodAttributes.Virtual |
            MethodAttributes.NewSlot | MethodAttributes.HideBySig | MethodAttributes.SpecialName;

        private Type _type;

        public virtual Type BaseType
        {
            get { return typeof (object); }
        }

        public virtual string ClassName { get; set; }

        public virtual string AssemblyName
        {
            get { return "Dynamic." + typeof (T).FullName; }
        }

        public virtual IEnumerable<Type> FacetInterfaces
        {
            get { return Type.EmptyTypes; }
        }

        /// <summary>
        /// Saves the assembly as AssemblyName.dll once the type is built; the assembly builder must
        /// allow saving.
        /// </summary>
        public bool SaveAssemblyToDisk { get; set; }

        /// <summary>
        /// Built on the first read, after every constructor of the creator has run.
        /// </summary>
        public virtual Type Type
        {
            get { return _type ?? (_type = BuildType()); }
        }

        protected IDictionary<PropertyInfo, BackingFieldMap> BackingFieldProperties { get; } =
            new Dictionary<PropertyInfo, BackingFieldMap>();

        protected virtual IEnumerable<Func<Type, Type>> TypeMaps
        {
            get { return Enumerable.Empty<Func<Type, Type>>(); }
        }

        protected virtual IEnumerable<Func<TypeBuilder, TypeBuilder>> CustomClassOperations
        {
            get { return Enumerable.Empty<Func<TypeBuilder, TypeBuilder>>(); }
        }

        protected virtual IEnumerable<Func<PropertyBuilder, PropertyInfo, PropertyBuilder>> PropertyOperations
        {
            get { return Enumerable.Empty<Func<PropertyBuilder, PropertyInfo, PropertyBuilder>>(); }
        }

        protected virtual IEnumerable<Func<FieldBuilder, FieldInfo, FieldBuilder>> EventFieldOperations
        {
            get { return Enumerable.Empty<Func<FieldBuilder, FieldInfo, FieldBuilder>>(); }
        }

        protected abstract AssemblyBuilder GetAssemblyBuilder(AssemblyName assemblyName);

        protected abstract ModuleBuilder GetModuleBuilder(AssemblyBuilder assemblyBuilder);

        public T CreateInstance()
        {
            return (T) Activator.CreateInstance(Type);
        }

        private Type BuildType()
        {
            var assemblyBuilder = GetAssemblyBuilder(new AssemblyName(AssemblyName));
            var typeBuilder = GetModuleBuilder(assemblyBuilder).DefineType(ClassName,
                TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.Serializable, BaseType);

            var interfaces = new[] {typeof (T)}.Concat(typeof (T).GetInterfaces()).Concat(FacetInterfaces)
                .Where(i => !i.IsAssignableFrom(BaseType)).Distinct().ToList();
            interfaces.ForEach(typeBuilder.AddInterfaceImplementation);
            typeBuilder = CustomClassOperations.Aggregate(typeBuilder, (b, operation) => operation(b));

            // A property redeclared through several interfaces gets one implementation, with a
            // public setter where any of them has one.
            typeBuilder = interfaces.SelectMany(i => i.GetProperties())
                .GroupBy(p => new {p.Name, p.PropertyType})
                .Select(g => g.FirstOrDefault(p => p.CanWrite) ?? g.First())
                .Aggregate(typeBuilder, AddProperty);
            foreach (var eventInfo in interfaces.SelectMany(i => i.GetEvents()))
                AddEvent(typeBuilder, eventInfo);
            if (interfaces.Contains(typeof (ICloneable)))
                AddClone(typeBuilder);
            AddConstructor(typeBuilder);

            var type = typeBuilder.CreateType();
            if (SaveAssemblyToDisk)
                assemblyBuilder.Save(AssemblyName + ".dll");
            return type;
        }

        /// <summary>
        /// Adds the property with a backing field typed by the first TypeMaps answer, a public
        /// getter, and a setter that is public only where the contract has one. Where BaseType
        /// has a public OnPropertyChanged(string, Type, object, object), the setter calls it after
        /// storing the value.
        /// </summary>
        protected virtual TypeBuilder AddProperty(TypeBuilder typeBuilder, PropertyInfo propertyInfo)
        {
            var propertyType = propertyInfo.PropertyType;
            var fieldType = TypeMaps.Select(map => map(propertyType)).FirstOrDefault(t => t != null) ?? propertyType;
            var field = typeBuilder.DefineField("_" + propertyInfo.Name, fieldType, FieldAttributes.Private);

            var getter = typeBuilder.DefineMethod("get_" + propertyInfo.Name, PublicAccessor, propertyType,
                Type.EmptyTypes);
            var il = getter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);

            var setter = typeBuilder.DefineMethod("set_" + propertyInfo.Name,
                propertyInfo.CanWrite
                    ? PublicAccessor
                    : MethodAttributes.Private | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                null, new[] {propertyType});
            il = setter.GetILGenerator();
            var onPropertyChanged = BaseType.GetMethod("OnPropertyChanged",
                new[] {typeof (string), typeof (Type), typeof (object), typeof (object)});
            var currentValue = il.DeclareLocal(typeof (object));
            if (onPropertyChanged != null)
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, field);
                if (fieldType.IsValueType) il.Emit(OpCodes.Box, fieldType);
                il.Emit(OpCodes.Stloc, currentValue);
            }
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            if (fieldType != propertyType) il.Emit(OpCodes.Castclass, fieldType);
            il.Emit(OpCodes.Stfld, field);
            if (onPropertyChanged != null)
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, propertyInfo.Name);
                il.Emit(OpCodes.Ldtoken, propertyType);
                il.Emit(OpCodes.Call, typeof (Type).GetMethod("GetTypeFromHandle"));
                il.Emit(OpCodes.Ldloc, currentValue);
                il.Emit(OpCodes.Ldarg_1);
                if (propertyType.IsValueType) il.Emit(OpCodes.Box, propertyType);
                il.Emit(OpCodes.Call, onPropertyChanged);
            }
            il.Emit(OpCodes.Ret);

            var property = typeBuilder.DefineProperty(propertyInfo.Name, PropertyAttributes.None, propertyType,
                Type.EmptyTypes);
            property.SetGetMethod(getter);
            property.SetSetMethod(setter);
            PropertyOperations.Aggregate(property, (b, operation) => operation(b, propertyInfo));
            BackingFieldProperties[propertyInfo] = new BackingFieldMap {BackingField = field};
            return typeBuilder;
        }

        private void AddEvent(TypeBuilder typeBuilder, EventInfo eventInfo)
        {
            var field = EventFieldOperations.Aggregate(
                typeBuilder.DefineField("_" + eventInfo.Name, eventInfo.EventHandlerType, FieldAttributes.Private),
                (b, operation) => operation(b, b));
            var eventBuilder = typeBuilder.DefineEvent(eventInfo.Name, EventAttributes.None, eventInfo.EventHandlerType);
            eventBuilder.SetAddOnMethod(AddEventAccessor(typeBuilder, "add_" + eventInfo.Name, field, "Combine"));
            eventBuilder.SetRemoveOnMethod(AddEventAccessor(typeBuilder, "remove_" + eventInfo.Name, field, "Remove"));
        }

        /// <summary>
        /// An accessor that stores Delegate.Combine or Delegate.Remove of the field and the handler.
        /// </summary>
        private static MethodBuilder AddEventAccessor(TypeBuilder typeBuilder, string name, FieldBuilder field,
            string delegateOperation)
        {
            var accessor = typeBuilder.DefineMethod(name, PublicAccessor, null, new[] {field.FieldType});
            var il = accessor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof (Delegate).GetMethod(delegateOperation, new[] {typeof (Delegate), typeof (Delegate)}));
            il.Emit(OpCodes.Castclass, field.FieldType);
            il.Emit(OpCodes.Stfld, field);
            il.Emit(OpCodes.Ret);
            return accessor;
        }

        /// <summary>
        /// A public Clone() that returns a deep copy through a BinaryFormatter round trip.
        /// </summary>
        private static void AddClone(TypeBuilder typeBuilder)
        {
            var il = typeBuilder.DefineMethod("Clone", MethodAttributes.Public | MethodAttributes.Virtual |
                                                       MethodAttributes.HideBySig, typeof (object), Type.EmptyTypes)
                .GetILGenerator();
            var stream = il.DeclareLocal(typeof (MemoryStream));
            il.Emit(OpCodes.Newobj, typeof (BinaryFormatter).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Newobj, typeof (MemoryStream).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Stloc, stream);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Callvirt, typeof (BinaryFormatter).GetMethod("Serialize", new[] {typeof (Stream), typeof (object)}));
            il.Emit(OpCodes.Ldloc, stream);
            il.Emit(OpCodes.Ldc_I8, 0L);
            il.Emit(OpCodes.Callvirt, typeof (Stream).GetProperty("Position").GetSetMethod());
            il.Emit(OpCodes.Ldloc, stream);
            il.Emit(OpCodes.Callvirt, typeof (BinaryFormatter).GetMethod("Deserialize", new[] {typeof (Stream)}));
            il.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// A public default constructor that fills each field whose type TypeMaps changed with a new
        /// instance of that type.
        /// </summary>
        private void AddConstructor(TypeBuilder typeBuilder)
        {
            var il = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes)
                .GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, BaseType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null));
            foreach (var field in BackingFieldProperties.Where(p => p.Value.BackingField.FieldType != p.Key.PropertyType)
                .Select(p => p.Value.BackingField))
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Newobj, field.FieldType.GetConstructor(Type.EmptyTypes));
                il.Emit(OpCodes.Stfld, field);
            }
            il.Emit(OpCodes.Ret);
        }
    }
}
