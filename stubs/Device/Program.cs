// The start, doing the device's part: it turns the Android stand-in on with the app, stores the
// service URL as the app's WSURL preference, launches the activity marked MainLauncher and lets a
// person use the screens by typed commands, showing the screen as text after each one.
// Usage: Device [service URL] [data folder, ./device-data by default; it survives restarts]
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using TicketVerification;
using TicketVerification.Common;

namespace Device
{
    public static class Program
    {
        private const string Help = "Commands: tap <id> | type <id> <text> | select <id> <item> | press <dialog button> | back | screen (off and on) | camera <code> | quit; an empty line shows the screen again.";
        private static int s_shownEvents;

        public static void Main(string[] args)
        {
            Phone.Boot(args.Length > 1 ? args[1] : "device-data", typeof(MainActivity).Assembly);
            if (args.Length > 0)
            {
                AppStatus.Instance.WSURL = args[0];
            }
            Phone.Launch();
            Console.WriteLine(Help);
            Show();
            string line;
            while (!Phone.Closed && (line = Console.ReadLine()) != null)
            {
                var command = line.Trim().Split(' ', 2);
                var rest = command.Length > 1 ? command[1].Trim() : "";
                var target = rest.Split(' ', 2);
                try
                {
                    switch (command[0])
                    {
                        case "":
                            break;
                        case "tap":
                            Phone.Tap(rest);
                            break;
                        case "type":
                            Phone.Type(target[0], target.Length > 1 ? target[1] : "");
                            break;
                        case "select":
                            Phone.Select(target[0], target.Length > 1 ? target[1] : "");
                            break;
                        case "press":
                            Phone.Press(rest);
                            break;
                        case "back":
                            Phone.Back();
                            break;
                        case "screen":
                            Phone.ScreenOffAndOn();
                            break;
                        case "camera":
                            Phone.HoldCode(rest);
                            break;
                        case "quit":
                            return;
                        default:
                            Console.WriteLine(Help);
                            break;
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
                {
                    Console.WriteLine("! " + e.Message);
                }
                Show();
            }
        }

        /// <summary>
        /// Gives a quick answer of the service its moment, waits for the UI thread, then shows the
        /// screen, its dialogs and what the device did since the last time.
        /// </summary>
        private static void Show()
        {
            Thread.Sleep(300);
            Phone.Settle();
            Console.Write(Phone.Looper.Invoke(() =>
            {
                var text = new StringBuilder();
                var top = Phone.Top;
                if (Phone.Closed)
                {
                    text.AppendLine("--- the app is closed ---");
                }
                else if (Phone.Scanner != null)
                {
                    var resolution = Phone.Scanner.Resolution;
                    text.AppendLine("--- camera " + resolution.Width + "x" + resolution.Height + ", torch " + (Phone.Scanner.IsTorchOn ? "on" : "off") + ", focused " + Phone.Scanner.FocusCount + "x ---");
                }
                else if (top != null)
                {
                    var label = top.GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().First().Label;
                    text.AppendLine("--- " + label + " (" + top.GetType().Name + ") ---");
                }
                AppendViews(Phone.Screen, text);
                foreach (var dialog in Phone.Dialogs.OfType<AlertDialog>())
                {
                    text.AppendLine((dialog is ProgressDialog ? "  [progress] " : "  [dialog] ") + dialog.Title + ": " + dialog.Message.Replace("\n", " | ")
                        + string.Concat(dialog.Buttons.Select(b => " [" + b.Text + "]")));
                }
                var events = Phone.Events;
                foreach (var deviceEvent in events.Skip(s_shownEvents))
                {
                    text.AppendLine("  * " + deviceEvent);
                }
                s_shownEvents = events.Count;
                if (Phone.Crash != null)
                {
                    text.AppendLine("  ! the app stopped: " + Phone.Crash);
                }
                return text.ToString();
            }));
        }

        private static void AppendViews(View view, StringBuilder text)
        {
            if (view == null || !view.IsShown)
            {
                return;
            }
            var name = Phone.IdName(view.Id);
            if (name != null)
            {
                text.Append(view == Phone.Focused ? "> " : "  ").Append(name).Append(": ").AppendLine(Describe(view));
            }
            var group = view as ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                AppendViews(group.GetChildAt(i), text);
            }
        }

        private static string Describe(View view)
        {
            var spinner = view as Spinner;
            if (spinner != null)
            {
                var items = Enumerable.Range(0, spinner.Adapter?.Count ?? 0).Select(i => (i == spinner.SelectedItemPosition ? "(*) " : "( ) ") + spinner.Adapter.GetItem(i));
                return string.Join("  ", items);
            }
            var check = view as CompoundButton;
            if (check != null)
            {
                return (check.Checked ? "[x] " : "[ ] ") + check.Text;
            }
            if (view is Button)
            {
                return "[" + ((Button)view).Text + "]";
            }
            if (view is EditText)
            {
                return "\"" + ((EditText)view).Text + "\"";
            }
            var label = view as TextView;
            if (label != null)
            {
                return label.Text + (view.BackgroundColor.ToArgb() != 0 ? "  (" + view.BackgroundColor + ")" : "");
            }
            return view.GetType().Name;
        }
    }
}
