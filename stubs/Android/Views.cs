// Stands in for the phone (Mono.Android): views, view groups, the layout inflater, windows, surfaces and widgets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        ViewStates visibility;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        /// <summary>
        /// Views start with Id 0 in this stub. In Android, a view without an id has View.NO_ID,
        /// which is -1, so FindViewById(0) can find a view here where Android's would not.
        /// </summary>
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public string ContentDescription { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        public Drawable Background { get; private set; }
        public bool IsAttachedToWindow { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int PaddingStart { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingEnd { get; private set; }
        public int PaddingBottom { get; private set; }
        /// <summary>
        /// Fixed at 0 in this stub, so the default OnMeasure gives 0 under an unspecified spec.
        /// Android derives it from the view's minimum size and its background.
        /// </summary>
        protected int SuggestedMinimumWidth => 0;
        protected int SuggestedMinimumHeight => 0;

        public event EventHandler Click;

        /// <summary>A touch on the view: runs its click handlers; false when it has none.</summary>
        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value) return;
                visibility = value;
                OnVisibilityChanged(this, value);
            }
        }

        public void SetBackground(Drawable background) => Background = background;
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetPadding(int left, int top, int right, int bottom) { PaddingStart = left; PaddingTop = top; PaddingEnd = right; PaddingBottom = bottom; }

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        internal virtual void Attach() { IsAttachedToWindow = true; OnAttachedToWindow(); }
        internal virtual void Detach() { IsAttachedToWindow = false; OnDetachedFromWindow(); }
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }
        internal void OnVisibilityChangedFrom(View changedView, ViewStates visibility) => OnVisibilityChanged(changedView, visibility);

        public static class MeasureSpec
        {
            public const int Unspecified = 0, Exactly = 1 << 30, AtMost = 2 << 30;
            public static int MakeMeasureSpec(int size, int mode) => (size & 0x3FFFFFFF) | mode;
            public static int GetMode(int spec) => spec & unchecked((int)0xC0000000);
            public static int GetSize(int spec) => spec & 0x3FFFFFFF;
        }

        public static int ResolveSize(int size, int measureSpec) => MeasureSpec.GetMode(measureSpec) switch
        {
            MeasureSpec.Exactly => MeasureSpec.GetSize(measureSpec),
            MeasureSpec.AtMost => Math.Min(size, MeasureSpec.GetSize(measureSpec)),
            _ => size
        };

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(ResolveSize(SuggestedMinimumWidth, widthMeasureSpec), ResolveSize(SuggestedMinimumHeight, heightMeasureSpec));
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }

        public void Layout(int l, int t, int r, int b)
        {
            int oldw = Width, oldh = Height;
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            if (r - l != oldw || b - t != oldh) OnSizeChanged(r - l, b - t, oldw, oldh);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        /// <summary>Lays the view out again in its present bounds.</summary>
        public void RequestLayout()
        {
            // Runs OnLayout at once, without measuring, and only while attached. Android's
            // RequestLayout instead schedules a later measure and layout pass up the hierarchy.
            if (IsAttachedToWindow) OnLayout(false, Left, Top, Right, Bottom);
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, children.Count);

        public void AddView(View child, int index)
        {
            // A child that already has a parent is moved silently here. Android throws
            // IllegalStateException and asks for RemoveView on the old parent first.
            child.Parent?.RemoveView(child);
            children.Insert(index, child);
            child.Parent = this;
            if (IsAttachedToWindow) child.Attach();
        }

        public void RemoveView(View child)
        {
            if (!children.Remove(child)) return;
            child.Parent = null;
            if (child.IsAttachedToWindow) child.Detach();
        }

        public void RemoveAllViews() { foreach (var c in children.ToList()) RemoveView(c); }

        public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        internal override void Attach() { base.Attach(); foreach (var c in children.ToList()) c.Attach(); }
        internal override void Detach() { foreach (var c in children.ToList()) c.Detach(); base.Detach(); }

        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            foreach (var c in children.ToList()) c.OnVisibilityChangedFrom(changedView, visibility);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width, Height;
        }
    }

    /// <summary>Builds a layout's views from its XML in the app's Resources/layout.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>();
        readonly Context context;

        public LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root)
        {
            var view = Build(XDocument.Load(Android.Content.Res.Resources.FileOf("layout", resource)).Root);
            if (root == null) return view;
            root.AddView(view);
            return root;
        }

        View Build(XElement e)
        {
            // Only android:id, android:text and android:visibility are read below. Other
            // attributes, such as layout widths and heights, are not applied here, whereas
            // Android's inflater applies them.
            var view = (View)Activator.CreateInstance(ViewType(e.Name.LocalName), context);
            if ((string)e.Attribute(android + "id") is string id) view.Id = Android.Runtime.ResourceIdManager.Lookup("id", id.Substring(id.IndexOf('/') + 1));
            if (view is Android.Widget.TextView text && (string)e.Attribute(android + "text") is string s) text.Text = s;
            if ((string)e.Attribute(android + "visibility") is string v) view.Visibility = Enum.Parse<ViewStates>(v, true);
            foreach (var child in e.Elements()) ((ViewGroup)view).AddView(Build(child));
            return view;
        }

        // "TextView" is android.widget.TextView; a custom view's Java name ends in its class name.
        static Type ViewType(string name)
        {
            lock (viewTypes)
            {
                if (!viewTypes.TryGetValue(name, out var type))
                {
                    var simple = name.Substring(name.LastIndexOf('.') + 1);
                    type = typeof(View).Assembly.GetTypes().Where(t => t.Name == simple && typeof(View).IsAssignableFrom(t))
                        .OrderBy(t => t.Namespace == "Android.Widget" || t.Namespace == "Android.Views" ? 0 : 1).FirstOrDefault()
                        ?? throw new InvalidOperationException("Binary XML: Error inflating class " + name);
                    viewTypes[name] = type;
                }
                return type;
            }
        }
    }

    [Flags] public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400 }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public WindowManagerFlags Flags;
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
    }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    public class Display : Java.Lang.Object
    {
        // The stand-in phone is held upright.
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    /// <summary>Its surface exists while the view is attached to a window.</summary>
    public class SurfaceView : View
    {
        readonly SurfaceHolder holder = new SurfaceHolder();
        public SurfaceView(Context context) : base(context) { }

        public ISurfaceHolder Holder => holder;

        /// <summary>
        /// The surface callbacks fire on attach whatever the view's visibility, with the bounds it
        /// has then, which are 0 by 0 before its first Layout. Android ties the surface to the view
        /// being visible and reports the laid-out size.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            foreach (var c in holder.Callbacks.ToList()) c.SurfaceCreated(holder);
            foreach (var c in holder.Callbacks.ToList()) c.SurfaceChanged(holder, Format.Opaque, Width, Height);
        }

        protected override void OnDetachedFromWindow()
        {
            foreach (var c in holder.Callbacks.ToList()) c.SurfaceDestroyed(holder);
        }

        class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            internal readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();
            public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public Typeface Typeface { get; private set; }
        public Color TextColor { get; private set; } = Color.Black;
        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];

        /// <summary>
        /// The style argument is ignored in this stub. Android's SetTypeface with a style picks or
        /// synthesizes that style of the face.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetTextColor(Color color) => TextColor = color;
        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) => CompoundDrawables = new[] { left, top, right, bottom };
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Drawable Drawable { get; private set; }
        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
    }

    /// <summary>
    /// This stub never measures or places children. In Android, FrameLayout stacks its children and
    /// LinearLayout lines them up.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();

        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// Returns null unless overridden. In Android, GetItem is abstract, so every adapter
        /// supplies its own.
        /// </summary>
        public virtual Java.Lang.Object GetItem(int position) => null;

        public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Add(observer);
        public void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Remove(observer);
        public void NotifyDataSetChanged() { foreach (var o in observers.ToList()) o.OnChanged(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>A touch on a row: raises ItemClick; false when nothing listens.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    /// <summary>Shows one row per adapter position (the phone's list is tall enough for all of them) and asks the
    /// adapter for the rows again when its data changes, handing each row's old view back for reuse.</summary>
    public class ListView : AdapterView
    {
        IListAdapter adapter;
        readonly Observer observer;

        public ListView(Context context) : base(context) { observer = new Observer(this); }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.UnregisterDataSetObserver(observer);
                adapter = value;
                RemoveAllViews();
                adapter?.RegisterDataSetObserver(observer);
                FillRows();
            }
        }

        public int FirstVisiblePosition => 0;
        public int LastVisiblePosition => ChildCount - 1;

        // Every row is on screen already, so there is nothing to scroll to.
        public void SetSelectionFromTop(int position, int y) { }

        void FillRows()
        {
            int count = adapter?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                var old = GetChildAt(i);
                var row = adapter.GetView(i, old, this);
                if (row == old) continue;
                if (old != null) RemoveView(old);
                AddView(row, i);
            }
            while (ChildCount > count) RemoveView(GetChildAt(count));
        }

        class Observer : Android.Database.DataSetObserver
        {
            readonly ListView list;
            public Observer(ListView list) { this.list = list; }
            public override void OnChanged() => list.FillRows();
        }
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
    }
}
