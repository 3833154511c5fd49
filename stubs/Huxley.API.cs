// Stand-in for the VALNEVIK.Huxley.API library (not served by any registry here): the members
// that ARLive.Dynamic calls.
using System;
using System.ComponentModel;

namespace VALNEVIK.Huxley.API
{
    public interface IDomainObject : IEquatable<IDomainObject>
    {
    }

    public interface INotifyObjectPropertyChanged
    {
        event PropertyChangedEventHandler ObjectPropertyChanged;
    }
}
