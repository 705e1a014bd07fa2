using AndroidStandIn;
using Xunit;

namespace TicketVerification.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartWithoutCredentialShowsLoginAndBackClosesTheApp()
        {
            using (new Session())
            {
                Assert.IsType<LoginActivity>(Phone.Top);
                Assert.Equal("Zaloguj", Session.Text(Resource.Id.buttonLogin));
                Assert.NotNull(Phone.Top.FindViewById<Android.Widget.CheckBox>(Resource.Id.checkBoxKeepLogged));
                Phone.Back();
                Session.Until(() => Phone.Closed);
            }
        }
    }
}
