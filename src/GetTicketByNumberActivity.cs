/*
 * Lets the user type a ticket number by hand and hands it back to the activity that started this
 * one. A non-blank entry is returned with an Ok result under the "number" extra, and a blank one
 * shows an alert and leaves the screen open. The close button returns Canceled.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using System;

namespace TicketVerification
{
    [Activity(Label = "GetTicketByNumberActivity", Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen")]
    public class GetTicketByNumberActivity : Activity
    {
        private Button m_closeButton;
        private Button m_checkButton;
        private EditText m_numberText;

        /// <summary>
        /// Binds the layout's buttons and text field and wires their click handlers, which both
        /// read these fields.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.GetTicketActivity);

            m_closeButton = this.FindViewById<Button>(Resource.Id.buttonGetTicketClose);
            m_checkButton = this.FindViewById<Button>(Resource.Id.buttonGetTicketCheck);
            m_numberText = this.FindViewById<EditText>(Resource.Id.editTextGetTicketNumber);

            m_closeButton.Click += M_closeButton_Click;
            m_checkButton.Click += M_checkButton_Click;
        }

        private void M_checkButton_Click(object sender, EventArgs e)
        {
            var number = m_numberText.Text;
            // Only whitespace-free checks pass here: "", "   " or null all fall to the alert
            // branch, while " 123 " is returned untrimmed.
            if (!string.IsNullOrWhiteSpace(number))
            {
                var intent = new Intent();
                intent.PutExtra("number", number);
                // The caller reads the value from the "number" extra, so that key must stay in
                // step with it.
                SetResult(Result.Ok, intent);
                Finish();
            }
            else
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);

                alert.SetTitle("Problem");
                alert.SetMessage("Wprowadź poprawny numer.");
                // The OK button only dismisses the dialog; the user stays on this screen to retry.
                alert.SetPositiveButton("OK", (senderAlert, args) =>
                {
                });

                RunOnUiThread(() => {
                    alert.Show();
                });
            }
        }

        private void M_closeButton_Click(object sender, EventArgs e)
        {
            var intent = new Intent();
            // The int result extra duplicates the result code; the caller only needs the code
            // itself.
            intent.PutExtra("result", (int)Result.Canceled);
            SetResult(Result.Canceled, intent);
            Finish();
        }
    }
}
