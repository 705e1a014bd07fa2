/*
 * Collects a login and password, checks them with Mt7TicketApi against the web service address
 * held in AppStatus, and finishes with Ok once access is granted. The click handler starts an
 * asynchronous check, and its completion handler decides the outcome. The credential under test
 * sits in m_credential between those two steps and is stored in AppStatus only on success,
 * together with the "keep logged" checkbox state.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using System;
using TicketVerification.Common;

namespace TicketVerification
{
    [Activity(Label = "Logowanie")]
    public class LoginActivity : Activity
    {
        private Button m_buttonLogin;
        private EditText m_loginText;
        private EditText m_passwordText;
        /// <summary>
        /// Holds the credential between starting the check and its completion callback; null when
        /// no accepted credential is pending.
        /// </summary>
        private Mt7Credential m_credential;
        private CheckBox m_saveCheckBox;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // SET LAYOUT
            SetContentView(Resource.Layout.Login);
            m_buttonLogin = this.FindViewById<Button>(Resource.Id.buttonLogin);
            m_loginText = this.FindViewById<EditText>(Resource.Id.editTextLogin);
            m_passwordText = this.FindViewById<EditText>(Resource.Id.editTextPassword);
            m_saveCheckBox = this.FindViewById<CheckBox>(Resource.Id.checkBoxKeepLogged);

            m_buttonLogin.Click += HandleLoginClick;
        }

        /// <summary>
        /// Builds a credential from the raw field text and starts the access check; the result
        /// arrives later in Api_CheckAsyncCompleted.
        /// </summary>
        private void HandleLoginClick(object sender, EventArgs ea)
        {
            try
            {
                try
                {
                    m_credential = new Mt7Credential(m_loginText.Text, m_passwordText.Text);
                    var api = new Mt7TicketApi(AppStatus.Instance.WSURL, m_credential);
                    // Subscribing before CheckAccessAsync ensures the completion event is not
                    // missed.
                    api.CheckAsyncCompleted += Api_CheckAsyncCompleted;
                    api.CheckAccessAsync();
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
                AppStatus.Instance.ClearCurrentCredential();
            }
            m_loginText.RequestFocus();
        }

        /// <summary>
        /// A transport error, a null response and a refused login all end the same way: the pending
        /// credential is dropped and the screen stays open with no message.
        /// </summary>
        private void Api_CheckAsyncCompleted(AccessResponse response, Exception error)
        {
            if (error != null || response == null)
            {
                m_credential = null;
                return;
            }
            if (response.CanAccess)
            {
                // Persists the credential, with the checkbox deciding whether it is kept, before
                // returning Ok, because the caller reads it back from AppStatus.
                AppStatus.Instance.SetCredential(m_credential, m_saveCheckBox.Checked);
                var intent = new Intent();
                intent.PutExtra("result", (int)Result.Ok);
                SetResult(Result.Ok, intent);
                Finish();
            }
            else
            {
                m_credential = null;
            }

        }
    }
}
