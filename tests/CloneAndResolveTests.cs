/*
 * Runs the same checks on IOrder objects of both kinds, the shared kind from NewInstance and the
 * ordered kind from NewOrderedInstance. Both clone routes must give a copy that is a distinct
 * object of the same type with the same values and a separate Total amount, and that carries none
 * of the original's subscribers. DynamicAssemblyResolver must map the full name of each generated
 * assembly back to that assembly and return null for any other name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VALNEVIK.ARLive.Dynamic.Resolver;
using Xunit;

namespace VALNEVIK.ARLive.Dynamic.Tests
{
    public class CloneAndResolveTests
    {
        [Fact]
        public void ClonesAreDeepCopiesWithoutSubscribers()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new DynamicAssemblyResolver().ResolveEventHandler;

            // Subscribers are added after the values are set, so the heard list only fills if
            // something raises later.
            foreach (var order in new[] {ARLiveDynamicType<IOrder>.NewInstance(), ARLiveDynamicType<IOrder>.NewOrderedInstance()})
            {
                order.Name = "Ada";
                order.Price = new Amount {Value = 3m};
                order.Total.Value = 7m;
                var heard = new List<string>();
                order.ObjectPropertyChanged += (sender, e) => heard.Add(e.PropertyName);
                order.Shipped += (sender, e) => heard.Add("Shipped");

                // Setting Bob on each copy must leave heard empty and the original still Ada,
                // which shows that subscribers and state stayed with the original.
                foreach (var copy in new[] {ProjectionCloneUtility.Clone(order), (IOrder) ((ICloneable) order).Clone()})
                {
                    Assert.NotSame(order, copy);
                    Assert.Same(order.GetType(), copy.GetType());
                    Assert.Equal("Ada", copy.Name);
                    Assert.Equal("new", copy.Status);
                    Assert.Equal(3m, copy.Price.Value);
                    // Total is a getter-only amount, so a different instance holding the same
                    // value shows the copy is deep.
                    Assert.NotSame(order.Total, copy.Total);
                    Assert.Equal(7m, copy.Total.Value);
                    copy.Name = "Bob";
                }

                Assert.Empty(heard);
                Assert.Equal("Ada", order.Name);
            }
        }

        [Fact]
        public void PackedNamesResolveToTheGeneratedAssemblies()
        {
            var shared = ARLiveDynamicType<IOrder>.NewInstance().GetType().Assembly;
            var ordered = ARLiveDynamicType<IOrder>.NewOrderedInstance().GetType().Assembly;
            var resolve = new DynamicAssemblyResolver().ResolveEventHandler;

            Assert.Same(shared, resolve(null, new ResolveEventArgs(shared.FullName)));
            // The ordered assembly is reached through its name helper and ResolveAssembly instead
            // of the event handler.
            Assert.Same(ordered, NameResolverExtensions.GetOrderedDynamicTypeAssemblyName(typeof (IOrder))
                .ResolveAssembly(typeof (ARLiveDynamicType<>)));
            // An assembly that the code did not generate resolves to null.
            Assert.Null(resolve(null, new ResolveEventArgs(typeof (Assert).Assembly.FullName)));

            // The contract's assembly "System" is found by its whole simple name, not by the
            // "System.Core" loaded before it.
            var notifying = ARLiveDynamicType<INotifyPropertyChanged>.NewInstance().GetType().Assembly;
            Assert.Same(notifying, resolve(null, new ResolveEventArgs(notifying.FullName)));
        }
    }
}
