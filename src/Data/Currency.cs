/*
 * Holds one currency row of a location's settings as plain get/set properties; the tests expect a
 * location's Currencies listed in Line order.
 */
namespace SelraNex.Data
{
    public class Currency
    {
        public string Name { get; set; }
        public string Explanation { get; set; }
        public int Line { get; set; }
        public int AlisYuvarla { get; set; }
        public int SatisYuvarla { get; set; }
        public bool isAuto { get; set; }
        public bool FixedHas { get; set; }
        public bool UseTl { get; set; }
        public double AlisMilyem { get; set; }
        public double SatisMilyem { get; set; }
    }
}
