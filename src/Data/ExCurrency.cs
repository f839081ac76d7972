/*
 * Carries one symbol's rate snapshot as plain properties, with decimal amounts and a DateTime
 * stamp; ExchangeRates keys its table by sembol, so a later snapshot with the same sembol replaces
 * the earlier one.
 */
using System;

namespace SelraNex.Data
{
    public class ExCurrency
    {
        public string aciklama { get; set; }
        public string sembol { get; set; }
        public string simge { get; set; }
        public decimal alis { get; set; }
        public decimal satis { get; set; }
        public decimal gunlukyuzde { get; set; }
        public decimal dunkukapanis { get; set; }
        public decimal son { get; set; }
        public decimal fark { get; set; }
        public decimal dusuk { get; set; }
        public decimal yuksek { get; set; }
        public decimal lastalis { get; set; }
        public decimal lastsatis { get; set; }
        public DateTime tarih { get; set; }
    }
}
