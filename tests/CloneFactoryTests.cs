/*
 * Checks the Copy extension, which builds an IRecord from a RecordSource whose properties have
 * different but convertible types. The conversions covered are Binary to byte[] and back, decimal?
 * into an amount's Value, int into an enum, object into string, and a DataMember name that maps
 * Count to Qty. A property pair that cannot convert must throw, unless the target property carries
 * IgnoreDataMember.
 */
using System;
using System.Data.Linq;
using Xunit;

namespace VALNEVIK.ARLive.Dynamic.Tests
{
    public class CloneFactoryTests
    {
        private static readonly RecordSource Source = new RecordSource
        {
            Name = "Ada",
            Quantity = 4,
            Stamp = new Binary(new byte[] {1, 2}),
            ChangeCtr = new Binary(new byte[] {9}),
            Blob = new byte[] {5},
            Total = 8.5m,
            Level = 1,
            Note = "fragile",
            Qty = 6
        };

        [Fact]
        public void CopyFillsEveryPropertyOfTheBase()
        {
            // The selector names a property to leave out, so Quantity stays at its default 0 while
            // Name is still copied.
            var withIgnored = Source.Copy<RecordSource, IRecord, IRecord>(x => x.Quantity);
            Assert.Equal(0, withIgnored.Quantity);
            Assert.Equal("Ada", withIgnored.Name);

            foreach (var record in new[]
            {
                Source.Copy<RecordSource, IRecord, IRecord>(),
                Source.Copy<RecordSource, IRecord, IRecord>(ARLiveDynamicType<IRecord>.NewOrderedInstance, new[] {"Note"})
            })
            {
                Assert.Equal("Ada", record.Name);
                Assert.Equal(4, record.Quantity);
                Assert.Equal(new byte[] {1, 2}, record.Stamp);
                Assert.Equal(new byte[] {9}, record.ChangeCtr);
                Assert.Equal(new Binary(new byte[] {5}), record.Blob);
                Assert.Equal(8.5m, record.Total.Value);
                Assert.Equal(Level.High, record.Level);
                // Count gets the 6 from the source's Qty, the name its DataMember attribute gives.
                Assert.Equal(6, record.Count);
            }
            // Note is checked only on a copy made without the name list.
            Assert.Equal("fragile", Source.Copy<RecordSource, IRecord, IRecord>().Note);
        }

        [Fact]
        public void MismatchedPropertiesThrowUnlessIgnored()
        {
            var exception = Assert.Throws<Exception>(() => Source.Copy<RecordSource, IMismatch, IMismatch>());
            // The message names the source and target properties and ends with a space.
            Assert.Equal("Cannot copy Source Name to Target Name. ", exception.Message);

            Assert.Equal(0, Source.Copy<RecordSource, IIgnoredMismatch, IIgnoredMismatch>().Name);
        }
    }
}
