/*
 * Serves as the launcher screen that scans ticket barcodes and routes each code or typed number to
 * TicketActivity. It shows LoginActivity first when AppStatus holds no credential, and it builds
 * the scanning UI only after a credential exists. Child screens report back through
 * OnActivityResult by request code: 0 for login, 1 for a ticket check, 3 for manual number entry.
 * A timer and a delayed task keep the camera refocusing and restore the saved torch state while a
 * scan is running.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Net;
using System.Threading.Tasks;
using ZXing;
using ZXing.Mobile;
using TicketVerification.Common;
using System.Net.Security;
using System.Timers;
using Result = Android.App.Result;

namespace TicketVerification
{


    [Activity(Label = "Kasowarka DRANENIA.EU"
        , MainLauncher = true
        , Icon = "@drawable/icon"
        , Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen"
        )]
    public class MainActivity : Activity
    {
        /// <summary>
        /// Created in InitializeActivity; the torch button, the timer handler and StartScan all use
        /// this one scanner.
        /// </summary>
        private MobileBarcodeScanner m_scanner;
        private Button m_logoutButton;
        private Button m_settingsButton;
        private Button m_getNumberButton;
        private Vibrator m_vibrator;
        private MobileBarcodeScanningOptions m_options;

        /// <summary>
        /// Interval is 2000 ms; while a scan runs it triggers an autofocus every two seconds, and
        /// HandleScanResult stops it.
        /// </summary>
        private System.Timers.Timer m_autoFocusTimer = new System.Timers.Timer(2000);

        protected override void OnCreate(Bundle bundle)
        {
            // Replaces the process-wide certificate check: a server certificate is accepted only
            // when SslPolicyErrors reports no error at all.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, ssl) =>
            {
                return ssl == SslPolicyErrors.None;
            };

            base.OnCreate(bundle);

            // The scanner library needs the application context before any MobileBarcodeScanner is
            // created in InitializeActivity.
            MobileBarcodeScanner.Initialize(Application);
            
            if (AppStatus.Instance.GetCredential() == null)
            {
                StartLogin();
            }
            else
            {
                InitializeActivity();
            }
        }

        private void StartLogin()
        {
            var login = new Intent(this, typeof(LoginActivity));
            StartActivityForResult(login, 0);
        }

        /// <summary>
        /// Request code 0 is login, 1 is a ticket check and 3 is manual number entry.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == 0)
            {
                if (resultCode == Result.Ok)
                {
                    InitializeActivity();
                }
                else if (resultCode == Result.Canceled)
                {
                    // A login screen closed with Canceled, including by the back key, closes the
                    // whole app since nothing can be used without a credential.
                    Finish();
                }
            }
            if (requestCode == 1)
            {
                if (resultCode == Result.Ok)
                {
                    // An Ok result from a ticket check reopens the camera at once, so tickets can
                    // be checked one after another.
                    StartScan();
                }
            }
            if (requestCode == 3 && resultCode == Result.Ok)
            {
                var number = data.GetStringExtra("number");
                if (!string.IsNullOrWhiteSpace(number))
                {
                    var intent = new Intent(this, typeof(TicketActivity));
                    intent.PutExtra("number", number);
                    // Uses request code 1 rather than 3 so a checked typed number also leads back
                    // into scanning, the same as a scanned code.
                    StartActivityForResult(intent, 1);
                }

            }
        }

        /// <summary>
        /// Can run more than once, for example after logging out and in again, because each
        /// successful login calls it.
        /// </summary>
        private void InitializeActivity()
        {
            SetContentView(Resource.Layout.Scanning);


            m_logoutButton = this.FindViewById<Button>(Resource.Id.buttonLogout);
            m_logoutButton.Click += M_logoutButton_Click;

            m_settingsButton = this.FindViewById<Button>(Resource.Id.buttonSettings);
            m_settingsButton.Click += M_settingsButton_Click;

            m_vibrator = (Vibrator)GetSystemService(Context.VibratorService);

            m_getNumberButton = this.FindViewById<Button>(Resource.Id.buttonScanningGetNumber);
            m_getNumberButton.Click += M_getNumberButton_Click;

            // Removing the handler before adding it keeps a repeat call from subscribing it twice
            // to the same timer field.
            m_autoFocusTimer.Elapsed -= M_autoFocusTimer_Elapsed;
            m_autoFocusTimer.Elapsed += M_autoFocusTimer_Elapsed;


            Button scanButton = this.FindViewById<Button>(Resource.Id.buttonScan);


            TextView textViewLogin = this.FindViewById<TextView>(Resource.Id.textViewLogin);

            View overlay = LayoutInflater.FromContext(this).Inflate(Resource.Layout.ScanningOverlay, null);
            
            // m_scanner is still null at this point; the lambda only uses it when clicked, after
            // the assignment below has run.
            overlay.FindViewById<Button>(Resource.Id.buttonScanningTorch).Click += (sender, e) =>
            {
                if (m_scanner.IsTorchOn)
                {
                    m_scanner.Torch(false);
                    AppStatus.Instance.IsTorchOn = false;
                }
                else
                {
                    m_scanner.Torch(true);
                    AppStatus.Instance.IsTorchOn = true;
                }
            };
            // Relies on a stored credential, which both callers ensure before this runs.
            textViewLogin.Text = AppStatus.Instance.GetCredential().getUser();

            m_scanner = new MobileBarcodeScanner();
            m_scanner.UseCustomOverlay = true;
            m_scanner.CustomOverlay = overlay;

            m_options = new MobileBarcodeScanningOptions();

            m_options.PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>
                {
                    ZXing.BarcodeFormat.CODE_128,
                    ZXing.BarcodeFormat.QR_CODE,
                    ZXing.BarcodeFormat.AZTEC
                };
            m_options.TryHarder = false;
            m_options.UseNativeScanning = true;
            m_options.AutoRotate = false;
            m_options.TryInverted = false;
            m_options.UseFrontCameraIfAvailable = false;

            // Copies the camera's resolution list into AppStatus, then picks the saved index if it
            // is in range: with 3 resolutions, index 2 returns the third and index 3 returns null.
            m_options.CameraResolutionSelector = (System.Collections.Generic.List<ZXing.Mobile.CameraResolution> availableResolutions) =>
            {
                AppStatus.Instance.AvailableCameraResolution.Clear();
                AppStatus.Instance.AvailableCameraResolution.AddRange(availableResolutions);

                if (availableResolutions.Count - 1 >= AppStatus.Instance.CameraResolutionIndex)
                {
                    return availableResolutions[AppStatus.Instance.CameraResolutionIndex];
                }
                return null;
            };

            scanButton.Click += (sender, e) =>
            {
                StartScan();
            };
        }

        private void M_getNumberButton_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(GetTicketByNumberActivity));
            StartActivityForResult(intent, 3);
        }

        private void M_settingsButton_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(SettingsActivity));
            StartActivity(intent);
        }


        private void M_logoutButton_Click(object sender, EventArgs e)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);

            alert.SetTitle("Pytanie...");
            alert.SetMessage("Czy na pewno chesz się wylogować?");
            // Confirming clears the stored credential and reopens login, whose result then comes
            // back under request code 0.
            alert.SetPositiveButton("TAK", (senderAlert, args) =>
            {
                AppStatus.Instance.ClearCurrentCredential();
                StartLogin();
            });

            alert.SetNegativeButton("NIE", (senderAlert, args) =>
            {
            });

            RunOnUiThread(() => {
                alert.Show();
            });
        }

        /// <summary>
        /// async void, so an exception thrown after the await is not returned to any caller.
        /// </summary>
        private async void StartScan()
        {
            // Waits a second for the camera to open before turning the torch on, if that was the
            // saved state, and focusing once.
            Task task = new Task(async () =>
            {
                await Task.Delay(1000);
                if (AppStatus.Instance.IsTorchOn)
                {
                    m_scanner.Torch(true);
                }
                m_scanner.AutoFocus();
            });
            task.Start();

            m_autoFocusTimer.Start();

            var result = await m_scanner.Scan(m_options);
            HandleScanResult(result);
            
        }

        /// <summary>
        /// Runs on a timer thread, not the UI thread; the null check covers ticks before the
        /// scanner exists.
        /// </summary>
        private void M_autoFocusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_scanner != null)
            {
                m_scanner.AutoFocus();
            }
        }

        /// <summary>
        /// Stops refocusing first, whether the scan gave a code or was abandoned.
        /// </summary>
        void HandleScanResult(ZXing.Result result)
        {
            m_autoFocusTimer.Stop();
            // A null result or empty text counts as an abandoned scan.
            if (result != null && !string.IsNullOrEmpty(result.Text))
            {
                var intent = new Intent(this, typeof(TicketActivity));
                intent.PutExtra("code", result.Text);
                StartActivityForResult(intent, 1);
                // Vibrates for 50 ms to confirm that a code was read.
                m_vibrator.Vibrate(50);


            }
            else
            {
                RunOnUiThread(() => {
                    Toast.MakeText(this, "Skanowanie przerwane!", ToastLength.Short).Show();
                });
            }
        }
    }

}
