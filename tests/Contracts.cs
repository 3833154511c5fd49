/*
 * Declares the contracts and the source class that the tests build objects from. IOrder extends
 * IParty to inherit Name and a change event, and adds a defaulted property, a settable amount, a
 * getter-only amount and a plain event. IInvoice gives a fixed declaration order for
 * serialization. IRecord and RecordSource pair properties of differing types for Copy. The two
 * mismatch contracts differ only by IgnoreDataMember.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.ARLive.Dynamic.Tests
{
    public interface IParty : INotifyObjectPropertyChanged
    {
        string Name { get; set; }
    }

    public interface IOrder : IParty
    {
        [DefaultValue("new")]
        string Status { get; set; }

        IAmount Price { get; set; }
        /// <summary>
        /// Getter only, yet the tests find a MutableAmount already in place on a new instance.
        /// </summary>
        IMutableAmount Total { get; }
        int Quantity { get; set; }
        event EventHandler Shipped;
    }

    public interface IInvoice
    {
        string Number { get; set; }
        IMutableAmount Balance { get; }

        /// <summary>
        /// Getter only with a default; the tests expect it to read open after a serializer round
        /// trip.
        /// </summary>
        [DefaultValue("open")]
        string State { get; }

        int Lines { get; set; }
    }

    public enum Level
    {
        Low,
        High
    }

    public interface IRecord
    {
        string Name { get; set; }
        int Quantity { get; set; }
        byte[] Stamp { get; set; }
        byte[] ChangeCtr { get; set; }
        Binary Blob { get; set; }
        IMutableAmount Total { get; }
        Level Level { get; set; }
        string Note { get; set; }

        /// <summary>
        /// RecordSource has no Count, so the copy reads its Qty under this name.
        /// </summary>
        [DataMember(Name = "Qty")]
        int Count { get; set; }
    }

    public class RecordSource
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public Binary Stamp { get; set; }
        public Binary ChangeCtr { get; set; }
        public byte[] Blob { get; set; }
        public decimal? Total { get; set; }
        public int Level { get; set; }
        public object Note { get; set; }
        public int Qty { get; set; }
    }

    public interface IMismatch
    {
        int Name { get; set; }
    }

    public interface IIgnoredMismatch
    {
        [IgnoreDataMember]
        int Name { get; set; }
    }
}
