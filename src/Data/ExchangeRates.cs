using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace SelraNex.Data
{
    /// <summary>
    /// The last rates that PaneService.UpdateCurrentExRates read, by symbol.
    /// </summary>
    static class ExchangeRates
    {
        private static readonly Dictionary<string, ExCurrency> rates = new Dictionary<string, ExCurrency>();

        public static ExCurrency EURTRY => GetEx("EURTRY");
        public static ExCurrency USDTRY => GetEx("USDTRY");

        public static ExCurrency GetEx(string sembol)
        {
            ExCurrency ex;
            return rates.TryGetValue(sembol, out ex) ? ex : null;
        }

        public static void SetEx(ExCurrency ex)
        {
            rates[ex.sembol] = ex;
        }

        /// <summary>
        /// Reads the rates (and the notices) of the user's location now, then every 5 seconds for
        /// whichever location the user has open then.
        /// </summary>
        public static void Setup()
        {
            PaneService.UpdateCurrentExRates(MainWindow.user.KeyName);
            DispatcherTimer refresher = new DispatcherTimer();
            refresher.Interval = new TimeSpan(0, 0, 0, 5, 0);
            refresher.Tick += delegate (object s1, EventArgs e1)
            {
                PaneService.UpdateCurrentExRates(MainWindow.user.KeyName);
            };
            refresher.Start();
        }
    }
}
