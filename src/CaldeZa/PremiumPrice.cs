/*
 * Serializable price paired with a currency code, both kept as strings.
 */
using System;
namespace CaldeZa
{
    [Serializable]
    public class PremiumPrice
    {
        public string price;
        public string currencyCode;
    }
}
