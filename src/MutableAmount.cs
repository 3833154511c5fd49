/*
 * Serializable concrete class substituted for IMutableAmount properties, compared with any IAmount
 * by Value alone.
 */
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.ARLive.Dynamic
{
    [Serializable]
    public class MutableAmount : IMutableAmount
    {
        public int CompareTo(object obj)
        {
            var iAmount = obj as IAmount;
            if (iAmount == null)
            {
                throw new ArgumentException("Object is not an Amount object");
            }

            return Value.CompareTo(iAmount.Value);
        }

        #region IMutableAmount Members

        public int? ForeignCurrencyId { get; set; }
        public decimal? CurrencyExchangeRate { get; set; }
        /// <summary>
        /// The explicit IAmount getter forwards to the public settable Value, so writes made
        /// through IMutableAmount are seen by IAmount readers.
        /// </summary>
        decimal IAmount.Value { get { return Value; } }
        public decimal Value { get; set; }
        public decimal ValueInLocalCurrency { get; set; }

        #endregion
    }
}
