/*
 * Checks the objects that ARLiveDynamicType builds. A new instance must derive and implement the
 * expected types and be filled with defaults and amounts. The ordered kind must write its members
 * in declaration order under DataContractSerializer and read them back. Setting a property must
 * raise ObjectPropertyChanged only when the value changes. Amounts compare by value, and generated
 * domain objects are equal only to themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using Xunit;

namespace VALNEVIK.ARLive.Dynamic.Tests
{
    public class DynamicTypeTests
    {
        [Fact]
        public void NewInstanceImplementsTheContractWithDefaultsAndAmounts()
        {
            var order = ARLiveDynamicType<IOrder>.NewInstance();

            Assert.IsAssignableFrom<ARLiveDynamicBaseType>(order);
            Assert.IsAssignableFrom<ICloneable>(order);
            // Status comes from its DefaultValue; the settable IAmount property starts as an
            // Amount and the getter-only IMutableAmount as a MutableAmount.
            Assert.Equal("new", order.Status);
            Assert.IsType<Amount>(order.Price);
            Assert.IsType<MutableAmount>(order.Total);
            ((IParty) order).Name = "Ada";
            // Set through IParty and read through IOrder, so both contracts share one Name
            // property.
            Assert.Equal("Ada", order.Name);
            // Asking for an amount contract itself gives the concrete amount class.
            Assert.IsType<MutableAmount>(ARLiveDynamicType<IMutableAmount>.NewInstance());
            Assert.IsType<Amount>(ARLiveDynamicType<IAmount>.NewInstance());
        }

        [Fact]
        public void NewOrderedInstanceSerializesInDeclarationOrderAndReadsBack()
        {
            var invoice = ARLiveDynamicType<IInvoice>.NewOrderedInstance();
            invoice.Number = "A-1";
            invoice.Balance.Value = 12.5m;
            invoice.Lines = 3;

            var serializer = new DataContractSerializer(invoice.GetType());
            var stream = new MemoryStream();
            serializer.WriteObject(stream, invoice);
            var xml = Encoding.UTF8.GetString(stream.ToArray());
            // Every tag must appear, and the positions must already be ascending, in the order
            // IInvoice declares them: Number, Balance, State, Lines.
            var positions = new[] {"<Number", "<Balance", "<State", "<Lines"}.Select(tag => xml.IndexOf(tag)).ToList();
            Assert.DoesNotContain(-1, positions);
            Assert.Equal(positions.OrderBy(p => p), positions);

            stream.Position = 0;
            var copy = (IInvoice) serializer.ReadObject(stream);
            Assert.Equal("A-1", copy.Number);
            Assert.Equal(12.5m, copy.Balance.Value);
            // State has no setter in the contract, yet its default survives the round trip.
            Assert.Equal("open", copy.State);
            Assert.Equal(3, copy.Lines);
        }

        [Fact]
        public void SettingAPropertyRaisesObjectPropertyChangedOnlyOnChange()
        {
            foreach (var order in new[] {ARLiveDynamicType<IOrder>.NewInstance(), ARLiveDynamicType<IOrder>.NewOrderedInstance()})
            {
                var raised = new List<string>();
                // The handler reads the property back from the sender, so each entry shows the
                // value already stored when the event fires.
                order.ObjectPropertyChanged += (sender, e) =>
                    raised.Add(e.PropertyName + "=" + sender.GetType().GetProperty(e.PropertyName).GetValue(sender));

                order.Quantity = 2;
                // Same value again; the expected list holds only one Quantity entry, so this set
                // raises nothing.
                order.Quantity = 2;
                order.Name = "Ada";

                Assert.Equal(new[] {"Quantity=2", "Name=Ada"}, raised);
            }
        }

        [Fact]
        public void AmountsOrderByValueAndDomainObjectsEqualByIdentity()
        {
            var small = new Amount {Value = 1m, ValueInLocalCurrency = 9m};
            var large = new MutableAmount {Value = 2m};

            // Comparison uses Value alone: small's ValueInLocalCurrency of 9 does not change the
            // order, and Amount and MutableAmount compare across types.
            Assert.True(small.CompareTo(large) < 0);
            Assert.True(large.CompareTo(small) > 0);
            Assert.Equal(0, small.CompareTo(new MutableAmount {Value = 1m}));
            // A non-amount argument, or null, throws ArgumentException rather than returning a
            // number.
            Assert.Throws<ArgumentException>(() => small.CompareTo("1"));
            Assert.Throws<ArgumentException>(() => large.CompareTo(null));

            var order = (IDomainObject) ARLiveDynamicType<IOrder>.NewInstance();
            Assert.True(order.Equals(order));
            // Two new orders with the same defaults are still unequal, so equality goes by
            // instance.
            Assert.False(order.Equals((IDomainObject) ARLiveDynamicType<IOrder>.NewInstance()));
            Assert.False(order.Equals(null));
        }
    }
}
