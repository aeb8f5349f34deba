using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MobileApiServer;
using Xunit;

// Xamarin.Forms keeps global state (Application.Current, MessagingCenter, Device): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyreRo.Tests
{
    using Phone;

    /// <summary>
    /// A test on the phone stand-in: its own app data folder (database and preferences), the app
    /// started as the host starts it, and, where asked, the server stand-in on a free loopback port.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        protected Phone Phone;
        protected WebApplication Server;
        protected MobileApiStore Store;

        protected PhoneTest()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("cyrero-").FullName);
            App.DemoData = null;
            App.IsDataSynced = true;
            App.Language = new CultureInfo("en-US");
        }

        protected Phone Start(string region = "US")
        {
            Phone = CyreRo.Host.Program.Start(region);
            return Phone;
        }

        protected string Screen => Phone.Show();

        /// <summary>Starts the app and signs in to demo mode: Demo tab, Login with empty fields.</summary>
        protected void StartDemo()
        {
            Start();
            Phone.TapTab("Demo");
            Phone.Tap("ButtonLogin");
        }

        /// <summary>Starts the server stand-in and points the app's Server tab at it.</summary>
        protected void ConnectToServer()
        {
            Server = MobileApiServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            Server.StartAsync().GetAwaiter().GetResult();
            Store = Server.Services.GetRequiredService<MobileApiStore>();
            Phone.Tap("Server");
            Phone.Type("ServerIPAddressAutoId", "127.0.0.1");
            Phone.Type("PortAutoId", new Uri(Server.Urls.First()).Port.ToString());
            Assert.Contains("\"Connected\"", Screen);
        }

        protected void Login(string username = "anna", string password = "anna123")
        {
            Phone.TapTab("Login");
            Phone.Type("EntryLogin", username);
            Phone.Type("EntryPassword", password);
            Phone.Tap("ButtonLogin");
        }

        // The period of now in the monthly demo meters' views: monthly periods run from the 16th
        // to the 16th and are named by the 1st of the month they end in.
        protected static DateTime CurrentPeriod()
        {
            var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            return DateTime.Today.Day > 15 ? first.AddMonths(1) : first;
        }

        // The screen lines of list item #n.
        protected static string Item(string screen, int n)
        {
            var match = Regex.Match(screen, $@"#{n}\b[\s\S]*?(?=#\d+\b|$)");
            Assert.True(match.Success, $"no item #{n}");
            return match.Value;
        }

        public void Dispose()
        {
            Phone?.Network(true);
            Phone?.Camera(true);
            Server?.StopAsync().GetAwaiter().GetResult();
        }
    }
}
