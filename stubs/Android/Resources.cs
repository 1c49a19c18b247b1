// Stand-in for the Android host's resources: resolves the app's Resource ids by name and reads
// its layout, menu and string files. Not the real Android; see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public class Resources
    {
        public const string IdType = "Id", LayoutType = "Layout", StringType = "String", MenuType = "Menu", DrawableType = "Drawable";
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly string folder;

        internal Resources(Assembly app)
        {
            var resource = app.GetTypes().Single(t => t.Name == "Resource" && t.DeclaringType == null);
            foreach (var type in new[] { IdType, LayoutType, StringType, MenuType, DrawableType })
                byName[type] = resource.GetNestedType(type).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(f => f.IsLiteral).ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue());
            folder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            foreach (var s in XDocument.Load(Path.Combine(folder, "values", "Strings.xml")).Root.Elements("string"))
                strings[(string)s.Attribute("name")] = s.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        public int Id(string name) { return Value(IdType, name); }

        public int Value(string type, string name)
        {
            // A missing name throws KeyNotFoundException here, where Android throws
            // Resources.NotFoundException.
            if (!byName[type].TryGetValue(name, out int value)) throw new KeyNotFoundException($"no resource {type}.{name}");
            return value;
        }

        public string Name(string type, int value)
        {
            var name = byName[type].FirstOrDefault(kv => kv.Value == value).Key;
            return name ?? throw new KeyNotFoundException($"no resource {type} 0x{value:x8}");
        }

        public string GetString(int resId)
        {
            var name = Name(StringType, resId);
            return strings.TryGetValue(name, out var text) ? text : throw new KeyNotFoundException("no string " + name + " in Strings.xml");
        }

        XElement Load(string type, int resId, string extension)
        {
            var path = Path.Combine(folder, type.ToLowerInvariant(), Name(type, resId) + extension);
            if (!File.Exists(path)) throw new FileNotFoundException("missing resource file", path);
            return XDocument.Load(path).Root;
        }

        internal void InflateMenu(int menuRes, IMenu menu)
        {
            foreach (var item in Load(MenuType, menuRes, ".xml").Elements("item"))
                menu.Add(Reference((string)item.Attribute(android + "id")), Text((string)item.Attribute(android + "title")));
        }

        internal View InflateLayout(int layoutRes, Context context)
        {
            return Build(Load(LayoutType, layoutRes, ".axml"), context);
        }

        /// <summary>
        /// Applies only the id, visibility, text, hint and src attributes. Every other layout
        /// attribute, including layout parameters, is ignored, unlike Android's inflater.
        /// </summary>
        View Build(XElement element, Context context)
        {
            string className = element.Name.LocalName.Split('.').Last();
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == className && typeof(View).IsAssignableFrom(t))
                ?? throw new InvalidOperationException("no view class " + element.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(android + "id");
            if (id != null) view.Id = Reference(id);
            var visibility = (string)element.Attribute(android + "visibility");
            if (visibility != null) view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            if (view is Android.Widget.TextView text)
            {
                text.Text = Text((string)element.Attribute(android + "text")) ?? "";
                text.Hint = Text((string)element.Attribute(android + "hint"));
            }
            var src = (string)element.Attribute(android + "src");
            if (src != null && view is Android.Widget.ImageView image) image.SetImageResource(Reference(src));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Build(child, context));
            return view;
        }

        /// <summary>Resolves "@+id/x", "@id/x", "@drawable/x" or "@string/x" by name.</summary>
        int Reference(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            string type = parts[0] == "id" ? IdType : char.ToUpperInvariant(parts[0][0]) + parts[0].Substring(1);
            return Value(type, parts[1]);
        }

        string Text(string value)
        {
            return value != null && value.StartsWith("@string/") ? GetString(Reference(value)) : value;
        }
    }
}
