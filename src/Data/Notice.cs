/*
 * Carries one notice's text, its two dates and an int time.
 */
using System;

namespace SelraNex.Data
{
    public class Notice
    {
        public string data { get; set; }
        public DateTime date { get; set; }
        public DateTime maxtime { get; set; }
        public int time { get; set; }
    }
}
