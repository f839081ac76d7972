namespace SelraNex.Data
{
    public class User
    {
        public string Name { get; set; }
        public string KeyName { get; set; }
        /// <summary>
        /// Login fills Token; the tests expect it non-empty after an admin login.
        /// </summary>
        public string Token { get; set; }
        public bool isAdmin { get; set; }
    }
}
