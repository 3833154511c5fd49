/*
 * Serializable concrete class that the type creator substitutes for IAmount properties.
 */
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.ARLive.Dynamic
{
    [Serializable]
    public class Amount : IAmount
    {
        public int CompareTo(object obj)
        {
            var iAmount = obj as IAmount;
            // Any argument that is not an IAmount, including null, throws instead of sorting
            // first; the currency fields never affect the ordering.
            if (iAmount == null)
            {
                throw new ArgumentException("Object is not an Amount object");
            }

            return Value.CompareTo(iAmount.Value);
        }

        #region IAmount Members

        public int? ForeignCurrencyId { get; set; }
        public decimal? CurrencyExchangeRate { get; set;}
        public decimal Value { get; set; }
        public decimal ValueInLocalCurrency { get; set; }

        #endregion
    }
}
