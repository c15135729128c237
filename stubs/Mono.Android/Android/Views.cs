// Stand-in for Mono.Android (Xamarin.Android): Android.Views (View, ViewGroup, LayoutInflater, Window, enums).
// Written from this project's callers. Views are plain objects inflated from the app's layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using PhoneStandIn;

namespace Android.Views
{
    /// <summary>A view of a screen. Every visible change tells the device (Device.Changed).</summary>
    public class View : Java.Lang.Object
    {
        private static readonly IReadOnlyDictionary<string, string> NoAttributes = new Dictionary<string, string>();
        private ViewStates _visibility;
        private bool _enabled = true;
        private string _contentDescription;

        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler Click;

        public int Id { get; set; } = -1;

        public ViewStates Visibility
        {
            get => _visibility;
            set => Change(ref _visibility, value);
        }

        public bool Enabled
        {
            get => _enabled;
            set => Change(ref _enabled, value);
        }

        public string ContentDescription
        {
            get => _contentDescription;
            set => Change(ref _contentDescription, value);
        }

        /// <summary>Every attribute of the view's layout element, keyed by local name (e.g. "id", "text", "MvxBind").</summary>
        public IReadOnlyDictionary<string, string> LayoutAttributes { get; internal set; } = NoAttributes;

        internal Context Context { get; }

        internal ViewGroup Parent { get; set; }

        /// <summary>The name of the animator running on this view, if any.</summary>
        internal string RunningAnimator { get; set; }

        /// <summary>Calls the click listeners; true if there were any.</summary>
        public virtual bool PerformClick()
        {
            var click = Click;
            if (click == null)
            {
                return false;
            }

            click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Finds this view or a view under it by id.</summary>
        public View FindViewById(int id)
        {
            return Descendants().FirstOrDefault(v => v.Id == id);
        }

        internal virtual IEnumerable<View> Descendants()
        {
            yield return this;
        }

        protected void Change<T>(ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                Device.RaiseChanged();
            }
        }
    }

    /// <summary>A view that holds other views.</summary>
    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public IReadOnlyList<View> Children => _children;

        public void AddView(View child)
        {
            AddChild(child);
            Device.RaiseChanged();
        }

        internal void AddChild(View child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        internal override IEnumerable<View> Descendants()
        {
            yield return this;
            foreach (var view in _children.SelectMany(c => c.Descendants()))
            {
                yield return view;
            }
        }
    }

    /// <summary>Builds views from the app's layout XML files.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        /// <summary>Inflates the layout; with a root the views are added to it and the root is returned.</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var element = XDocument.Load(ResourceTable.GetFile(resource)).Root;
            if (element.Name.LocalName == "merge")
            {
                foreach (var child in element.Elements())
                {
                    root.AddChild(Create(child));
                }

                Device.RaiseChanged();
                return root;
            }

            var view = Create(element);
            if (root == null)
            {
                return view;
            }

            root.AddView(view);
            return root;
        }

        private View Create(XElement element)
        {
            var attributes = element.Attributes()
                .Where(a => !a.IsNamespaceDeclaration)
                .GroupBy(a => a.Name.LocalName)
                .ToDictionary(g => g.Key, g => g.First().Value);
            View view;
            if (element.Name.LocalName == "include")
            {
                view = Inflate(ResourceTable.GetId("layout", attributes["layout"].Split('/').Last()), null);
                if (attributes.TryGetValue("id", out var includeId))
                {
                    view.Id = ResourceTable.GetId("id", includeId.Split('/').Last());
                }

                return view;
            }

            view = NewView(element);
            view.LayoutAttributes = attributes;
            ApplyAttributes(view, attributes);
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddChild(Create(child));
                }
            }

            return view;
        }

        private View NewView(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "TextView": return new TextView(_context);
                case "EditText": return new EditText(_context);
                case "Button": return new Button(_context);
                case "Switch": return new Switch(_context);
                case "CheckBox": return new CheckBox(_context);
                case "CheckedTextView": return new CheckedTextView(_context);
                case "ImageView": return new ImageView(_context);
                case "ImageButton": return new ImageButton(_context);
                case "ProgressBar": return new ProgressBar(_context);
                case "SeekBar": return new SeekBar(_context);
                case "LinearLayout": return new LinearLayout(_context);
                case "RelativeLayout": return new RelativeLayout(_context);
                case "FrameLayout": return new FrameLayout(_context);
                case "ScrollView": return new ScrollView(_context);
                case "View": return new View(_context);
                default: return element.HasElements ? new ViewGroup(_context) : new View(_context);
            }
        }

        private static void ApplyAttributes(View view, Dictionary<string, string> attributes)
        {
            foreach (var pair in attributes)
            {
                var value = pair.Value;
                switch (pair.Key)
                {
                    case "id":
                        view.Id = ResourceTable.GetId("id", value.Split('/').Last()) is var id && id != 0 ? id : -1;
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "enabled":
                        view.Enabled = value != "false";
                        break;
                    case "contentDescription":
                        view.ContentDescription = ResourceTable.ResolveValue(value);
                        break;
                    case "text" when view is TextView textView:
                        textView.InitText(ResourceTable.ResolveValue(value));
                        textView.Links = ResourceTable.LinksOf(value);
                        break;
                    case "hint" when view is TextView textView:
                        textView.Hint = ResourceTable.ResolveValue(value);
                        break;
                    case "checked" when view is CompoundButton button:
                        button.InitChecked(value == "true");
                        break;
                    case "src" when view is ImageView image:
                        image.ImageName = value.Split('/').Last();
                        break;
                    case "progress" when view is ProgressBar bar:
                        bar.Progress = int.Parse(value);
                        break;
                }
            }
        }
    }

    /// <summary>The activity's window: window features and the custom title bar.</summary>
    public class Window : Java.Lang.Object
    {
        private readonly Activity _activity;
        private readonly HashSet<WindowFeatures> _features = new HashSet<WindowFeatures>();

        internal Window(Activity activity)
        {
            _activity = activity;
        }

        internal View TitleView { get; private set; }

        /// <summary>With the CustomTitle feature requested, inflates the layout as the title bar.</summary>
        public void SetFeatureInt(WindowFeatures featureId, int value)
        {
            if (featureId == WindowFeatures.CustomTitle && _features.Contains(WindowFeatures.CustomTitle))
            {
                TitleView = LayoutInflater.From(_activity).Inflate(value, null);
                Device.RaiseChanged();
            }
        }

        internal bool RequestFeature(WindowFeatures featureId)
        {
            _features.Add(featureId);
            return true;
        }
    }

    public enum WindowFeatures
    {
        CustomTitle = 7,
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }
}
