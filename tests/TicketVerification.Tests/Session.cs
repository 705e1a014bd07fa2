/*
 * Drives one test's device and ticket service: the constructor starts the service from a JSON data
 * file and launches the app pointed at it, Restart relaunches on the same folder, and the static
 * helpers type, tap, read views and poll the screen. Phone and the app's singletons are static and
 * shared by every session, which is why the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Widget;
using AndroidStandIn;
using Microsoft.AspNetCore.Builder;
using TicketServer;
using TicketVerification.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TicketVerification.Tests
{
    /// <summary>
    /// One test's device: its own data folder, the app started as the launcher starts it, and a
    /// ticket service stand-in on a free loopback port.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "ticketverification-tests", Guid.NewGuid().ToString("N"));
        public readonly WebApplication Service;
        public readonly string Url;

        public Session(string dataFile = null)
        {
            // Port 0 lets the server pick its own port, so the address is read back from
            // Service.Urls.
            Service = Server.Start(0, dataFile ?? Path.Combine(AppContext.BaseDirectory, "tickets.json"));
            Url = Service.Urls.First() + "/";
            // The gate and service URL are set on the new AppStatus after the singleton reset and
            // before the first activity starts, which only Restart's ordering allows.
            Restart(() =>
            {
                AppStatus.Instance.WSURL = Url;
                AppStatus.Instance.GateId = 1;
            });
        }

        /// <summary>
        /// Starts the app anew on the same data folder, its singletons as a new process has them.
        /// </summary>
        public void Restart(Action beforeLaunch = null)
        {
            foreach (var singleton in new[] { typeof(AppStatus), typeof(LocalDataManager) })
            {
                // GetField returns null if the private static field m_instance is renamed, and the
                // SetValue call then throws NullReferenceException.
                singleton.GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            Phone.Boot(DataDir, typeof(MainActivity).Assembly);
            beforeLaunch?.Invoke();
            Phone.Launch();
            Phone.Settle();
        }

        public void StopService()
        {
            Service.StopAsync().GetAwaiter().GetResult();
        }

        public static void Until(Func<bool> condition)
        {
            // Up to 500 checks 20 ms apart give the screen about ten seconds; the condition runs
            // through Phone.Looper each time.
            for (int i = 0; !Phone.Looper.Invoke(condition); i++)
            {
                Assert.True(i < 500, "The screen did not come to the awaited state.");
                Thread.Sleep(20);
            }
        }

        public static string Text(int id)
        {
            return Phone.Looper.Invoke(() => Phone.Screen.FindViewById<TextView>(id).Text);
        }

        public static Session LoggedIn(string dataFile = null)
        {
            var session = new Session(dataFile);
            session.LogIn();
            Until(() => Phone.Top is MainActivity);
            return session;
        }

        public static string DialogMessage()
        {
            // Reads the first open dialog as an AlertDialog, so one must be showing.
            return Phone.Looper.Invoke(() => ((Android.App.AlertDialog)Phone.Dialogs[0]).Message);
        }

        public void LogIn(string password = "bramka1", bool keep = false)
        {
            Phone.Type("editTextLogin", "kontroler");
            Phone.Type("editTextPassword", password);
            if (keep)
            {
                Phone.Tap("checkBoxKeepLogged");
            }
            Phone.Tap("buttonLogin");
        }

        /// <summary>
        /// Opens the camera unless it is open, shows it the code and waits for the ticket's status.
        /// </summary>
        public static string Scan(string code)
        {
            if (Phone.Looper.Invoke(() => Phone.Scanner == null))
            {
                Phone.Tap("buttonScan");
            }
            Phone.HoldCode(code);
            return Status();
        }

        public static string CheckNumber(string number)
        {
            Phone.Tap("buttonScanningGetNumber");
            Session.Until(() => Phone.Top is GetTicketByNumberActivity);
            Phone.Type("editTextGetTicketNumber", number);
            Phone.Tap("buttonGetTicketCheck");
            return Status();
        }

        public static string Status()
        {
            // Waits until TicketActivity is on top and its status label shows something other than
            // "Trwa weryfikacja...", then reads it.
            Until(() => Phone.Top is TicketActivity && Text(Resource.Id.TicketStatusLabel) != "Trwa weryfikacja...");
            return Text(Resource.Id.TicketStatusLabel);
        }

        public void Dispose()
        {
            // Settle comes first so pending screen work ends before the service and folder go; the
            // crash check comes last, so it is skipped if an earlier step throws.
            Phone.Settle();
            Service.DisposeAsync().AsTask().Wait();
            Directory.Delete(DataDir, true);
            Assert.Null(Phone.Crash);
        }
    }
}
