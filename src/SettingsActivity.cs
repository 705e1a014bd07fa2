/*
 * Shows and saves the app settings (gate id, service URL, camera resolution, offline-only flag)
 * kept in the shared AppStatus singleton, and downloads the gate's tickets into the local
 * database. OnCreate fills the controls from AppStatus and subscribes to the API's completion
 * event. The download button sends the first page request, and each completed page is stored and
 * sends the next request. A background thread polls m_canceledDownload to refresh and finally
 * dismiss a progress dialog, so that flag and m_downloadedCount are shared between the UI thread
 * and that thread. OnDestroy writes the control values back to AppStatus.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace TicketVerification
{
	[Activity(Label = "Ustawienia", Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen")]
	public class SettingsActivity : Activity
	{
		EditText		m_gateTextView;
		EditText		m_urlws;
		Spinner		m_captureSelector;
		Button			m_downloadButton;
		CheckBox		m_onlyOfflineCheckBox;

		Common.Mt7TicketApi	m_api;

		/// <summary>
		/// Page index for the next follow-up request, whose offset is m_pageSize * m_offsetPage;
		/// with 100 per page the second request asks for offset 100.
		/// </summary>
		int	m_offsetPage = 1;
		int	m_pageSize = 100;
		int	m_downloadedCount;

		/// <summary>
		/// True whenever no download is running; the polling thread loops only while it is false,
		/// and the completion handler sets it true on error or on a short page.
		/// </summary>
		bool m_canceledDownload = true;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.Settings);

			m_gateTextView = FindViewById<EditText>(Resource.Id.GateTextView);
			m_urlws = FindViewById<EditText>(Resource.Id.URLTextView);
			m_captureSelector = FindViewById<Spinner>(Resource.Id.CaptueremutionSpinner);
			m_downloadButton = FindViewById<Button>(Resource.Id.DownloadButton);
			m_onlyOfflineCheckBox = FindViewById<CheckBox>(Resource.Id.OnlyOfflineCheckBox);

			m_downloadButton.Click += M_downloadButton_Click;
			// The API object takes the URL stored when the activity is created, so an edited URL
			// field is used only after OnDestroy saves it and the activity is opened again.
			m_api = new Common.Mt7TicketApi(Common.AppStatus.Instance.WSURL, Common.AppStatus.Instance.GetCredential());
			m_api.GetTicketsCompleted += M_api_GetTicketsCompleted;

			ArrayAdapter	spinnerArrayAdapter = new ArrayAdapter(this, Resource.Layout.CameraResItem);
			int	selectedItemIndex = Common.AppStatus.Instance.CameraResolutionIndex;
			spinnerArrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			m_captureSelector.Adapter = spinnerArrayAdapter;
			foreach (var entry in Common.AppStatus.Instance.AvailableCameraResolution)
			{
				spinnerArrayAdapter.Add(entry.Width.ToString() + "x" + entry.Height.ToString());
			}

			// The saved index is applied only when it falls inside the listed resolutions;
			// otherwise the spinner keeps its default selection.
			if (spinnerArrayAdapter.Count > selectedItemIndex)
			{
				m_captureSelector.SetSelection(selectedItemIndex);
			}

			m_gateTextView.Text = Common.AppStatus.Instance.GateId.ToString();
			m_urlws.Text = Common.AppStatus.Instance.WSURL;
			m_onlyOfflineCheckBox.Checked = Common.AppStatus.Instance.OnlyOffline;
		}
		/// <summary>
		/// The body goes through RunOnUiThread, so database inserts and the next request both
		/// happen on the UI thread. Any error or null result ends the download, which stops the
		/// polling loop and closes the dialog, and tells the user that the download failed.
		/// </summary>
		private void M_api_GetTicketsCompleted(Common.TicketsResult tickets, Exception error)
		{
			RunOnUiThread(() =>
			{
				if(error != null ||tickets == null)
				{
					m_canceledDownload = true;
					Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
					alert.SetTitle("Problem");
					alert.SetMessage("Problem z pobraniem bazy lokalnej.");
					alert.SetPositiveButton("OK", (senderAlert, args) => {
					});
					alert.Show();
					return;
				}
				foreach (var entry in tickets.tickets)
				{
					// Key built from three ticket fields, e.g. OId 5, OtId 2, VerifyCode "AB"
					// gives "5-2-AB".
					entry.PK = string.Format("{0}-{1}-{2}", entry.OId, entry.OtId, entry.VerifyCode);
					Common.LocalDataManager.Instance.InsertTicket(entry);
				}

				// Running total shown by the progress dialog, e.g. offset 100 and count 40 give
				// 140.
				m_downloadedCount = tickets.offset + tickets.count;

				// A page shorter than the limit is taken as the last one, e.g. 40 of 100 ends the
				// chain.
				if (tickets.count < tickets.limit)
				{
					m_canceledDownload = true;
					return;
				}


				// Uses the page index before the increment, so requests go to offsets 100, 200,
				// 300 and so on.
				m_api.GetTicketsAsync(Common.AppStatus.Instance.GateId, m_pageSize, m_pageSize * m_offsetPage);
				m_offsetPage++;
			});
		}

		private void M_downloadButton_Click(object sender, EventArgs e)
		{
			int gateId;

			if (int.TryParse(m_gateTextView.Text, out gateId))
			{
				try
				{

					Common.AppStatus.Instance.GateId = gateId;
					// Reset because the first page, at offset 0, is requested right here and the
					// handler continues from page 1.
					m_offsetPage = 1;
					Common.LocalDataManager.Instance.CreateDatabase();
					m_api.GetTicketsAsync(Common.AppStatus.Instance.GateId, m_pageSize, 0);
					var progressDialog = ProgressDialog.Show(this, "Proszę czekać...", "Pobieranie bazy...", true);
					m_canceledDownload = false;

					// Polls every 100 ms off the UI thread and posts each dialog update back to
					// it.
					new System.Threading.Thread(new System.Threading.ThreadStart(() =>
					{
						RunOnUiThread(() =>
						{
							Toast.MakeText(this, "Pobieranie bazy...", ToastLength.Long).Show();
						});


						while (!m_canceledDownload)
						{
							System.Threading.Thread.Sleep(100);
							RunOnUiThread(() =>
							{
								progressDialog.SetMessage("Pobieranie bazy...\nPobrano: " + m_downloadedCount.ToString());
							});
						}
						// Cleared so the next download's dialog starts counting from zero.
						m_downloadedCount = 0;

						RunOnUiThread(() =>
						{
							progressDialog.Dismiss();
						});
					})).Start();

				}
				catch (Exception err)
				{
					// Any exception thrown before the polling thread starts ends up here, and its
					// message is shown instead of a progress dialog.
					Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
					alert.SetTitle("Problem");
					alert.SetMessage(err.Message);
					alert.SetPositiveButton("OK", (senderAlert, args) => {
					});

					RunOnUiThread(() => {
						alert.Show();
					});
				}
			}
			else
			{
				Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
				alert.SetTitle("Problem");
				alert.SetMessage("Wprowadź poprawny identyfikator bramki.");
				alert.SetPositiveButton("OK", (senderAlert, args) => {
				});

				RunOnUiThread(() => {
					alert.Show();
				});
			}

		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			int gateId;
			
			// The gate id is saved only when the field parses as an integer; otherwise the stored
			// value stays.
			if (int.TryParse(m_gateTextView.Text, out gateId))
			{
				Common.AppStatus.Instance.GateId = gateId;
			}

			// For an ArrayAdapter the item id equals its position, so this is the index into
			// AvailableCameraResolution.
			long selectedResolution = m_captureSelector.SelectedItemId;

			Common.AppStatus.Instance.CameraResolutionIndex = (int)selectedResolution;
			Common.AppStatus.Instance.OnlyOffline = m_onlyOfflineCheckBox.Checked;
			Common.AppStatus.Instance.WSURL = m_urlws.Text;
		}
	}
}
