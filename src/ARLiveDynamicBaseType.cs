/*
 * Base class for domain objects that raises ObjectPropertyChanged by property name, taken either
 * from a lambda selector or from an explicit name after comparing the old and new values, and that
 * treats equality as object identity. The event's backing field is excluded from serialization, so
 * subscribed handlers are not serialized with the object.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Utilities.Reflection;

namespace VALNEVIK.ARLive.Dynamic
{
    [Serializable]
    public abstract class ARLiveDynamicBaseType : IDomainObject, INotifyObjectPropertyChanged
    {
        protected void InvokePropertyChanged<T>(Expression<Func<T>> propertySelector)
        {
            if (ObjectPropertyChanged == null) return;

            var propertyChangedEventArgs = new PropertyChangedEventArgs(ObjectDescriber.GetName(propertySelector));
            ObjectPropertyChanged(this, propertyChangedEventArgs);
        }

        #region INotifyObjectPropertyChanged Members

        [field: NonSerialized]
        public event PropertyChangedEventHandler ObjectPropertyChanged;
        #endregion

        #region Implementation of IEquatable<IDomainObject>

        public bool Equals(IDomainObject other)
        {
            if (other == null) return false;
            return ReferenceEquals(this, other);
        }

        #endregion

        public void OnPropertyChanged(string propertyName, Type propertyType, object currentValue, object newValue)
        {
            if (ObjectPropertyChanged == null) return;
            // object.Equals compares boxed values, so setting 5 over 5 raises nothing, and null
            // over null is skipped as well.
            if (Equals(currentValue, newValue)) return;
            var propertyChangedEventArgs = new PropertyChangedEventArgs(propertyName);
            ObjectPropertyChanged(this, propertyChangedEventArgs);
        }
    }
}
