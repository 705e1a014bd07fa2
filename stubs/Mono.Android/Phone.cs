// Stand-in for the Android device that runs this one app; not part of Xamarin.Android. It holds
// the UI thread, the activity back stack, what is on the screen (dialogs, the scanner's overlay),
// the events the device shows (toasts, vibrations, tones, torch) and the device's data folder.
// stubs/Device and the tests drive the app through it as a person would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;

namespace AndroidStandIn
{
    /// <summary>
    /// The UI thread: it runs posted work in order, and it is the SynchronizationContext that an
    /// await begun on it comes back to.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        private readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        private readonly Thread m_thread;
        private int m_pending;

        public Looper()
        {
            m_thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            m_thread.Start();
        }

        public bool IsCurrent
        {
            get { return Thread.CurrentThread == m_thread; }
        }

        public bool IsIdle
        {
            get { return Volatile.Read(ref m_pending) == 0; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public void Enqueue(Action work)
        {
            Interlocked.Increment(ref m_pending);
            m_queue.Add(work);
        }

        /// <summary>
        /// Runs the work on this thread and waits for it. An exception in it is the app's crash.
        /// </summary>
        public T Invoke<T>(Func<T> work)
        {
            if (IsCurrent)
            {
                return work();
            }
            T result = default(T);
            var done = new ManualResetEventSlim();
            Enqueue(() =>
            {
                try
                {
                    result = work();
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
            return result;
        }

        public void Invoke(Action work)
        {
            Invoke(() =>
            {
                work();
                return true;
            });
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in m_queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Phone.Crash = e;
                }
                finally
                {
                    Interlocked.Decrement(ref m_pending);
                }
            }
        }
    }

    public static class Phone
    {
        private static readonly XNamespace s_android = "http://schemas.android.com/apk/res/android";
        private static readonly List<Activity> s_stack = new List<Activity>();
        private static readonly List<Dialog> s_dialogs = new List<Dialog>();
        private static readonly List<string> s_events = new List<string>();

        public static readonly Looper Looper = new Looper();
        internal static readonly Android.OS.Vibrator Vibrator = new Android.OS.Vibrator();

        public static string DataDir { get; private set; }
        public static Assembly App { get; private set; }
        public static Application Application { get; private set; }
        public static MobileBarcodeScanner Scanner { get; internal set; }
        public static View Focused { get; internal set; }
        public static Exception Crash { get; internal set; }
        public static bool Closed { get; private set; }

        /// <summary>
        /// Turns the device on with the app installed: nothing runs yet, the data folder stays.
        /// </summary>
        public static void Boot(string dataDir, Assembly app)
        {
            Looper.Invoke(() =>
            {
                DataDir = Directory.CreateDirectory(dataDir).FullName;
                App = app;
                Application = new Application();
                s_stack.Clear();
                s_dialogs.Clear();
                lock (s_events)
                {
                    s_events.Clear();
                }
                Scanner = null;
                Focused = null;
                Crash = null;
                Closed = false;
                ResourceIdManager.UpdateIdValues();
            });
        }

        /// <summary>
        /// Starts the activity that the app marks MainLauncher, as the launcher icon does.
        /// </summary>
        public static void Launch()
        {
            var main = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Start(null, new Intent(Application, main), -1);
        }

        public static Activity Top
        {
            get { return s_stack.LastOrDefault(); }
        }

        /// <summary>
        /// The views on the screen: the scanner's overlay while the camera is open, else the top
        /// activity's content.
        /// </summary>
        public static View Screen
        {
            get { return Scanner != null ? Scanner.CustomOverlay : Top?.Content; }
        }

        public static IList<Dialog> Dialogs
        {
            get { return s_dialogs.ToList(); }
        }

        public static IList<string> Events
        {
            get
            {
                lock (s_events)
                {
                    return s_events.ToList();
                }
            }
        }

        public static string IdName(int id)
        {
            return ResourceIdManager.Ids.FirstOrDefault(p => p.Value == id).Key;
        }

        /// <summary>
        /// Waits until the UI thread has run all that was posted to it, two seconds at most, so
        /// that a long job shows its progress.
        /// </summary>
        public static void Settle()
        {
            for (int quiet = 0, wait = 0; quiet < 3 && wait < 100; wait++, Thread.Sleep(20))
            {
                quiet = Looper.IsIdle ? quiet + 1 : 0;
            }
        }

        public static void Tap(string idName)
        {
            var view = Reachable<View>(idName);
            Looper.Invoke(() => view.PerformClick());
        }

        public static void Type(string idName, string text)
        {
            var view = Reachable<EditText>(idName);
            Looper.Invoke(() => view.Text = text);
        }

        public static void Select(string idName, string item)
        {
            var spinner = Reachable<Spinner>(idName);
            int position = Looper.Invoke(() => Enumerable.Range(0, spinner.Adapter?.Count ?? 0).FirstOrDefault(i => spinner.Adapter.GetItem(i).ToString() == item, -1));
            if (position < 0)
            {
                throw new ArgumentException(idName + " has no item " + item);
            }
            Looper.Invoke(() => spinner.SetSelection(position));
        }

        /// <summary>
        /// Presses a button of the dialog on top, by its text.
        /// </summary>
        public static void Press(string button)
        {
            var dialog = Looper.Invoke(() => s_dialogs.OfType<AlertDialog>().LastOrDefault(d => d.Buttons.Any(b => b.Text == button)));
            if (dialog == null)
            {
                throw new ArgumentException("No dialog has the button " + button);
            }
            Looper.Invoke(() => dialog.Press(button));
        }

        /// <summary>
        /// The back key: it closes the camera, else a dialog that can be cancelled, else the top
        /// activity. A progress dialog can't be cancelled.
        /// </summary>
        public static void Back()
        {
            Looper.Invoke(() =>
            {
                var dialog = s_dialogs.LastOrDefault();
                if (Scanner != null)
                {
                    Scanner.Cancel();
                }
                else if (dialog == null)
                {
                    Top?.OnBackPressed();
                }
                else if (!(dialog is ProgressDialog))
                {
                    dialog.Dismiss();
                }
            });
        }

        /// <summary>
        /// The power key, twice: the screen goes off and on, and the activity on top starts again.
        /// </summary>
        public static void ScreenOffAndOn()
        {
            Looper.Invoke(() => Top?.OnStart());
        }

        /// <summary>
        /// Holds a code in front of the camera; the open scan reads it.
        /// </summary>
        public static void HoldCode(string code)
        {
            var scanner = Looper.Invoke(() => Scanner);
            if (scanner == null)
            {
                throw new InvalidOperationException("The camera is not open.");
            }
            Looper.Invoke(() => scanner.Read(code));
        }

        private static T Reachable<T>(string idName) where T : View
        {
            int id;
            ResourceIdManager.Ids.TryGetValue(idName, out id);
            var view = Looper.Invoke(() => s_dialogs.Count == 0 && Screen != null ? Screen.FindViewById<View>(id) : null) as T;
            if (view == null || !view.IsShown)
            {
                throw new ArgumentException("No " + typeof(T).Name + " " + idName + " can be reached on the screen.");
            }
            return view;
        }

        internal static void Record(string deviceEvent)
        {
            lock (s_events)
            {
                s_events.Add(deviceEvent);
            }
        }

        internal static void Show(Dialog dialog)
        {
            Looper.Invoke(() =>
            {
                if (!s_dialogs.Contains(dialog))
                {
                    s_dialogs.Add(dialog);
                }
            });
        }

        internal static void Dismiss(Dialog dialog)
        {
            Looper.Invoke(() => s_dialogs.Remove(dialog));
        }

        /// <summary>
        /// Runs after the caller's current callback: a new instance with the intent, OnCreate,
        /// OnStart.
        /// </summary>
        internal static void Start(Activity caller, Intent intent, int requestCode)
        {
            Looper.Enqueue(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity.Caller = caller;
                activity.RequestCode = requestCode;
                s_stack.Add(activity);
                activity.OnCreate(null);
                activity.OnStart();
            });
        }

        /// <summary>
        /// Pops the activity: OnDestroy, the caller's OnActivityResult when it was started for a
        /// result, then OnStart of the activity now on top. With none left the app is closed.
        /// </summary>
        internal static void Finish(Activity activity)
        {
            Looper.Enqueue(() =>
            {
                bool wasTop = activity == Top;
                if (!s_stack.Remove(activity))
                {
                    return;
                }
                s_dialogs.RemoveAll(d => d.Context == activity);
                activity.OnDestroy();
                if (activity.RequestCode >= 0 && s_stack.Contains(activity.Caller))
                {
                    activity.Caller.OnActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                }
                if (s_stack.Count == 0)
                {
                    Closed = true;
                }
                else if (wasTop)
                {
                    Top.OnStart();
                }
            });
        }

        /// <summary>
        /// Builds the views of the app's Resources/layout/&lt;name&gt;.axml, the name and each
        /// @+id found through the app's Resource constants.
        /// </summary>
        internal static View Inflate(int layout, Context context)
        {
            var name = ResourceIdManager.Layouts.First(p => p.Value == layout).Key;
            return Build(XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml")), context);
        }

        private static View Build(XElement element, Context context)
        {
            var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName)
                ?? typeof(View).Assembly.GetType("Android.Views." + element.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(s_android + "id");
            if (id != null)
            {
                view.Id = ResourceIdManager.Ids[id.Substring(id.IndexOf('/') + 1)];
            }
            if (view is TextView text)
            {
                text.Text = (string)element.Attribute(s_android + "text") ?? "";
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child, context));
            }
            return view;
        }
    }
}
