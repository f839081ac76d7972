/*
 * Tests PaneService against an in-process copy of the service, which the static constructor starts
 * once before any test runs and which serves the seed.json data, such as the TKSP and ANKR
 * locations. The error tests expect a message that the service throws to come back as the
 * Exception's message.
 */
using SelraNex.Data;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SelraNex.Tests
{
    /// <summary>
    /// PaneService's calls that read none of MainWindow's fields, against the service stand-in
    /// started here on a free loopback port.
    /// </summary>
    public class PaneServiceTests
    {
        static PaneServiceTests()
        {
            // Binding port 0 lets the system choose a free port, and the probe is stopped at once
            // so that the service's HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/FPService.svc/";
            probe.Stop();
            new FPService.Service(url).Start();
            Environment.SetEnvironmentVariable("FPSERVICE_URL", url);
        }

        [Fact]
        public void AdminLogsInWithTokenAndLocation()
        {
            User user = PaneService.Login("admin", "admin123");

            Assert.True(user.isAdmin);
            Assert.False(string.IsNullOrEmpty(user.Token));
            Assert.Equal("TKSP", user.KeyName);
        }

        [Fact]
        public void WrongPasswordThrowsTheServiceMessage()
        {
            Exception ex = Assert.Throws<Exception>(() => PaneService.Login("admin", "yanlis"));

            Assert.Equal("Kullanıcı adı veya şifre hatalı", ex.Message);
        }

        [Fact]
        public void OptionsAreReadInTurkishCultureWithCurrenciesInLineOrder()
        {
            Location loc = PaneService.GetOptions("TKSP");

            Assert.Equal("HAS", loc.BaseCode);
            Assert.Equal(1.5, loc.HasAlis);
            Assert.Equal(0.05, loc.UsdAlis);
            Assert.Equal(5, loc.LastUp);
            Assert.Equal(new DateTime(2026, 12, 12, 17, 30, 0), loc.LastUpdate);
            Assert.Equal(new[] { 1, 2, 3 }, loc.Currencies.Select(x => x.Line));
            Assert.Equal(0.995, loc.Currencies[0].AlisMilyem);
            Assert.True(loc.Currencies[0].FixedHas);
        }

        [Fact]
        public void UnknownLocationThrowsTheServiceMessage()
        {
            // The service's Location lookup throws this text with the KeyName appended, and Answer
            // sends it back as desc with result "0".
            Exception ex = Assert.Throws<Exception>(() => PaneService.GetOptions("YOK"));

            Assert.Equal("Lokasyon bulunamadı: YOK", ex.Message);
        }

        [Fact]
        public void NoticesAreReadAndALocationWithoutNoticesGivesAnEmptyList()
        {
            Notice notice = Assert.Single(PaneService.GetNotices("TKSP"));
            Assert.Equal("Yeni fiyatlar 10:00 itibarıyla geçerlidir.", notice.data);
            Assert.Equal(15, notice.time);
            Assert.Equal(new DateTime(2026, 12, 20, 23, 59, 0), notice.maxtime);

            // ANKR has no notices, so the service answers with result "2", and GetNotices is
            // expected to give an empty list rather than throw.
            Assert.Empty(PaneService.GetNotices("ANKR"));
        }
    }
}
