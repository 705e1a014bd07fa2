/*
 * Checks online ticket handling against the running service: scanning a code, the statuses the
 * service returns, a stopped service, and checking a typed number. Next taps NextButton and waits
 * for the scanner to reopen, which lets Session.Scan skip tapping buttonScan.
 */
using System.IO;
using System.Threading;
using AndroidStandIn;
using Xunit;

namespace TicketVerification.Tests
{
    public class TicketTests
    {
        private static void Next()
        {
            Phone.Tap("NextButton");
            Session.Until(() => Phone.Scanner != null);
        }

        [Fact]
        public void ScanShowsTheTicketMarksItUsedAndScansAgain()
        {
            using (var session = Session.LoggedIn())
            {
                Phone.Tap("buttonScan");
                Phone.Tap("buttonScanningTorch");
                Assert.True(Phone.Looper.Invoke(() => Phone.Scanner.IsTorchOn));
                // The ticket's name, date, time and price shown here come from the default
                // tickets.json.
                Assert.Equal("Bilet aktywny", Session.Scan("1001-1-A7K2"));
                Assert.Equal("Park linowy - trasa rodzinna", Session.Text(Resource.Id.NameLabel));
                Assert.Equal("2025-06-01", Session.Text(Resource.Id.DateDetailtLabel));
                Assert.Equal("10:00", Session.Text(Resource.Id.TimeDetailtLabel));
                Assert.Equal("52.50", Session.Text(Resource.Id.PriceDetailLabel));
                // Turning the screen off and on must leave the ticket as it was; a fixed pause
                // stands in for a wait, since nothing should change.
                Phone.ScreenOffAndOn();
                Thread.Sleep(500);
                Assert.Equal("Bilet aktywny", Session.Status());
                Next();
                // The second scan of the same code finds it used, by the logged-in user.
                Assert.Equal("Bilet wykorzystany", Session.Scan("1001-1-A7K2"));
                Assert.Equal("kontroler", Session.Text(Resource.Id.UsedByNameDetailLabel));
                Next();
                // Back from the scanner shows a short toast, and online scanning leaves no local
                // base file behind.
                Phone.Back();
                Session.Until(() => Phone.Events.Contains("toast (Short): Skanowanie przerwane!"));
                Assert.False(File.Exists(Path.Combine(session.DataDir, "storage", "Download", "dranenia", "dranenia.db")));
            }
        }

        [Theory]
        [InlineData("1003-4-D8R1", "Bilet anulowany")]
        [InlineData("1004-5-E2T6", "Bilet na inny dzień")]
        [InlineData("2001-6-F6W3", "Nie odnaleziono biletu lub brak uprawnień")]
        public void ScanShowsWhatTheServiceAnswers(string code, string status)
        {
            using (Session.LoggedIn())
            {
                Assert.Equal(status, Session.Scan(code));
            }
        }

        [Fact]
        public void ScanWithTheServiceStoppedShowsAConnectionProblem()
        {
            using (var session = Session.LoggedIn())
            {
                session.StopService();
                // Scanning after the service stopped yields the connection problem status.
                Assert.Equal("Problem z połączeniem z serwerem", Session.Scan("1001-1-A7K2"));
            }
        }

        [Fact]
        public void TypedNumberShowsTheTicketAndValidatesIt()
        {
            using (Session.LoggedIn())
            {
                Phone.Tap("buttonScanningGetNumber");
                Session.Until(() => Phone.Top is GetTicketByNumberActivity);
                // Checking with an empty number is refused with an alert that OK dismisses.
                Phone.Tap("buttonGetTicketCheck");
                Assert.Equal("Wprowadź poprawny numer.", Session.DialogMessage());
                Phone.Press("OK");
                Phone.Tap("buttonGetTicketClose");
                Session.Until(() => Phone.Top is MainActivity);
                Assert.Equal("Bilet aktywny", Session.CheckNumber("2"));
                // For a typed number NextButton validates the ticket instead of going back to the
                // scanner; the screen keeps its state through a screen cycle, and the second check
                // shows the ticket used.
                Assert.Equal("Skasuj bilet", Session.Text(Resource.Id.NextButton));
                Phone.ScreenOffAndOn();
                Thread.Sleep(500);
                Assert.IsType<TicketActivity>(Phone.Top);
                Phone.Tap("NextButton");
                Session.Until(() => Phone.Top is MainActivity);
                Assert.Contains("toast (Long): Bilet został skasowany", Phone.Events);
                Assert.Equal("Bilet wykorzystany", Session.CheckNumber("2"));
            }
        }
    }
}
