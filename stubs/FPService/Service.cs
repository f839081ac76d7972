// Stand-in for the price board's web service (FPService.svc), which can't be reached from here. It
// answers each method that SelraNex's PaneService posts, in the form PaneService reads, from state
// held in memory and seeded at start from seed.json beside it.
using FiyatPanosu.Data.SevenZip;
using Newtonsoft.Json.Linq;
using SelraNex.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace FPService
{
    public class Service
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject state = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        // The sessions that LoginAdmin opened, by token: the account's Title and isAdmin.
        private readonly Dictionary<string, JObject> sessions = new Dictionary<string, JObject>();

        public Service(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/FPService.svc/";
            new Service(prefix).Start();
            Console.WriteLine("FPService: " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Answers the requests one at a time on a background thread.</summary>
        public void Start()
        {
            listener.Start();
            new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        private void Answer(HttpListenerContext context)
        {
            string answer;
            try
            {
                JObject request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                answer = Handle(context.Request.Url.Segments.Last(), request);
            }
            catch (Exception ex)
            {
                answer = Result("0", ex.Message);
            }
            byte[] body = Encoding.UTF8.GetBytes(new JObject { { "response", Encryption.Encrypt(answer) } }.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string Handle(string method, JObject request)
        {
            switch (method)
            {
                case "LoginAdmin":
                    {
                        JObject login = Open(request, "LoginToken");
                        Func<JToken, bool> fits = x => x["Username"]?.ToString() == login["UserName"]?.ToString() && x["Password"]?.ToString() == login["Password"]?.ToString();
                        JToken admin = state["Admins"].FirstOrDefault(fits);
                        JToken account = admin ?? state["Users"].FirstOrDefault(fits);
                        if (account == null) throw new Exception("Kullanıcı adı veya şifre hatalı");
                        string token = Guid.NewGuid().ToString("N");
                        sessions[token] = new JObject { { "Title", account["Title"] }, { "isAdmin", admin != null } };
                        return new JObject { { "result", "1" }, { "Token", token }, { "Name", account["Name"] ?? account["Username"] }, { "Title", account["Title"] }, { "isAdmin", admin != null } }.ToString();
                    }
                case "GetOptions":
                    {
                        JObject loc = Location(Open(request, "Command"));
                        return new JObject { { "u", loc["u"] }, { "o", SevenZip.CompressStringLZMA(loc.ToString()) } }.ToString();
                    }
                case "GetNotices":
                    {
                        JArray notices = (JArray)Location(Open(request, "Command"))["Notices"];
                        if (notices.Count == 0) return Result("2", "Duyuru yok");
                        return new JObject { { "result", "1" }, { "notices", SevenZip.CompressStringLZMA(notices.ToString()) } }.ToString();
                    }
                case "GetCurrentList2":
                    {
                        JObject loc = Location(Open(request, "Command"));
                        string rates = string.Join("w", state["Rates"].Select(x => string.Join("q", x.Values<string>())));
                        return SevenZip.CompressStringLZMA(new JObject { { "c", rates }, { "u", loc["u"] } }.ToString());
                    }
                case "GetLocations":
                    {
                        Session(request, true);
                        JArray locs = (JArray)state["Locations"];
                        if (locs.Count == 0) return Result("2", "Lokasyon yok");
                        return new JObject { { "result", "1" }, { "res", locs } }.ToString();
                    }
                case "SetOptions":
                case "AddNotice":
                    {
                        JObject session = Session(request, false);
                        JObject command = Open(request, "Command");
                        JObject loc = Location(command);
                        if (!(bool)session["isAdmin"] && session["Title"].ToString() != loc["KeyName"].ToString()) throw new Exception("Bu lokasyon için yetkiniz yok");
                        JObject sent = JObject.Parse(command["o"].ToString());
                        if (method == "AddNotice") ((JArray)loc["Notices"]).Add(sent);
                        else loc.Merge(sent, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                        loc["u"] = (int)loc["u"] + 1;
                        return Result("1", method == "AddNotice" ? "Duyuru eklendi" : "Lokasyon kaydedildi");
                    }
                case "SaveLocations":
                    {
                        Session(request, true);
                        JArray locs = (JArray)state["Locations"];
                        foreach (JObject sent in JArray.Parse(Open(request, "Command")["o"].ToString()))
                        {
                            JToken loc = locs.FirstOrDefault(x => (int)x["Id"] == (int)sent["Id"]);
                            if (loc == null)
                            {
                                sent["Id"] = locs.Max(x => (int)x["Id"]) + 1;
                                sent["u"] = 0;
                                sent["Currencies"] = new JArray();
                                sent["Notices"] = new JArray();
                                locs.Add(sent);
                            }
                            else ((JObject)loc).Merge(sent);
                        }
                        return Result("1", "Lokasyonlar kaydedildi");
                    }
                case "GetAllUsers":
                    {
                        Session(request, true);
                        string key = Location(Open(request, "Command"))["KeyName"].ToString();
                        JArray users = new JArray(state["Users"].Where(x => x["Title"].ToString() == key));
                        if (users.Count == 0) return Result("2", "Kullanıcı yok");
                        return new JObject { { "result", "1" }, { "users", SevenZip.CompressStringLZMA(users.ToString()) } }.ToString();
                    }
                case "SaveUsers":
                    {
                        Session(request, true);
                        JObject command = Open(request, "Command");
                        string key = Location(command)["KeyName"].ToString();
                        JArray users = (JArray)state["Users"];
                        JArray sent = JArray.Parse(SevenZip.DecompressStringLZMA(command["o"].ToString()));
                        int next = users.Concat(sent).Select(x => (int)x["ID"]).DefaultIfEmpty(0).Max() + 1;
                        foreach (JToken user in sent)
                        {
                            if ((int)user["ID"] == 0) user["ID"] = next++;
                            if (user["Title"].ToString() == "") user["Title"] = key;
                        }
                        // The sent list replaces the location's users, and the sent users move here from any other location.
                        foreach (JToken user in users.Where(x => x["Title"].ToString() == key || sent.Any(y => (int)y["ID"] == (int)x["ID"])).ToList()) user.Remove();
                        foreach (JToken user in sent) users.Add(user);
                        return Result("1", "Kullanıcılar kaydedildi");
                    }
                default:
                    return Result("0", "Bilinmeyen işlem: " + method);
            }
        }

        private static string Result(string result, string desc)
        {
            return new JObject { { "result", result }, { "desc", desc } }.ToString();
        }

        /// <summary>The request's field, decrypted and read as JSON.</summary>
        private static JObject Open(JObject request, string field)
        {
            return JObject.Parse(Encryption.Decrypt(request[field].ToString()));
        }

        private JObject Location(JObject command)
        {
            JToken loc = state["Locations"].FirstOrDefault(x => x["KeyName"].ToString() == command["KeyName"]?.ToString());
            if (loc == null) throw new Exception("Lokasyon bulunamadı: " + command["KeyName"]);
            return (JObject)loc;
        }

        /// <summary>The session of the request's token; the users and locations calls are for admins alone.</summary>
        private JObject Session(JObject request, bool forAdmins)
        {
            JObject session;
            if (!sessions.TryGetValue(Open(request, "Token")["Token"].ToString(), out session)) throw new Exception("Oturum geçersiz, tekrar giriş yapın");
            if (forAdmins && !(bool)session["isAdmin"]) throw new Exception("Bu işlem yalnız yöneticiler içindir");
            return session;
        }
    }
}
