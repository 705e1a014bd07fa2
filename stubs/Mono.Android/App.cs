// Stand-in for Xamarin.Android's Android.App: activities on the stand-in device's back stack,
// the application, and the dialogs the device shows (see Phone.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        public static Context Context
        {
            get { return Phone.Application; }
        }
    }

    public class Activity : Context
    {
        internal View Content;
        internal Activity Caller;
        internal int RequestCode;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;

        public Intent Intent { get; set; }

        public Application Application
        {
            get { return Phone.Application; }
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void SetContentView(int layoutResID)
        {
            Content = Phone.Inflate(layoutResID, this);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Content?.FindViewById<T>(id);
        }

        public void StartActivity(Intent intent)
        {
            Phone.Start(this, intent, -1);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.Start(this, intent, requestCode);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            Phone.Finish(this);
        }

        public void RunOnUiThread(Action action)
        {
            if (Phone.Looper.IsCurrent)
            {
                action();
            }
            else
            {
                Phone.Looper.Enqueue(action);
            }
        }
    }

    public class Dialog
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public void Show()
        {
            Phone.Show(this);
        }

        /// <summary>
        /// Hide dismisses the dialog in this stub, the same as Dismiss; on Android, hide only hides
        /// it, and Show can bring back the same dialog.
        /// </summary>
        public void Hide()
        {
            Phone.Dismiss(this);
        }

        public void Dismiss()
        {
            Phone.Dismiss(this);
        }
    }

    public class AlertDialog : Dialog
    {
        public class DialogButton
        {
            public string Text;
            public EventHandler<DialogClickEventArgs> Handler;
            public int Which;
        }

        public readonly List<DialogButton> Buttons = new List<DialogButton>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        public string Title { get; private set; }
        public string Message { get; private set; }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        internal void Press(string text)
        {
            var button = Buttons.First(b => b.Text == text);
            Dismiss();
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
        }

        public class Builder
        {
            private readonly AlertDialog m_dialog;

            public Builder(Context context)
            {
                m_dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                m_dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                m_dialog.SetMessage(message);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.Buttons.Add(new DialogButton { Text = text, Handler = handler, Which = -1 });
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_dialog.Buttons.Add(new DialogButton { Text = text, Handler = handler, Which = -2 });
                return this;
            }

            public AlertDialog Show()
            {
                m_dialog.Show();
                return m_dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        /// <summary>
        /// The indeterminate argument is ignored in this stub; on Android it chooses between a
        /// spinning indicator and a progress bar.
        /// </summary>
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Show();
            return dialog;
        }
    }
}
