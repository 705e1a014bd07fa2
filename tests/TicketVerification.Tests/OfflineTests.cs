/*
 * Exercises the settings screen, the download of the local ticket base and checking tickets
 * against that base with the service stopped. InSettings logs in and opens SettingsActivity,
 * Download taps the button and waits for its progress dialog to close, and Close goes back to
 * MainActivity. One theory writes its own ticket data for the service, and the last theory skips
 * the UI and drives AppStatus and LocalDataManager directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Widget;
using AndroidStandIn;
using SQLite;
using TicketServer;
using TicketVerification.Common;
using Xunit;

namespace TicketVerification.Tests
{
    public class OfflineTests
    {
        private static Session InSettings(string dataFile = null)
        {
            var session = Session.LoggedIn(dataFile);
            Phone.Tap("buttonSettings");
            Session.Until(() => Phone.Top is SettingsActivity);
            return session;
        }

        private static void Download()
        {
            Phone.Tap("DownloadButton");
            // Single fails unless exactly one dialog is open, so the progress dialog must be alone
            // right after the tap.
            Assert.IsType<ProgressDialog>(Phone.Dialogs.Single());
            Session.Until(() => Phone.Dialogs.Count == 0);
        }

        private static void Close()
        {
            Phone.Back();
            Session.Until(() => Phone.Top is MainActivity);
        }

        [Fact]
        public void SettingsShowTheStoredValuesAndSaveThemOnClose()
        {
            using (var session = InSettings())
            {
                Close();
                Phone.Tap("buttonScan");
                Phone.Back();
                Phone.Tap("buttonSettings");
                Session.Until(() => Phone.Top is SettingsActivity);
                // Reopened after a round trip through the scanner, the screen shows gate 1 and the
                // service URL that the Session constructor set before launch.
                Assert.Equal("1", Session.Text(Resource.Id.GateTextView));
                Assert.Equal(session.Url, Session.Text(Resource.Id.URLTextView));
                Phone.Select("CaptueremutionSpinner", "1280x720");
                Phone.Tap("OnlyOfflineCheckBox");
                // An invalid gate "x1" makes Download refuse with an alert instead of starting; OK
                // dismisses it.
                Phone.Type("GateTextView", "x1");
                Phone.Tap("DownloadButton");
                Assert.Equal("Wprowadź poprawny identyfikator bramki.", Session.DialogMessage());
                Phone.Press("OK");
                Close();
                Phone.Tap("buttonSettings");
                Session.Until(() => Phone.Top is SettingsActivity);
                // After closing and reopening, the gate is back to "1", so the rejected text was
                // not saved, while the offline flag and spinner position 1 were; the scanner then
                // opens at the width chosen here.
                Assert.Equal("1", Session.Text(Resource.Id.GateTextView));
                Assert.True(Phone.Top.FindViewById<CheckBox>(Resource.Id.OnlyOfflineCheckBox).Checked);
                Assert.Equal(1, Phone.Top.FindViewById<Spinner>(Resource.Id.CaptueremutionSpinner).SelectedItemPosition);
                Close();
                Phone.Tap("buttonScan");
                Assert.Equal(1280, Phone.Looper.Invoke(() => Phone.Scanner.Resolution.Width));
            }
        }

        /// <summary>
        /// 250 tickets end on a short page, 200 on an empty one.
        /// </summary>
        [Theory]
        [InlineData(250)]
        [InlineData(200)]
        public void DownloadFetchesEveryPageIntoANewBaseAndKeepsTheOlderOne(int count)
        {
            var dataFile = Path.GetTempFileName();
            // Tickets numbered 1 to count, each with OId and OtId equal to its number, code "K"
            // plus the number and status NEW; the single user matches Session.LogIn's defaults so
            // InSettings can log in.
            var tickets = Enumerable.Range(1, count).Select(i => new StoredTicket { OId = i, OtId = i, VerifyCode = "K" + i, OtpStatus = "NEW" }).ToList();
            File.WriteAllText(dataFile, JsonSerializer.Serialize(new Data { Users = new[] { new User { Login = "kontroler", Password = "bramka1" } }.ToList(), Gates = new() { [1] = tickets } }));
            using (var session = InSettings(dataFile))
            {
                var folder = Path.Combine(session.DataDir, "storage", "Download", "dranenia");
                Download();
                var connection = new SQLiteConnection(Path.Combine(folder, "dranenia.db"));
                Assert.Equal(count, connection.Table<LocalTicket>().Count());
                connection.Close();
                Download();
                // A second download writes a new base and keeps the earlier one, so two files
                // match the dranenia*.db pattern.
                Assert.Equal(2, Directory.GetFiles(folder, "dranenia*.db").Length);
            }
            File.Delete(dataFile);
        }

        [Fact]
        public void DownloadWithTheServiceStoppedSaysItFailed()
        {
            using (var session = InSettings())
            {
                session.StopService();
                Phone.Tap("DownloadButton");
                // The wait ends only when the progress dialog has gone and one other dialog has
                // taken its place, whose message then tells of the failure.
                Session.Until(() => Phone.Dialogs.Count == 1 && !(Phone.Dialogs[0] is ProgressDialog));
                Assert.Equal("Problem z pobraniem bazy lokalnej.", Session.DialogMessage());
            }
        }

        [Fact]
        public void OnlyOfflineChecksScannedCodesAndTypedNumbersInTheLocalBase()
        {
            using (var session = InSettings())
            {
                // The base is fetched while the service runs, and the service stops only once
                // OnlyOffline is on, so every answer below must come from the local base.
                Download();
                Phone.Tap("OnlyOfflineCheckBox");
                Close();
                session.StopService();
                // Scanning the same code twice turns it from active to used and records the
                // logged-in user; the other codes come from the default tickets.json.
                Assert.Equal("Bilet aktywny", Session.Scan("1001-1-A7K2"));
                Phone.Tap("NextButton");
                Assert.Equal("Bilet wykorzystany", Session.Scan("1001-1-A7K2"));
                Assert.Equal("kontroler", Session.Text(Resource.Id.UsedByNameDetailLabel));
                Phone.Tap("NextButton");
                Assert.Equal("Bilet na inny dzień", Session.Scan("1004-5-E2T6"));
                Phone.Tap("NextButton");
                Assert.Equal("Bilet anulowany", Session.Scan("1003-4-D8R1"));
                Phone.Tap("NextButton");
                Assert.Equal("Nie odnaleziono biletu lub brak uprawnień", Session.Scan("1001-1-XXXX"));
                Phone.Tap("CloseButton");
                Session.Until(() => Phone.Top is MainActivity);
                // A typed number is checked locally too: NextButton validates it, returns to
                // MainActivity with a long toast, and a second check finds it used.
                Assert.Equal("Bilet aktywny", Session.CheckNumber("2"));
                Phone.Tap("NextButton");
                Session.Until(() => Phone.Top is MainActivity);
                Assert.Contains("toast (Long): Bilet został skasowany", Phone.Events);
                Assert.Equal("Bilet wykorzystany", Session.CheckNumber("2"));
            }
        }

        [Theory]
        [InlineData(0, 0, "PAYED", "NEW")]
        [InlineData(-1, 0, "PAYED", "INVALID")]
        [InlineData(-2, 3, "PAYED", "NEW")]
        [InlineData(-3, 3, "PAYED", "INVALID")]
        [InlineData(0, 0, "CANCELED", "CANCELED")]
        public void LocalStatusFollowsTheDayTheValidateDaysAndTheOrder(int days, int validateDays, string order, string status)
        {
            // Each row dates the ticket today plus days: today with 0 validate days is NEW,
            // yesterday with 0 is INVALID, two days back with 3 is NEW, three days back with 3 is
            // INVALID, and a CANCELED order gives CANCELED.
            using (new Session())
            {
                // No login screen is used; the credential is set straight on AppStatus and the
                // base is created before the single ticket is inserted.
                AppStatus.Instance.SetCredential(new Mt7Credential("kontroler", "bramka1"), false);
                LocalDataManager.Instance.CreateDatabase();
                LocalDataManager.Instance.InsertTicket(new LocalTicket { PK = "7-8-C", OId = 7, OtId = 8, VerifyCode = "C", OStatus = order, OtpStatus = "NEW", OiDate = DateTime.Today.AddDays(days), OicpValidateDays = validateDays });
                Assert.Equal(status, LocalDataManager.Instance.CheckTicket("7-8-C").Status);
                // A second check turns a NEW ticket into USED under the credential's login, while
                // the other statuses stay as they were with no scanner name.
                var again = LocalDataManager.Instance.CheckTicket("7-8-C");
                Assert.Equal(status == "NEW" ? "USED" : status, again.Status);
                Assert.Equal(status == "NEW" ? "kontroler" : null, again.ScannedByName);
            }
        }
    }
}
