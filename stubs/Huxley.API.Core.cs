// Stand-in for the VALNEVIK.Huxley.API.Core library (not served by any registry here): the amount
// contracts that ARLive.Dynamic implements.
using System;

namespace VALNEVIK.Huxley.API.Core
{
    public interface IAmount : IComparable
    {
        int? ForeignCurrencyId { get; set; }
        decimal? CurrencyExchangeRate { get; set; }
        decimal Value { get; }
        decimal ValueInLocalCurrency { get; set; }
    }

    public interface IMutableAmount : IAmount
    {
        new decimal Value { get; set; }
    }
}
