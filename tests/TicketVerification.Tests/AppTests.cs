/*
 * Checks the launch, login and logout flows end to end. Each test opens a Session, which boots the
 * app on its own data folder against a running ticket service, then taps and types through Phone
 * and asserts on the top activity and view texts. Session.Restart relaunches on the same folder,
 * which is how a test sees whether the credential outlived the process.
 */
using System.Threading;
using AndroidStandIn;
using Xunit;

namespace TicketVerification.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartWithoutCredentialShowsLoginAndBackClosesTheApp()
        {
            // A new session's data folder holds no credential, so launch stops at LoginActivity.
            using (new Session())
            {
                Assert.IsType<LoginActivity>(Phone.Top);
                Assert.Equal("Zaloguj", Session.Text(Resource.Id.buttonLogin));
                Assert.NotNull(Phone.Top.FindViewById<Android.Widget.CheckBox>(Resource.Id.checkBoxKeepLogged));
                Phone.Back();
                Session.Until(() => Phone.Closed);
            }
        }

        [Fact]
        public void LogInRefusesAWrongPasswordAndKeepsTheCredentialOnlyWhenAsked()
        {
            using (var session = new Session())
            {
                // A wrong password leaves nothing to wait for, so a fixed 500 ms pause gives the
                // attempt time before asserting the screen did not change.
                session.LogIn("zle");
                Thread.Sleep(500);
                Assert.IsType<LoginActivity>(Phone.Top);
                session.LogIn();
                Session.Until(() => Phone.Top is MainActivity);
                Assert.Equal("kontroler", Session.Text(Resource.Id.textViewLogin));
                // Without keep the credential lasts only until restart, while keep: true ticks
                // checkBoxKeepLogged and the next restart opens MainActivity directly.
                session.Restart();
                Assert.IsType<LoginActivity>(Phone.Top);
                session.LogIn(keep: true);
                Session.Until(() => Phone.Top is MainActivity);
                session.Restart();
                Assert.IsType<MainActivity>(Phone.Top);
                Assert.Equal("kontroler", Session.Text(Resource.Id.textViewLogin));
            }
        }

        [Fact]
        public void LogInWithTheServiceStoppedStaysOnLogin()
        {
            using (var session = new Session())
            {
                session.StopService();
                session.LogIn();
                Thread.Sleep(500);
                Assert.IsType<LoginActivity>(Phone.Top);
            }
        }

        [Fact]
        public void LogOutAsksAndOnlyYesClearsTheCredential()
        {
            using (var session = new Session())
            {
                session.LogIn(keep: true);
                Session.Until(() => Phone.Top is MainActivity);
                Phone.Tap("buttonLogout");
                // NIE must dismiss the confirmation and stay on MainActivity; Settle lets the
                // dismissal finish before the checks.
                Phone.Press("NIE");
                Phone.Settle();
                Assert.IsType<MainActivity>(Phone.Top);
                Assert.Empty(Phone.Dialogs);
                Phone.Tap("buttonLogout");
                // TAK clears the kept credential, so even after restart the login screen returns.
                Phone.Press("TAK");
                Session.Until(() => Phone.Top is LoginActivity);
                session.Restart();
                Assert.IsType<LoginActivity>(Phone.Top);
            }
        }
    }
}
