/*
 * Builds once, in the static constructor, a sorted map from ISO currency code to a RegionInfo for
 * a culture using that currency. Lookups index the map directly, so an unknown code throws
 * KeyNotFoundException. RegionInfos exposes that same dictionary instance.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ZendeBex.BusinessLayer
{
    public class Currency
    {
        private static SortedDictionary<string, RegionInfo> _regionInfos;
        static Currency()
        {
            CultureInfo[] cInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            _regionInfos = new SortedDictionary<string, RegionInfo>();
            foreach (CultureInfo cInfo in cInfos)
            {
                var rInfo = new RegionInfo(cInfo.Name);
                // Several cultures share a currency, such as EUR, and only the first one
                // enumerated is kept.
                if (!_regionInfos.ContainsKey(rInfo.ISOCurrencySymbol))
                    _regionInfos.Add(rInfo.ISOCurrencySymbol, rInfo);
            }
        }
        public static RegionInfo GetRegionInfoByCurrencyCode(string currencyCode)
        {
            return _regionInfos[currencyCode];
        }
        public static SortedDictionary<string, RegionInfo> RegionInfos
        {
            get
            {
                return _regionInfos;
            }
        }
    }

}
