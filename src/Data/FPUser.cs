/*
 * Describes one account as plain settable properties with no logic of its own; LastPayDay, LastPC
 * and LastMobile may be null, unlike RegisterDate, which is a plain DateTime and stays
 * DateTime.MinValue when never set.
 */
using System;

namespace SelraNex.Data
{
    public class FPUser
    {
        public int ID { get; set; }
        public int MobileCount { get; set; }
        public DateTime RegisterDate { get; set; }
        public DateTime? LastPayDay { get; set; }
        public DateTime? LastPC { get; set; }
        public DateTime? LastMobile { get; set; }
        public bool canMobile { get; set; }
        public bool isActive { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string PhoneNumber { get; set; }
        public string Explaination { get; set; }
        public string Title { get; set; }
        public string AppVersion { get; set; }
        public string MobileVersion { get; set; }
        public string phoneInfo { get; set; }
        public string MachineName { get; set; }
        public string WinVersion { get; set; }
    }
}
