// Stand-in for Xamarin.Android's Android.Views and Android.Widget: views that hold their state
// (text, checked, selection, visibility, colours) and their click handlers, built from the app's
// layout files by the stand-in device (see Phone.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using AndroidStandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Center = 17
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Center = 4
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
            Id = -1;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewGroup Parent { get; private set; }
        public ViewStates Visibility { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public Color BackgroundColor { get; private set; }

        public event EventHandler Click;

        /// <summary>
        /// True when this view and all that hold it are visible.
        /// </summary>
        public bool IsShown
        {
            // A view with no parent counts as shown here, so a view not yet added to any layout
            // passes; Android's IsShown is false for a view that is not attached to a window.
            get { return Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown); }
        }

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        public bool RequestFocus()
        {
            // Focus always moves to this view and true is returned, with no check that the view
            // can take focus, unlike Android, which returns false for a view that is not
            // focusable.
            Phone.Focused = this;
            return true;
        }

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)Find(id);
        }

        internal virtual View Find(int id)
        {
            return Id == id ? this : null;
        }

        internal void AttachTo(ViewGroup parent)
        {
            Parent = parent;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> m_children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount
        {
            get { return m_children.Count; }
        }

        public View GetChildAt(int index)
        {
            return m_children[index];
        }

        public void AddView(View child)
        {
            child.AttachTo(this);
            m_children.Add(child);
        }

        internal override View Find(int id)
        {
            return base.Find(id) ?? m_children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
        }
    }

    public class LayoutInflater
    {
        private readonly Context m_context;

        private LayoutInflater(Context context)
        {
            m_context = context;
        }

        public static LayoutInflater FromContext(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            var view = Phone.Inflate(resource, m_context);
            if (root == null)
            {
                return view;
            }
            root.AddView(view);
            return root;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public Color TextColor { get; private set; }
        public GravityFlags Gravity { get; set; }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }

        public override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            // Always true here, while Android's CompoundButton returns whether a click listener
            // handled the click; the checked state still flips before the listeners run.
            return true;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class Spinner : View
    {
        private int m_position = -1;

        public Spinner(Context context) : base(context)
        {
        }

        public ArrayAdapter Adapter { get; set; }

        /// <summary>
        /// The chosen item, else the first one as Android selects it; -1 with no items.
        /// </summary>
        public int SelectedItemPosition
        {
            get
            {
                int count = Adapter?.Count ?? 0;
                return count == 0 ? -1 : m_position >= 0 && m_position < count ? m_position : 0;
            }
        }

        /// <summary>
        /// An ArrayAdapter's item id is its position; long.MinValue when nothing is selected.
        /// </summary>
        public long SelectedItemId
        {
            get { return SelectedItemPosition < 0 ? long.MinValue : SelectedItemPosition; }
        }

        public void SetSelection(int position)
        {
            m_position = position;
        }
    }

    public class ArrayAdapter
    {
        private readonly List<object> m_items = new List<object>();

        public ArrayAdapter(Context context, int textViewResourceId)
        {
            ItemLayout = textViewResourceId;
        }

        public int ItemLayout { get; }
        public int DropDownItemLayout { get; private set; }

        public int Count
        {
            get { return m_items.Count; }
        }

        public void Add(object item)
        {
            m_items.Add(item);
        }

        public object GetItem(int position)
        {
            return m_items[position];
        }

        public void SetDropDownViewResource(int resource)
        {
            DropDownItemLayout = resource;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        private readonly string m_text;
        private readonly ToastLength m_duration;

        private Toast(string text, ToastLength duration)
        {
            m_text = text;
            m_duration = duration;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public void Show()
        {
            // Nothing appears on the screen: the toast only becomes a line in the device's event
            // list with its length and text, and the context it was made with is ignored.
            Phone.Record("toast (" + m_duration + "): " + m_text);
        }
    }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Layout
        {
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}
