/*
 * Wraps every call to a remote JSON-over-HTTP service used to read and save location options,
 * price settings, notices, exchange rates and user accounts. Each public method builds a JObject,
 * runs it through Encryption.Encrypt (some payloads are also LZMA-compressed first), wraps the
 * result under "Token", "LoginToken" or "Command", and sends it through postData, which decrypts
 * the reply's "response" field. Replies are then checked for the text "result" to tell a status
 * object from a data payload, and mapped into User, Location, Currency, Notice, FPUser or
 * ExCurrency objects. Calls after Login read MainWindow.user.Token, so they need a logged-in user
 * stored there. UpdateCurrentExRates also writes into the shared ExchangeRates store and
 * MainWindow.notices.
 */
using FiyatPanosu.Data.SevenZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace SelraNex.Data
{
    class PaneService
    {
        /// <summary>
        /// Read once when the type is first used, so changing FPSERVICE_URL later has no effect.
        /// The value must end with a slash, because postData appends the method name directly,
        /// giving for example ".../FPService.svc/LoginAdmin".
        /// </summary>
        private static readonly string MainUrl = Environment.GetEnvironmentVariable("FPSERVICE_URL") ?? "http://fpservice.example/FPService.svc/";
        private static readonly string TestMainUrl = "http://test.fpservice.example/FPService/FPService.svc/";

        /// <summary>
        /// Sends the credentials to "LoginAdmin" and builds a User from the reply. It throws on a
        /// connection failure, a missing "result", result "0" (the message is the server's "desc"),
        /// or an isAdmin value that Convert.ToBoolean cannot read.
        /// </summary>
        public static User Login(string username, string password)
        {


            

            string method = "LoginAdmin";
            var jo = new JObject();
            jo.Add("UserName", username);
            jo.Add("Password", password);
            // The timestamp is taken in UTC with a fixed day-month-year pattern and sits inside
            // the encrypted token, so each login token differs even for the same credentials.
            jo.Add("DateTime", DateTime.UtcNow.ToString("dd-MM-yyyy HH:mm:ss"));
            string st1 = Encryption.Encrypt(jo.ToString());


            var pdata = new JObject();
            pdata.Add("LoginToken", st1);


            string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception ex)
            {
                // Only this method keeps the original exception text; the other methods replace it
                // with a fixed message.
                throw new Exception("Bağlantı Hatası / " + ex.Message);
            }




            // This is a substring test on the decrypted text, not a key lookup, so any reply that
            // contains the word "result" anywhere takes this branch.
            if (st.Contains("result"))
            {
                JObject jn = JObject.Parse(st);
                string result = jn.GetValue("result")?.ToString() ?? "";

                if (result == "0")
                {
                    throw new Exception(jn.GetValue("desc")?.ToString() ?? "");
                }
                else
                {
                    string Token = jn.GetValue("Token")?.ToString() ?? "";
                    string Name = jn.GetValue("Name")?.ToString() ?? "";
                    string Title = jn.GetValue("Title")?.ToString() ?? "";
                    // Convert.ToBoolean accepts "True"/"False" in any case. A missing isAdmin
                    // turns into "", which throws a FormatException and fails the login even after
                    // the server accepted it.
                    bool isAdmin = Convert.ToBoolean(jn.GetValue("isAdmin")?.ToString() ?? "");
                    // The server's Title is stored as KeyName. That KeyName is the key the other
                    // methods send to pick a location.
                    return new User() { Name =Name, KeyName=Title, Token = Token, isAdmin = isAdmin };
                }
            }
            else
            {
                throw new Exception("Giriş Başarısız");
            }
        }
        /// <summary>
        /// Fetches one location's settings and currency rows by KeyName. Here, unlike Login, a
        /// reply that contains "result" is always treated as an error. A normal reply carries "u"
        /// (an update counter) and "o" (the compressed settings JSON).
        /// </summary>
        public static Location GetOptions(string KeyName)
        {
            string method = "GetOptions";
            var jo = new JObject();
            jo.Add("KeyName", KeyName);
            string st1 = Encryption.Encrypt(jo.ToString());


            var pdata = new JObject();
            pdata.Add("Command", st1);


            string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception)
            {
                throw new Exception("Bağlantı Hatası");
            }




            if (st.Contains("result"))
            {
                string desc = "";
                try
                {
                    // If the error text is not valid JSON, the parse failure is swallowed and the
                    // exception is thrown with an empty message.
                    desc = JObject.Parse(st).GetValue("desc")?.ToString() ?? "";
                }
                catch
                {

                }

                throw new Exception(desc);
            }
            else
            {
                var jn = JObject.Parse(st);
                // Convert.ToInt32 on a missing token gets null and returns 0. The value is kept as
                // LastUp, which UpdateCurrentExRates compares with the server's newer counter.
                var lastUp = Convert.ToInt32(jn.GetValue("u"));

                // Only the "o" field is compressed; the outer reply is plain JSON.
                var desp = SevenZip.DecompressStringLZMA(jn.GetValue("o")?.ToString() ?? "");

                JObject jr = JObject.Parse(desp);
                var loc = new Location();
                loc.RefreshTimer = Convert.ToInt32(jr.GetValue("RefreshTimer"));
                loc.Name = jr.GetValue("Name")?.ToString() ?? "";
                loc.BaseCode = jr.GetValue("BaseCode")?.ToString() ?? "";
                loc.Explanation = jr.GetValue("Explanation")?.ToString() ?? "";
                loc.Providence = jr.GetValue("Providence")?.ToString() ?? "";
                loc.District = jr.GetValue("District")?.ToString() ?? "";
                // Decimals arrive formatted for the "tr" culture, where the comma is the decimal
                // separator, so "12,5" parses to 12.5. A missing field becomes "", which throws a
                // FormatException.
                loc.HasAlis = Convert.ToDouble(jr.GetValue("HasAlis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                loc.HasSatis = Convert.ToDouble(jr.GetValue("HasSatis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                loc.UsdAlis = Convert.ToDouble(jr.GetValue("UsdAlis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                loc.UsdSatis = Convert.ToDouble(jr.GetValue("UsdSatis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                loc.EurAlis = Convert.ToDouble(jr.GetValue("EurAlis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                loc.EurSatis = Convert.ToDouble(jr.GetValue("EurSatis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                loc.LastUp = lastUp;
                // The date must match "dd-MM-yyyy HH:mm:ss" exactly, for example "05-03-2021
                // 14:07:09"; any other shape throws.
                loc.LastUpdate = DateTime.ParseExact(jr.GetValue("LastUpdate")?.ToString() ?? "", "dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("tr"));
                // ToString works whether "Currencies" is a nested array or a string that holds
                // JSON; both come out as array text that JArray can parse.
                var ssj = JArray.Parse(jr.GetValue("Currencies")?.ToString() ?? "");

                var allc = new List<Currency>();
                foreach (JObject jrx in ssj)
                {
                    Currency cur = new Currency();
                    cur.Name = jrx.GetValue("n")?.ToString() ?? "";
                    cur.Explanation = jrx.GetValue("e")?.ToString() ?? "";
                    // These short keys are the same ones SaveLocation writes, so the two lists
                    // have to be changed together.
                    cur.Line = Convert.ToInt32(jrx.GetValue("l")?.ToString() ?? "");
                    cur.isAuto = Convert.ToBoolean(jrx.GetValue("ia")?.ToString() ?? "");
                    cur.FixedHas = Convert.ToBoolean(jrx.GetValue("f")?.ToString() ?? "");
                    cur.UseTl = Convert.ToBoolean(jrx.GetValue("u")?.ToString() ?? "");
                    cur.AlisYuvarla = Convert.ToInt32(jrx.GetValue("ay")?.ToString() ?? "");
                    cur.SatisYuvarla = Convert.ToInt32(jrx.GetValue("sy")?.ToString() ?? "");
                    cur.AlisMilyem = Convert.ToDouble(jrx.GetValue("af")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                    cur.SatisMilyem = Convert.ToDouble(jrx.GetValue("sf")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                    allc.Add(cur);
                }

                // The rows are sorted by Line, so callers get them in display order whatever order
                // the server sent.
                loc.Currencies = allc.OrderBy(x => x.Line).ToList();

                return loc;
            }

        }

        /// <summary>
        /// Returns the notices for a location. Result "0" throws with the server's "desc", result
        /// "2" gives an empty list, and any other result value means "notices" holds an
        /// LZMA-compressed JSON array.
        /// </summary>
        public static List<Notice> GetNotices(string KeyName)
        {
            string method = "GetNotices";
            var jo = new JObject();
            jo.Add("KeyName", KeyName);
            string st1 = Encryption.Encrypt(jo.ToString());


            var pdata = new JObject();
            pdata.Add("Command", st1);


            string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception)
            {
                throw new Exception("Bağlantı Hatası");
            }




            if (st.Contains("result"))
            {
                JObject jo2 = JObject.Parse(st);
                string result = jo2.GetValue("result")?.ToString() ?? "";


                if (result == "0")
                {
                    string desc = jo2.GetValue("desc")?.ToString() ?? "";
                    throw new Exception(desc);
                }
                else if (result == "2")
                {
                    return new List<Notice>();
                }
                else
                {
                    List<Notice> notices = new List<Notice>();
                    // Each entry needs "time" as an integer and "date" and "max" in the exact date
                    // pattern; any missing or malformed one aborts the whole list.
                    JArray ja = JArray.Parse(SevenZip.DecompressStringLZMA(jo2.GetValue("notices")?.ToString() ?? ""));
                    foreach (JObject jr in ja)
                    {
                        Notice n = new Notice();
                        n.data = jr.GetValue("data")?.ToString() ?? "";
                        n.time = Convert.ToInt32(jr.GetValue("time")?.ToString() ?? "");
                        n.date = DateTime.ParseExact(jr.GetValue("date")?.ToString() ?? "", "dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("tr"));
                        n.maxtime = DateTime.ParseExact(jr.GetValue("max")?.ToString() ?? "", "dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("tr"));
                        notices.Add(n);
                    }
                    return notices;
                }
            }
            else
            {
                // A reply without "result" counts as an error here, the opposite of GetOptions.
                string desc = "";
                try
                {
                    desc = JObject.Parse(st).GetValue("desc")?.ToString() ?? "";
                }
                catch
                {

                }

                throw new Exception(desc);
            }

        }
        /// <summary>
        /// Lists every location visible to the logged-in admin, including Id and KeyName, which
        /// GetOptions does not return.
        /// </summary>
        public static List<Location> GetLocations()
        {
            string method = "GetLocations";
            var jo = new JObject();
            // This dereferences MainWindow.user, so it throws if Login's User has not been stored
            // there first.
            jo.Add("Token", MainWindow.user.Token);
            string st1 = Encryption.Encrypt(jo.ToString());


            var pdata = new JObject();
            pdata.Add("Token", st1);


            string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception)
            {
                throw new Exception("Bağlantı Hatası");
            }




            if (st.Contains("result"))
            {
                JObject jo2 = JObject.Parse(st);
                string result = jo2.GetValue("result")?.ToString() ?? "";


                if (result == "0")
                {
                    string desc = jo2.GetValue("desc")?.ToString() ?? "";
                    throw new Exception(desc);
                }
                else if (result == "2")
                {
                    // Result "2" returns null here rather than an empty list, so callers must
                    // check for null before iterating.
                    return null;
                }
                else
                {
                    List<Location> locs = new List<Location>();
                    // Unlike GetNotices and GetUsers, the "res" array is read directly without
                    // decompression.
                    JArray ja = JArray.Parse(jo2.GetValue("res")?.ToString() ?? "");
                    foreach (JObject jr in ja)
                    {
                        Location loc = new Location();
                        loc.Id = Convert.ToInt32(jr.GetValue("Id"));
                        loc.RefreshTimer = Convert.ToInt32(jr.GetValue("RefreshTimer"));
                        loc.Name = jr.GetValue("Name")?.ToString() ?? "";
                        loc.KeyName = jr.GetValue("KeyName")?.ToString() ?? "";
                        loc.BaseCode = jr.GetValue("BaseCode")?.ToString() ?? "";
                        loc.Explanation = jr.GetValue("Explanation")?.ToString() ?? "";
                        loc.Providence = jr.GetValue("Providence")?.ToString() ?? "";
                        loc.District = jr.GetValue("District")?.ToString() ?? "";
                        loc.HasAlis = Convert.ToDouble(jr.GetValue("HasAlis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                        loc.HasSatis = Convert.ToDouble(jr.GetValue("HasSatis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                        loc.UsdAlis = Convert.ToDouble(jr.GetValue("UsdAlis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                        loc.UsdSatis = Convert.ToDouble(jr.GetValue("UsdSatis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                        loc.EurAlis = Convert.ToDouble(jr.GetValue("EurAlis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                        loc.EurSatis = Convert.ToDouble(jr.GetValue("EurSatis")?.ToString() ?? "", CultureInfo.GetCultureInfo("tr"));
                        // Currencies and LastUp stay unset here; only GetOptions fills them.
                        loc.LastUpdate = DateTime.ParseExact(jr.GetValue("LastUpdate")?.ToString() ?? "", "dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("tr"));
                        locs.Add(loc);
                    }

                    return locs;
                }
            }
            else
            {
                string desc = "";
                try
                {
                    desc = JObject.Parse(st).GetValue("desc")?.ToString() ?? "";
                }
                catch
                {

                }

                throw new Exception(desc);
            }

        }

        /// <summary>
        /// Saves one location's settings through "SetOptions". The payload mirrors what GetOptions
        /// reads, so a saved location can be read back with the same keys. Returns the server's
        /// "desc" on any result other than "0".
        /// </summary>
        public static string SaveLocation(Location loc)
        {
            string method = "SetOptions";
            var jo = new JObject();
            jo.Add("Token", MainWindow.user.Token);

            var alo = new JObject();
            alo.Add("KeyName", loc.KeyName);
  
            JArray jd = new JArray();

            // loc.Currencies must not be null, because foreach would throw before anything is
            // sent.
            foreach (Currency cur in loc.Currencies)
            {
                var newjd = new JObject();
                newjd.Add("n", cur.Name);
                newjd.Add("e", cur.Explanation);
                newjd.Add("l", cur.Line);
                newjd.Add("ia", cur.isAuto);
                newjd.Add("f", cur.FixedHas);
                newjd.Add("u", cur.UseTl);
                newjd.Add("ay", cur.AlisYuvarla);
                newjd.Add("sy", cur.SatisYuvarla);
                // Written as "tr"-culture strings, so 12.5 becomes "12,5", matching how GetOptions
                // parses them.
                newjd.Add("af", cur.AlisMilyem.ToString(CultureInfo.GetCultureInfo("tr")));
                newjd.Add("sf", cur.SatisMilyem.ToString(CultureInfo.GetCultureInfo("tr")));
                jd.Add(newjd);
            }

            var jdo = new JObject();
            jdo.Add("RefreshTimer", loc.RefreshTimer);
            jdo.Add("Name", loc.Name);
            jdo.Add("BaseCode", loc.BaseCode);
            jdo.Add("Explanation", loc.Explanation);
            jdo.Add("Providence", loc.Providence);
            jdo.Add("District", loc.District);
            jdo.Add("HasAlis", loc.HasAlis.ToString(CultureInfo.GetCultureInfo("tr")));
            jdo.Add("HasSatis", loc.HasSatis.ToString(CultureInfo.GetCultureInfo("tr")));
            jdo.Add("UsdAlis", loc.UsdAlis.ToString(CultureInfo.GetCultureInfo("tr")));
            jdo.Add("UsdSatis", loc.UsdSatis.ToString(CultureInfo.GetCultureInfo("tr")));
            jdo.Add("EurAlis", loc.EurAlis.ToString(CultureInfo.GetCultureInfo("tr")));
            jdo.Add("EurSatis", loc.EurSatis.ToString(CultureInfo.GetCultureInfo("tr")));
            // The stored LastUpdate is always the local time of this save; the value in
            // loc.LastUpdate is ignored.
            jdo.Add("LastUpdate", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
            jdo.Add("Currencies", jd);
           

            // The settings object is embedded as a JSON string, not as a nested object, which
            // matches GetOptions reading "o" as text (though without the LZMA step).
            alo.Add("o", jdo.ToString());
            
            // The token and the command are encrypted separately and sent as two fields, so the
            // server can check the token without the command.
            string st1 = Encryption.Encrypt(jo.ToString());
            string st2 = Encryption.Encrypt(alo.ToString());

            var pdata = new JObject();
            pdata.Add("Token", st1);
            pdata.Add("Command", st2);


            string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception)
            {
                throw new Exception("Bağlantı Hatası");
            }

         



            if (st.Contains("result"))
            {
                JObject jo3 = JObject.Parse(st);
                string result = jo3.GetValue("result")?.ToString() ?? "";

                if (result == "0")
                {
                    string desc = jo3.GetValue("desc")?.ToString() ?? "";
                    throw new Exception(desc);
                }
                else if (result == "1")
                {

                    // Both non-error branches return the same "desc"; the result code is not
                    // passed to the caller.
                    return jo3.GetValue("desc")?.ToString() ?? "";
                }
                else
                {
                    return jo3.GetValue("desc")?.ToString() ?? "";
                }
            }
            else
            {
                string desc = "";
                try
                {
                    desc =JObject.Parse(st).GetValue("desc")?.ToString() ?? "";
                }
                catch
                {

                }

                throw new Exception(desc);
            }
        }

        /// <summary>
        /// Sends the full location list to "SaveLocations" in one request. Each entry carries Id
        /// and KeyName so the server can match existing rows. The array goes as a JSON string and
        /// is not compressed.
        /// </summary>
        public static string SaveLocations(List<Location> locs)
        {
            string method = "SaveLocations";
            var jo = new JObject();
            jo.Add("Token", MainWindow.user.Token);


            var alo = new JObject();
          
            JArray jd = new JArray();

            foreach (var loc in locs)
            {
                var jdo = new JObject();
                jdo.Add("Id", loc.Id);
                jdo.Add("KeyName", loc.KeyName);
                jdo.Add("RefreshTimer", loc.RefreshTimer);
                jdo.Add("Name", loc.Name);
                jdo.Add("BaseCode", loc.BaseCode);
                jdo.Add("Explanation", loc.Explanation);
                jdo.Add("Providence", loc.Providence);
                jdo.Add("District", loc.District);
                jdo.Add("HasAlis", loc.HasAlis.ToString(CultureInfo.GetCultureInfo("tr")));
                jdo.Add("HasSatis", loc.HasSatis.ToString(CultureInfo.GetCultureInfo("tr")));
                jdo.Add("UsdAlis", loc.UsdAlis.ToString(CultureInfo.GetCultureInfo("tr")));
                jdo.Add("UsdSatis", loc.UsdSatis.ToString(CultureInfo.GetCultureInfo("tr")));
                jdo.Add("EurAlis", loc.EurAlis.ToString(CultureInfo.GetCultureInfo("tr")));
                jdo.Add("EurSatis", loc.EurSatis.ToString(CultureInfo.GetCultureInfo("tr")));
                // A location with no LastUpdate is sent with a date 100 years before now, so the
                // field is never empty and still matches the date pattern.
                jdo.Add("LastUpdate", loc.LastUpdate != null ? loc.LastUpdate.Value.ToString("dd-MM-yyyy HH:mm:ss") : DateTime.Now.AddYears(-100).ToString("dd-MM-yyyy HH:mm:ss"));
                jd.Add(jdo);
            }


            alo.Add("o", jd.ToString());

            string st1 = Encryption.Encrypt(jo.ToString());
            string st2 = Encryption.Encrypt(alo.ToString());

            var pdata = new JObject();
            pdata.Add("Token", st1);
            pdata.Add("Command", st2);


            string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception)
            {
                throw new Exception("Bağlantı Hatası");
            }





            if (st.Contains("result"))
            {
                JObject jo3 = JObject.Parse(st);
                string result = jo3.GetValue("result")?.ToString() ?? "";

                if (result == "0")
                {
                    string desc = jo3.GetValue("desc")?.ToString() ?? "";
                    throw new Exception(desc);
                }

                else
                {
                    return jo3.GetValue("desc")?.ToString() ?? "";
                }
            }
            else
            {
                string desc = "";
                try
                {
                    desc = JObject.Parse(st).GetValue("desc")?.ToString() ?? "";
                }
                catch
                {

                }

                throw new Exception(desc);
            }
        }



        /// <summary>
        /// Adds one notice to the location named by loc and returns the server's "desc" unless the
        /// result is "0". The keys written here ("data", "date", "max", "time") are the ones
        /// GetNotices reads back.
        /// </summary>
        public static string AddNotice(string loc, Notice ntc)
        {
            string method = "AddNotice";
            var jo = new JObject();
            jo.Add("Token", MainWindow.user.Token);
            var alo = new JObject();
            alo.Add("KeyName",loc);

            var jdo = new JObject();
            jdo.Add("data", ntc.data);
            jdo.Add("date", ntc.date.ToString("dd-MM-yyyy HH:mm:ss"));
            jdo.Add("max", ntc.maxtime.ToString("dd-MM-yyyy HH:mm:ss"));
            // time is sent as a string; GetNotices converts it back with Convert.ToInt32.
            jdo.Add("time", ntc.time.ToString());

            alo.Add("o", jdo.ToString());

            string st1 = Encryption.Encrypt(jo.ToString());
            string st2 = Encryption.Encrypt(alo.ToString());

            var pdata = new JObject();
            pdata.Add("Token", st1);
            pdata.Add("Command", st2);


            string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception)
            {
                throw new Exception("Bağlantı Hatası");
            }





            if (st.Contains("result"))
            {
                JObject jo3 = JObject.Parse(st);
                string result = jo3.GetValue("result")?.ToString() ?? "";

                if (result == "0")
                {
                    string desc = jo3.GetValue("desc")?.ToString() ?? "";
                    throw new Exception(desc);
                }

                else
                {
                    return jo3.GetValue("desc")?.ToString() ?? "";
                }
            }
            else
            {
                string desc = "";
                try
                {
                    desc = JObject.Parse(st).GetValue("desc")?.ToString() ?? "";
                }
                catch
                {

                }

                throw new Exception(desc);
            }
        }
        /// <summary>
        /// Fetches the current rate list for a location and merges it into ExchangeRates, then
        /// refreshes MainWindow.notices when needed. It throws on a connection failure, on any
        /// reply containing "result", or on a malformed rate record.
        /// </summary>
        public static void UpdateCurrentExRates(string KeyName)
        {

            string method = "GetCurrentList2";

            var jo = new JObject();
            jo.Add("KeyName", KeyName);
            // This timestamp uses local time and the default tr-TR date format, unlike the UTC
            // fixed pattern in Login.
            jo.Add("DateTime", DateTime.Now.ToString(CultureInfo.GetCultureInfo("tr-TR")));
            string st1 = Encryption.Encrypt(jo.ToString());


            var pdata = new JObject();
            pdata.Add("Command", st1);


             string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception)
            {
                throw new Exception("Bağlantı Hatası");
            }


            // Here the whole decrypted reply is the compressed payload, not a field inside a JSON
            // object.
            if (!st.Contains("result"))
            {
                string sp = SevenZip.DecompressStringLZMA(st);
                JObject js = JObject.Parse(sp);
                string rever = js.GetValue("c")?.ToString() ?? "";
                int lastUp = Convert.ToInt32(js.GetValue("u"));
               

                // "c" packs all rates into one string: records are separated by 'w' and fields by
                // 'q'. For example "AqBq1,5q..." gives one record whose first fields are "A", "B"
                // and "1,5".
                string[] rates = rever.Split(new char[] { 'w' });
                foreach (string rate in rates)
                {
                    // Empty pieces, such as the one left after a trailing 'w', are skipped. A
                    // record with fewer than 12 fields throws an IndexOutOfRangeException and
                    // stops the update partway, leaving earlier records already stored.
                    if (rate != "")
                    {
                        string[] itms = rate.Split(new char[] { 'q' });
                        var ex = new ExCurrency();
                        ex.aciklama = itms[0];
                        ex.sembol = itms[1];
                        // Indexes 2 to 9 are decimals in tr-TR format, index 10 is text and index
                        // 11 is a date in the fixed pattern.
                        ex.alis =  Convert.ToDecimal(itms[2], CultureInfo.GetCultureInfo("tr-TR"));
                        ex.satis = Convert.ToDecimal(itms[3], CultureInfo.GetCultureInfo("tr-TR"));
                        ex.gunlukyuzde =  Convert.ToDecimal(itms[4], CultureInfo.GetCultureInfo("tr-TR"));
                        ex.dunkukapanis = Convert.ToDecimal(itms[5], CultureInfo.GetCultureInfo("tr-TR"));
                        ex.son =  Convert.ToDecimal(itms[6], CultureInfo.GetCultureInfo("tr-TR"));
                        ex.fark =  Convert.ToDecimal(itms[7], CultureInfo.GetCultureInfo("tr-TR"));
                        ex.dusuk =  Convert.ToDecimal(itms[8], CultureInfo.GetCultureInfo("tr-TR"));
                        ex.yuksek = Convert.ToDecimal(itms[9], CultureInfo.GetCultureInfo("tr-TR"));
                        ex.simge = itms[10];
                        ex.tarih = DateTime.ParseExact(itms[11], "dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("tr"));
                        // The previous lastalis and lastsatis for the same symbol are carried
                        // over, so SetEx replaces the entry without losing them. A symbol seen for
                        // the first time starts them at zero.
                        var exc = ExchangeRates.GetEx(ex.sembol);
                        if (exc != null)
                        {
                            ex.lastalis = exc.lastalis;
                            ex.lastsatis = exc.lastsatis;
                        }
                        else
                        {
                            ex.lastalis = decimal.Zero;
                            ex.lastsatis = decimal.Zero;
                        }
                        ExchangeRates.SetEx(ex);
                    }

                }

                // Notices are refetched when no location is loaded, when no notices are held yet,
                // or when the server counter has moved past the one GetOptions stored. For
                // example, LastUp 5 and u 6 triggers a reload, while 6 and 6 does not.
                if (MainWindow.loc == null || MainWindow.loc.LastUp < lastUp || MainWindow.notices == null)
                {
                    MainWindow.notices = GetNotices(KeyName);
                }
                
            }
            else
            {
                string desc = "";
                try
                {
                    JObject jo2 = JObject.Parse(st);
                    desc = jo2.GetValue("desc")?.ToString() ?? "";
                }
                catch
                {

                }

                throw new Exception(desc);
            }

        }


        /// <summary>
        /// Loads the user accounts of one location. Result "0" throws, result "2" gives an empty
        /// list, and otherwise "users" holds an LZMA-compressed JSON array.
        /// </summary>
        public static List<FPUser> GetUsers(string KeyName)
        {
            string method = "GetAllUsers";
            var jo = new JObject();
            jo.Add("Token", MainWindow.user.Token);
            string st1 = Encryption.Encrypt(jo.ToString());

            var alo = new JObject();
            alo.Add("KeyName", KeyName);
            string st2 = Encryption.Encrypt(alo.ToString());

            var pdata = new JObject();
            pdata.Add("Token", st1);
            pdata.Add("Command", st2);


            string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception)
            {
                throw new Exception("Bağlantı Hatası");
            }




            if (st.Contains("result"))
            {
                JObject jo2 = JObject.Parse(st);
                string result = jo2.GetValue("result")?.ToString() ?? "";

                if (result == "0")
                {
                    string desc = jo2.GetValue("desc")?.ToString() ?? "";
                    throw new Exception(desc);
                }
                else if (result == "2")
                {
                    return new List<FPUser>();
                }
                else
                {
                    var users = new List<FPUser>();
                    JArray ja = JArray.Parse(SevenZip.DecompressStringLZMA(jo2.GetValue("users")?.ToString() ?? ""));
                    foreach (JObject jr in ja)
                    {
                        var usr = new FPUser();
                        // ID and MobileCount must be present as integers; Convert.ToInt32("")
                        // throws FormatException.
                        usr.ID = Convert.ToInt32(jr.GetValue("ID")?.ToString() ?? "");
                        usr.MobileCount = Convert.ToInt32(jr.GetValue("MobileCount")?.ToString() ?? "");
                        // All four dates must be present in the exact pattern. SaveUsers writes
                        // "01-01-1900 12:00:00" for empty ones, so those parse back as that date
                        // rather than as null.
                        usr.RegisterDate = DateTime.ParseExact(jr.GetValue("RegisterDate")?.ToString() ?? "", "dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("tr"));
                        usr.LastPayDay = DateTime.ParseExact(jr.GetValue("LastPayDay")?.ToString() ?? "", "dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("tr"));
                        usr.LastPC = DateTime.ParseExact(jr.GetValue("LastPC")?.ToString() ?? "", "dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("tr"));
                        usr.LastMobile = DateTime.ParseExact(jr.GetValue("LastMobile")?.ToString() ?? "", "dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("tr"));
                        usr.canMobile = Convert.ToBoolean(jr.GetValue("canMobile")?.ToString() ?? "");
                        usr.isActive = Convert.ToBoolean(jr.GetValue("isActive")?.ToString() ?? "");
                        usr.Username = jr.GetValue("Username")?.ToString() ?? "";
                        usr.Password = jr.GetValue("Password")?.ToString() ?? "";
                        usr.PhoneNumber = jr.GetValue("PhoneNumber")?.ToString() ?? "";
                        usr.Explaination = jr.GetValue("Explaination")?.ToString() ?? "";
                        usr.Title = jr.GetValue("Title")?.ToString() ?? "";
                        usr.AppVersion = jr.GetValue("AppVersion")?.ToString() ?? "";
                        usr.MobileVersion = jr.GetValue("MobileVersion")?.ToString() ?? "";
                        usr.phoneInfo = jr.GetValue("phoneInfo")?.ToString() ?? "";
                        usr.MachineName = jr.GetValue("MachineName")?.ToString() ?? "";
                        usr.WinVersion = jr.GetValue("WinVersion")?.ToString() ?? "";

                        users.Add(usr);
                    }
                    return users;
                }
            }
            else
            {
                string desc = "";
                try
                {
                    desc = JObject.Parse(st).GetValue("desc")?.ToString() ?? "";
                }
                catch
                {

                }

                throw new Exception(desc);
            }
        }
        /// <summary>
        /// Replaces the user list of location loc through "SaveUsers" and returns the server's
        /// "desc" unless the result is "0". Unlike the location saves, the array is LZMA-compressed
        /// before encryption.
        /// </summary>
        public static string SaveUsers(string loc, List<FPUser> usrs)
        {
            string method = "SaveUsers";
            var jo = new JObject();
            jo.Add("Token", MainWindow.user.Token);

            var alo = new JObject();

            alo.Add("KeyName", loc);

            JArray jd = new JArray();

            foreach (var usr in usrs)
            {
                var newjd = new JObject();
                newjd.Add("ID", usr.ID);
                // Null strings are sent as "" so every key is always present for the server.
                newjd.Add("Username", usr.Username ?? "");
                newjd.Add("Password", usr.Password ?? "");
                newjd.Add("PhoneNumber", usr.PhoneNumber ?? "");
                newjd.Add("Explaination", usr.Explaination ?? "");
                newjd.Add("Title", usr.Title ?? "");
                // bool.ToString gives "True" or "False", which Convert.ToBoolean in GetUsers reads
                // back.
                newjd.Add("isActive", usr.isActive.ToString());
                newjd.Add("RegisterDate", usr.RegisterDate.ToString("dd-MM-yyyy HH:mm:ss"));
                // Empty nullable dates are sent as a fixed 1900 date so the field always matches
                // the date pattern.
                newjd.Add("LastPayDay", usr.LastPayDay != null ? usr.LastPayDay.Value.ToString("dd-MM-yyyy HH:mm:ss") : "01-01-1900 12:00:00");
                newjd.Add("AppVersion", usr.AppVersion ?? "");
                newjd.Add("canMobile", usr.canMobile.ToString());
                newjd.Add("MobileVersion", usr.MobileVersion ?? "");
                newjd.Add("phoneInfo", usr.phoneInfo ?? "");
                newjd.Add("MobileCount", usr.MobileCount.ToString());
                newjd.Add("LastMobile", usr.LastMobile != null ? usr.LastMobile.Value.ToString("dd-MM-yyyy HH:mm:ss") : "01-01-1900 12:00:00");
                newjd.Add("LastPC", usr.LastPC != null ? usr.LastPC.Value.ToString("dd-MM-yyyy HH:mm:ss") : "01-01-1900 12:00:00");
                newjd.Add("MachineName", usr.MachineName ?? "");
                newjd.Add("WinVersion", usr.WinVersion ?? "");
                jd.Add(newjd);
            }

            alo.Add("o", SevenZip.CompressStringLZMA(jd.ToString()));

            string st1 = Encryption.Encrypt(jo.ToString());
            string st2 = Encryption.Encrypt(alo.ToString());

            var pdata = new JObject();
            pdata.Add("Token", st1);
            pdata.Add("Command", st2);


            string st;
            try
            {
                st = postData(method, pdata.ToString());
            }
            catch (Exception)
            {
                throw new Exception("Bağlantı Hatası");
            }





            if (st.Contains("result"))
            {
                JObject jo3 = JObject.Parse(st);
                string result = jo3.GetValue("result")?.ToString() ?? "";

                if (result == "0")
                {
                    string desc = jo3.GetValue("desc")?.ToString() ?? "";
                    throw new Exception(desc);
                }

                else
                {
                    return jo3.GetValue("desc")?.ToString() ?? "";
                }
            }
            else
            {
                string desc = "";
                try
                {
                    desc = JObject.Parse(st).GetValue("desc")?.ToString() ?? "";
                }
                catch
                {

                }

                throw new Exception(desc);
            }
        }



        /// <summary>
        /// Performs one synchronous POST: url is the service method name, and PostData is the JSON
        /// text already holding the encrypted fields. It returns the decrypted content of the
        /// reply's "response" field. Network errors and a reply without "response" surface as
        /// exceptions, which each caller wraps.
        /// </summary>
        private static string postData(string url, string PostData)
        {
           
            url = MainUrl + url;

            string resString = "";
            byte[] data = Encoding.UTF8.GetBytes(PostData);
            WebRequest request = WebRequest.Create(url);
            // The timeout is in milliseconds, so 300000 lets a call block for up to five minutes.
            request.Timeout = 300000;
            request.Method = "POST";
            request.ContentType = "application/json";
            // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII text is
            // sized correctly.
            request.ContentLength = data.Length;
            Stream stream = request.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();

            // response
            WebResponse response = request.GetResponse();
            stream = response.GetResponseStream();
            // Response json'ını okuyoruz
            StreamReader sr = new StreamReader(stream);
            string sresponse = sr.ReadToEnd();
            sr.Close();
            stream.Close();
            response.Close();

            // The reply body arrives as a quoted JSON string with escaped contents. These
            // replacements undo the escapes and strip the outer quotes. For example,
            // "{\"response\":\"X\"}" becomes {"response":"X"}, which JObject can parse.
            resString = sresponse.Replace("\\r", "\r").Replace("\\u000d", "\r").Replace("\\u000a", "\n").Replace("\\n", "\n").Replace("\\\"", "\"").TrimStart(new[] {'"'}).TrimEnd(new[] {'"'});
            JObject jo = JObject.Parse(resString);

            

            // A missing "response" passes "" to Decrypt; the decrypted text is what the callers
            // test for "result".
            resString = Encryption.Decrypt(jo.GetValue("response")?.ToString() ?? "");
            

            

            return resString;
        }
    }
}
