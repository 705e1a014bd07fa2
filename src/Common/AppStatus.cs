/*
 * Holds app-wide state behind one lazily created instance: the signed-in credential, kept in
 * memory and optionally in the platform account store, and settings read from and written to
 * shared preferences on every access. After login, callers store a credential with SetCredential
 * and read it back with GetCredential, which falls back to the stored account after a restart.
 * Settings have no in-memory copy, so a value written by a setter is seen by the next getter
 * anywhere in the app. Tone playback and the camera resolution list live here so that all screens
 * share one generator and one list.
 */
using Android.App;
using Android.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Auth;
using Android.Media;
using ZXing.Mobile;

namespace TicketVerification.Common
{
    /// <summary>
    /// Sealed with a private constructor, so Instance is the only way to obtain an object.
    /// </summary>
    public sealed class AppStatus
    {
        /// <summary>
        /// Declared volatile so that a thread reading Instance outside the lock never sees a
        /// reference to a partly built object.
        /// </summary>
        private static volatile AppStatus m_instance;
        private static object m_syncRoot = new Object();
        /// <summary>
        /// In-memory credential. It is null until SetCredential or a successful GetCredential load,
        /// and ClearCurrentCredential resets it to null.
        /// </summary>
        private Mt7Credential m_credential;
        private ToneGenerator m_toneGenerator;
        /// <summary>
        /// Serves as both the shared-preferences file name and the account-store service name, so
        /// changing it orphans saved settings and saved credentials.
        /// </summary>
        private static readonly string m_appName = "Kasowarka DRANENIA.EU";

        /// <summary>
        /// AvailableCameraResolution returns this same instance every time, so entries added
        /// through that property are seen by every caller.
        /// </summary>
        List<CameraResolution> m_camResList = new List<CameraResolution>();

        private AppStatus()
        {

        }

        public static AppStatus Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // creating an instance.
                if (m_instance == null)
                {
                    lock (m_syncRoot)
                    {
                        if (m_instance == null)
                            m_instance = new AppStatus();
                    }
                }
                return m_instance;
            }
        }

        /// <summary>
        /// The in-memory credential is replaced even when save is false, so an unsaved login lasts
        /// until the process ends. With save true, credential must be non-null because its user and
        /// key are read.
        /// </summary>
        public void SetCredential(Mt7Credential credential, bool save)
        {
            m_credential = credential;
            if(save)
                SaveCredentials(m_credential.getUser(), m_credential.getSecretKey());
        }
        public bool OnlyOffline
        {
            get
            {
                return Application.Context.GetSharedPreferences(m_appName, FileCreationMode.Private).GetBoolean("OnlyOffline", false);
            }
            set
            {
                var editor = Application.Context.GetSharedPreferences(m_appName, FileCreationMode.Private).Edit();
                editor.PutBoolean("OnlyOffline", value);
                // Commit writes synchronously, so the value is stored before the setter returns.
                editor.Commit();
            }
        }

        private void SaveCredentials(string userName, string password)
        {
            // A blank user name or password skips saving silently and leaves any earlier stored
            // account in place.
            if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
            {
                var account = new Account { Username = userName };
                account.Properties.Add("Password", password);
                AccountStore.Create().Save(account, m_appName);
            }
        }

        public void ClearCurrentCredential()
        {
            m_credential = null;
            DeleteCredentials();
        }

        private void DeleteCredentials()
        {
            // Only the first account for the service is removed; SaveCredentials always saves
            // under this same service name.
            var account = AccountStore.Create().FindAccountsForService(m_appName).FirstOrDefault();
            if (account != null)
            {
                AccountStore.Create().Delete(account, m_appName);
            }
        }

        public Mt7Credential GetCredential()
        {
            // The cached credential is returned first. Otherwise it is rebuilt from the first
            // stored account and cached. The result is null when no account exists or its password
            // is blank.
            if (m_credential != null)
                return m_credential;
            var account = AccountStore.Create().FindAccountsForService(m_appName).FirstOrDefault();
            if (account != null)
            {
                string password = account.Properties["Password"];
                if (String.IsNullOrWhiteSpace(password))
                    return null;
                m_credential = new Mt7Credential(account.Username, password);
                return m_credential;
            }
            return null;
        }

        /// <summary>
        /// Kept only in memory, unlike the settings below, so it is false again in a new process.
        /// </summary>
        public bool IsTorchOn
        {
            get;set;
        }
        public int GateId
        {
            set
            {
                var editor = Application.Context.GetSharedPreferences(m_appName, FileCreationMode.Private).Edit();
                editor.PutInt("GateId", value);
                editor.Commit();
            }
            get
            {
                // Reads 0 when no gate has been saved yet.
                return Application.Context.GetSharedPreferences(m_appName, FileCreationMode.Private).GetInt("GateId", 0);
            }
        }

        public string WSURL
        {
            set
            {
                var editor = Application.Context.GetSharedPreferences(m_appName, FileCreationMode.Private).Edit();
                editor.PutString("WSURL", value);
                editor.Commit();
            }
            get
            {

                return Application.Context.GetSharedPreferences(m_appName, FileCreationMode.Private).GetString("WSURL", "https://tickets.example/ws");
            }
        }

        public int CameraResolutionIndex
        {
            set
            {
                var editor = Application.Context.GetSharedPreferences(m_appName, FileCreationMode.Private).Edit();
                editor.PutInt("CameraResolution", value);
                editor.Commit();
            }
            get
            {

                // Reads 0 when nothing has been saved yet.
                return Application.Context.GetSharedPreferences(m_appName, FileCreationMode.Private).GetInt("CameraResolution", 0);
            }
        }

        public List<CameraResolution> AvailableCameraResolution
        {
            get
            {
                return m_camResList;
            }
        }

        public void PlaySoundAsync(Tone tone)
        {
            // Any failure creating the generator or starting the tone is swallowed, so a feedback
            // sound never breaks the caller's flow.
            try
            {
                // The generator is created once, on the alarm stream at volume 100, and reused.
                // Each call plays the tone for 200 milliseconds.
                if (m_toneGenerator == null)
                    m_toneGenerator = new ToneGenerator(Stream.Alarm, 100);
                m_toneGenerator.StartTone(tone, 200);
            }
            catch
            {
            }
        }
    }
}
