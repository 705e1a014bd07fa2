/*
 * Shows the result of checking one ticket, started either with a scanned code or with a ticket
 * number in the intent. A scanned code is verified at once, through the server or, in offline-only
 * mode, the local database. A number is first only looked up; the next button then verifies it
 * with a code rebuilt from the lookup. Server replies arrive through the API events and are moved
 * to the UI thread before DisplayTicket updates the status label, detail table, sound and
 * vibration. The activity ends with Ok to ask for the next scan, or with Canceled when closed or
 * after a looked-up ticket has been verified.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using TicketVerification.Common;
using Android.Views;
using Android.Media;
using Android.Graphics;

namespace TicketVerification
{
    /// <summary>
    /// The activity handles orientation and screen size changes itself, which keeps it and its
    /// m_created flag alive across rotation, so the ticket is not verified a second time.
    /// </summary>
    [Activity(Label = "Informacje o bilecie", Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation| Android.Content.PM.ConfigChanges.ScreenSize)]
    public class TicketActivity : Activity
    {
        private TextView m_statusLabel;
        /// <summary>
        /// Code used for verification: either the scanned code from the intent or one rebuilt by
        /// DisplayTicket from OrderId, Id and VerifyCode.
        /// </summary>
        private string m_code;
        /// <summary>
        /// Ticket number from the intent. It is non-empty only when the activity was opened for a
        /// number lookup, which changes what the buttons and DisplayTicket do.
        /// </summary>
        private string m_number;
        private TextView m_nameLabel;
        private ScrollView m_detailTicketTable;
        private TextView m_typeTicketLabel;
        private TextView m_dateLabel;
        private TextView m_timeLabel;
        private TextView m_personCountLabel;
        private TextView m_orderIdLabel;
        private TextView m_ticketNumberLabel;
        private TextView m_verificationCodeLabel;
        private TextView m_usedAtLabel;
        private TextView m_usedByLabel;
        private TextView m_priceLabel;
        private TextView m_createdAtLabel;
        private TextView m_canceledAtLabel;
        private Button m_nextButton;
        private Button m_closeButton;
        /// <summary>
        /// Set by OnStart on its first run, so returning to the activity does not repeat the check.
        /// </summary>
        private bool m_created = false;
        private Vibrator m_vibrator;
        private TableLayout m_tableDetail;
        private Mt7TicketApi m_api;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Ticket);
            m_vibrator = (Vibrator)GetSystemService(Context.VibratorService);
            m_statusLabel = FindViewById<TextView>(Resource.Id.TicketStatusLabel);
            m_nameLabel = FindViewById<TextView>(Resource.Id.NameLabel);
            m_typeTicketLabel = FindViewById<TextView>(Resource.Id.TicketTypeDetailLabel);
            m_dateLabel = FindViewById<TextView>(Resource.Id.DateDetailtLabel);
            m_timeLabel = FindViewById<TextView>(Resource.Id.TimeDetailtLabel);
            m_personCountLabel = FindViewById<TextView>(Resource.Id.PersonCountDetailLabel);
            m_orderIdLabel = FindViewById<TextView>(Resource.Id.OrderIdDetailLabel);
            m_ticketNumberLabel = FindViewById<TextView>(Resource.Id.TicketNumberDetailLabel);
            m_verificationCodeLabel = FindViewById<TextView>(Resource.Id.VerificationCodeDetailLabel);
            m_usedAtLabel = FindViewById<TextView>(Resource.Id.UsedAtDetailLabel);
            m_usedByLabel = FindViewById<TextView>(Resource.Id.UsedByNameDetailLabel);
            m_priceLabel = FindViewById<TextView>(Resource.Id.PriceDetailLabel);
            m_createdAtLabel = FindViewById<TextView>(Resource.Id.CreatedAtDetailLabel);
            m_canceledAtLabel = FindViewById<TextView>(Resource.Id.CanceledAtDetailLabel);
            m_nextButton = FindViewById<Button>(Resource.Id.NextButton);
            m_closeButton = FindViewById<Button>(Resource.Id.CloseButton);
            m_detailTicketTable = FindViewById<ScrollView>(Resource.Id.DetailTableScrollView);
            m_tableDetail = FindViewById<TableLayout>(Resource.Id.TableDetail);

            m_tableDetail.Click += M_screenLayout_Click;
            m_nextButton.Click += M_nextButton_Click;
            m_closeButton.Click += M_closeButton_Click;
            // A new API object per activity reads the service URL and credential as they are now.
            // Handlers are attached here, before OnStart sends any request.
            m_api = new Mt7TicketApi(AppStatus.Instance.WSURL, AppStatus.Instance.GetCredential());
            m_api.VerifyCompleted += Api_VerifyCompleted;
            m_api.GetTicketCompleted += Api_GetTicketCompleted;
            // m_created is only set in OnStart, so this branch always runs for a new instance: it
            // shows the pending INFO status and reads the scanned code.
            if (!m_created)
            {
                SetLabelStatus("Trwa weryfikacja...", LabelStatuses.INFO);
                m_code = Intent.GetStringExtra("code");
            }
        }

        /// <summary>
        /// Tapping the detail table closes the screen with Ok only in number mode; in code mode it
        /// does nothing.
        /// </summary>
        private void M_screenLayout_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrWhiteSpace(m_number))
                return;
            Intent result = new Intent();
            result.PutExtra("result", (int)Result.Ok);
            SetResult(Result.Ok, result);
            Finish();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (m_created)
                return;
            m_created = true;
            // Scanned-code path: verification runs once, and the method returns without reading
            // the number extra.
            if(!String.IsNullOrWhiteSpace(m_code))
            {
                if(!AppStatus.Instance.OnlyOffline)
                {
                    // Online, the server decides what is shown. The local CheckTicket also runs so
                    // the local copy marks the ticket USED too; its result and any error are
                    // ignored.
                    m_api.VerifyAsync(m_code, AppStatus.Instance.GateId);
                    try
                    {
                        LocalDataManager.Instance.CheckTicket(m_code);
                    }catch
                    {

                    }
                }else
                {
                    try
                    {
                        var ticket = LocalDataManager.Instance.CheckTicket(m_code);
                        // Offline, the local result is shown directly. A null ticket is shown as
                        // not found, and an exception as a connection problem.
                        DisplayTicket(ticket, null, true);
                    }catch(Exception ex)
                    {
                        DisplayTicket(null, ex, true);
                    }
                }

                return;
            }
            m_number = Intent.GetStringExtra("number");
            if (!String.IsNullOrWhiteSpace(m_number))
            {
                if (!AppStatus.Instance.OnlyOffline)
                {
                    // Online lookups show their result in Api_GetTicketCompleted with auto false,
                    // so a NEW ticket gets the next button relabelled for verification.
                    m_api.GetTicketAsync(m_number, AppStatus.Instance.GateId);
                }else
                {
                    try
                    {
                        var ticket = LocalDataManager.Instance.GetTicket(m_number);
                        DisplayTicket(ticket, null, false);
                    }catch(Exception ex)
                    {
                        // auto is true here, unlike the success path above; DisplayTicket does not
                        // read it when the ticket is null.
                        DisplayTicket(null, ex, true);
                    }
                }

                return;
            }
            // Reached only when neither extra holds a non-blank value.
            SetLabelStatus("Brak identyfikatora biletu...", LabelStatuses.ERROR);
        }

        private void Api_GetTicketCompleted(Ticket obj, Exception exc)
        {
            // View changes are marshalled to the UI thread, because this handler is called from
            // the request callback rather than from the UI.
            RunOnUiThread(() =>
            {
                DisplayTicket(obj, exc, false);
            });
        }

        /// <summary>
        /// auto is false only for the first display of a number lookup, and then the next button is
        /// relabelled. Any status other than NEW, INVALID or CANCELED is shown as already used.
        /// </summary>
        private void DisplayTicket(Ticket obj, Exception exc, bool auto)
        {
            // Details are hidden first and shown again only at the end, so a missing ticket leaves
            // the table hidden.
            m_detailTicketTable.Visibility = ViewStates.Gone;
            if (obj == null)
            {
                // No ticket and no exception means a lookup found nothing, or the server replied
                // with a non-200 status without a transport error.
                if (exc == null)
                    SetLabelStatus("Nie odnaleziono biletu lub brak uprawnień", LabelStatuses.ERROR);
                else
                    SetLabelStatus("Problem z połączeniem z serwerem", LabelStatuses.ERROR);
                m_vibrator.Vibrate(200);
                AppStatus.Instance.PlaySoundAsync(Tone.CdmaAbbrAlert);
                return;
            }

            if (obj.Status == "NEW")
            {
                SetLabelStatus("Bilet aktywny", LabelStatuses.OK);
                AppStatus.Instance.PlaySoundAsync(Tone.SupIntercept);
                if (!auto)
                    m_nextButton.Text = "Skasuj bilet";
                // Both fields are set only after a number lookup has rebuilt m_code and the next
                // button has verified it. A NEW result then means the ticket was just consumed, so
                // the activity ends with Canceled. Finish does not return, so the lines below
                // still run.
                if(!String.IsNullOrWhiteSpace(m_number) && !String.IsNullOrWhiteSpace(m_code))
                {
                    Toast.MakeText(this, "Bilet został skasowany", ToastLength.Long).Show();
                    var res = new Intent();
                    SetResult(Result.Canceled, res);
                    Finish();
                }
                // Rebuilt code: OrderId 15, Id 42 and VerifyCode AB give 15-42-AB, which
                // M_nextButton_Click passes to the server or to the local check.
                m_code = String.Format("{0}-{1}-{2}", obj.OrderId, obj.Id, obj.VerifyCode);
            }
            else
            {
                if (obj.Status == "INVALID")
                    SetLabelStatus("Bilet na inny dzień", LabelStatuses.ERROR);
                else if (obj.Status == "CANCELED")
                    SetLabelStatus("Bilet anulowany", LabelStatuses.ERROR);
                else
                    SetLabelStatus("Bilet wykorzystany", LabelStatuses.ERROR);
                AppStatus.Instance.PlaySoundAsync(Tone.CdmaAbbrAlert);
                m_vibrator.Vibrate(200);
            }
            m_nameLabel.Text = obj.ProductName;
            m_orderIdLabel.Text = obj.OrderId.ToString();
            m_ticketNumberLabel.Text = obj.Id.ToString();
            m_verificationCodeLabel.Text = obj.VerifyCode;
            m_typeTicketLabel.Text = obj.ConsumerCategoryName;
            if (obj.Date.HasValue)
                m_dateLabel.Text = obj.Date.Value.ToString("yyyy-MM-dd");
            else
                m_dateLabel.Text = "";
            if (obj.Time.HasValue)
                m_timeLabel.Text = obj.Time.Value.ToString(@"hh\:mm");
            else
                m_timeLabel.Text = "";
            // GetPrice decides which price is shown; F2 prints it with two decimals.
            m_priceLabel.Text = obj.GetPrice().ToString("F2");
            m_personCountLabel.Text = obj.Count.ToString();
            m_createdAtLabel.Text = obj.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss");
            if(obj.IssuedAt.HasValue)
                m_usedAtLabel.Text = obj.IssuedAt.Value.ToString("yyyy-MM-dd HH:mm:ss");
            else
                m_usedAtLabel.Text = "";
            if (obj.CanceledDate.HasValue)
                m_canceledAtLabel.Text = obj.CanceledDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
            else
                m_canceledAtLabel.Text = "";
            m_usedByLabel.Text = obj.ScannedByName;
            m_detailTicketTable.Visibility = ViewStates.Visible;
        }

        private void M_closeButton_Click(object sender, EventArgs e)
        {
            Intent result = new Intent();
            SetResult(Result.Canceled, result);
            Finish();
        }

        /// <summary>
        /// With no number, the screen closes with Ok so the caller can scan again. In number mode
        /// with a rebuilt code, it verifies the ticket, repeating OnStart's online and offline
        /// handling.
        /// </summary>
        private void M_nextButton_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrWhiteSpace(m_number))
            {
                var res = new Intent();
                res.PutExtra("result", (int)Result.Ok);
                SetResult(Result.Ok, res);
                Finish();
                return;
            }
            if (!String.IsNullOrWhiteSpace(m_number) && !String.IsNullOrWhiteSpace(m_code))
            {
                if (!AppStatus.Instance.OnlyOffline)
                {
                    m_api.VerifyAsync(m_code, AppStatus.Instance.GateId);

                    try
                    {
                        LocalDataManager.Instance.CheckTicket(m_code);
                    }catch
                    {

                    }
                }else
                {
                    try
                    {
                        var ticket = LocalDataManager.Instance.CheckTicket(m_code);
                        DisplayTicket(ticket, null, true);
                    }
                    catch (Exception ex)
                    {
                        DisplayTicket(null, ex, true);
                    }
                }

                return;
            }
            // Number mode without a code, for instance when the lookup found nothing, also closes
            // with Ok.
            var result = new Intent();
            result.PutExtra("result", (int)Result.Ok);
            SetResult(Result.Ok, result);
            Finish();
        }

        protected override void OnDestroy()
        {
            // Unsubscribing stops a reply that arrives after the activity is destroyed from
            // updating its views.
            m_api.VerifyCompleted -= Api_VerifyCompleted;
            m_api.GetTicketCompleted -= Api_GetTicketCompleted;
            base.OnDestroy();
        }

        /// <summary>
        /// The text colour is reset to white on every call, and only INFO and WARNING switch it to
        /// black. The default case leaves the previous background.
        /// </summary>
        private void SetLabelStatus(string msg, LabelStatuses status)
        {
            m_statusLabel.Visibility = ViewStates.Visible;
            m_statusLabel.Text = msg;
            m_statusLabel.SetTextColor(Android.Graphics.Color.White);
            m_statusLabel.TextAlignment = TextAlignment.Center;
            m_statusLabel.Gravity = GravityFlags.Center;
            switch (status)
            {
                case LabelStatuses.INFO:
                    m_statusLabel.SetTextColor(Android.Graphics.Color.Black);
                    m_statusLabel.SetBackgroundColor(Android.Graphics.Color.AliceBlue);
                    break;
                case LabelStatuses.WARNING:
                    m_statusLabel.SetTextColor(Android.Graphics.Color.Black);
                    m_statusLabel.SetBackgroundColor(Android.Graphics.Color.Orange);
                    break;
                case LabelStatuses.OK:
                    m_statusLabel.SetBackgroundColor(Android.Graphics.Color.Green);
                    break;
                case LabelStatuses.ERROR:
                    m_statusLabel.SetBackgroundColor(Android.Graphics.Color.Red);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Verification replies always display with auto true, so the next button keeps its current
        /// text.
        /// </summary>
        void Api_VerifyCompleted(Ticket obj, Exception exc)
        {
            RunOnUiThread(() =>
            {
                DisplayTicket(obj, exc, true);
            });
        }
    }
}
