/*
 * Holds one location's settings as plain properties, with its currencies in a list;
 * PaneService.GetOptions returns one, and the tests read BaseCode, HasAlis, UsdAlis, LastUp,
 * LastUpdate and Currencies from it, while Currencies stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace SelraNex.Data
{
    public class Location
    {
        public int Id { get; set; }
        public int RefreshTimer { get; set; }
        public int LastUp { get; set; }
        public string KeyName { get; set; }
        public string Name { get; set; }
        public string BaseCode { get; set; }
        public string Explanation { get; set; }
        public string Providence { get; set; }
        public string District { get; set; }
        public double HasAlis { get; set; }
        public double HasSatis { get; set; }
        public double UsdAlis { get; set; }
        public double UsdSatis { get; set; }
        public double EurAlis { get; set; }
        public double EurSatis { get; set; }
        public DateTime? LastUpdate { get; set; }
        public List<Currency> Currencies { get; set; }
    }
}
