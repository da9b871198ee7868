// Stand-in for Android's views and widgets (Android.Views, Android.Widget): the members the app
// calls, and a LayoutInflater that builds them from the app's Resources/layout/*.axml files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
    public enum WindowFeatures { NoTitle = 1 }

    [Flags]
    public enum GravityFlags { Top = 48, Left = 3 }

    public class View
    {
        public View(Context context) { }

        public int Id { get; set; }
        public object Tag { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public event EventHandler Click;

        /// <summary>
        /// Padding is ignored; Android keeps it and lays content out inside it.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public virtual View FindViewById(int id) { return Id == id ? this : null; }

        public virtual IEnumerable<View> Descendants() { yield return this; }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public IReadOnlyList<View> Children { get { return _children; } }

        public void AddView(View child)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent.");
            }
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children) { child.Parent = null; }
            _children.Clear();
        }

        public override View FindViewById(int id)
        {
            return Descendants().FirstOrDefault(v => v.Id == id);
        }

        public override IEnumerable<View> Descendants()
        {
            yield return this;
            foreach (var child in _children.ToList())
            {
                foreach (var view in child.Descendants()) { yield return view; }
            }
        }

        public class LayoutParams
        {
            public int Width { get; }
            public int Height { get; }
            public LayoutParams(int width, int height) { Width = width; Height = height; }
        }
    }

    /// <summary>
    /// Builds a view tree from a layout file: each element becomes the widget of that name,
    /// android:id gives its id from the app's Resource.Id, android:text its text, resolving
    /// @string/ names from Resources/values.
    /// </summary>
    public static class LayoutInflater
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public static string ResourcesRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static View Inflate(int layoutResId, Context context)
        {
            string name = Android.App.Host.ResourceName("Layout", layoutResId)
                ?? throw new InvalidOperationException("No layout has id " + layoutResId);
            var document = XDocument.Load(Path.Combine(ResourcesRoot, "layout", name + ".axml"));
            return Build(document.Root, context);
        }

        static View Build(XElement element, Context context)
        {
            // Only these element names are built, and any other throws; Android's inflater also
            // builds other widgets and custom view classes. A ScrollView becomes a plain
            // FrameLayout, so nothing scrolls.
            View view = element.Name.LocalName switch
            {
                "LinearLayout" => new Android.Widget.LinearLayout(context),
                "FrameLayout" => new Android.Widget.FrameLayout(context),
                "ScrollView" => new Android.Widget.FrameLayout(context),
                "TextView" => new Android.Widget.TextView(context),
                "Button" => new Android.Widget.Button(context),
                "EditText" => new Android.Widget.EditText(context),
                "Spinner" => new Android.Widget.Spinner(context),
                "ImageView" => new Android.Widget.ImageView(context),
                _ => throw new InvalidOperationException("No stand-in for view " + element.Name.LocalName)
            };

            string id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                view.Id = Android.App.Host.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            }
            if (view is Android.Widget.TextView textView)
            {
                textView.Text = ResolveString((string)element.Attribute(AndroidNs + "text")) ?? "";
            }
            // Only android:id and android:text are read; sizes, padding and every other attribute
            // are ignored, so inflation never sets LayoutParameters.
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child, context));
            }
            return view;
        }

        public static string ResolveString(string value)
        {
            if (value == null || !value.StartsWith("@string/"))
            {
                return value;
            }
            string name = value.Substring("@string/".Length);
            // Only the plain values folder is read, and the first match wins; Android would pick a
            // qualified folder, such as a localised one, that suits the device.
            foreach (var file in Directory.GetFiles(Path.Combine(ResourcesRoot, "values"), "*.xml"))
            {
                var match = XDocument.Load(file).Root.Elements("string").FirstOrDefault(s => (string)s.Attribute("name") == name);
                if (match != null)
                {
                    return match.Value.Replace("\\'", "'").Replace("\\n", "\n");
                }
            }
            throw new InvalidOperationException("No string named " + name);
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = "";
        public float TextSize { get; set; }
        public GravityFlags Gravity { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Android.Graphics.Bitmap Bitmap { get; private set; }
        public void SetImageBitmap(Android.Graphics.Bitmap bitmap) { Bitmap = bitmap; }
    }

    public class ArrayAdapter
    {
        readonly List<string> _items;
        public ArrayAdapter(Context context, int textViewResourceId, IList<string> items) { _items = items.ToList(); }
        public int Count { get { return _items.Count; } }
        public object GetItem(int position) { return _items[position]; }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class ItemSelectedEventArgs : EventArgs
        {
            public int Position { get; }
            public ItemSelectedEventArgs(int position) { Position = position; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }

        public ArrayAdapter Adapter { get; set; }
        /// <summary>
        /// The position stays -1 when an adapter is set, until SetSelection runs; Android selects
        /// the first item once a non-empty adapter is set.
        /// </summary>
        public int SelectedItemPosition { get; private set; } = -1;
        public object SelectedItem { get { return SelectedItemPosition >= 0 && Adapter != null ? Adapter.GetItem(SelectedItemPosition) : null; } }
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>Selects an item and raises ItemSelected, also when set from code.</summary>
        public void SetSelection(int position)
        {
            if (Adapter == null || position < 0 || position >= Adapter.Count)
            {
                return;
            }
            SelectedItemPosition = position;
            // The event fires on every valid call, also for the position already selected; Android
            // reports a selection only when it changes.
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }
    }
}
