// Stands in for Android's layout inflation: makes a view per element of Resources/layout/NAME.xml.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Content.Res
{
	class XmlAttributeSet : IAttributeSet
	{
		readonly XElement element;

		public XmlAttributeSet(XElement element)
		{
			this.element = element;
		}

		public int AttributeCount { get { return element.Attributes().Count(); } }

		string At(int index)
		{
			XAttribute a = element.Attributes().ElementAtOrDefault(index);
			return a == null ? null : a.Value;
		}

		public bool GetAttributeBooleanValue(int index, bool defaultValue)
		{
			bool v;
			return bool.TryParse(At(index), out v) ? v : defaultValue;
		}

		public int GetAttributeIntValue(int index, int defaultValue)
		{
			string text = At(index);
			int v;
			if (text != null && text.StartsWith("#") && int.TryParse(text.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out v))
				return v;
			return int.TryParse(text, out v) ? v : defaultValue;
		}

		/// <summary>The attribute by local name, whatever its namespace.</summary>
		public string GetAttributeValue(string ns, string name)
		{
			XAttribute a = element.Attributes().FirstOrDefault(x => x.Name.LocalName == name);
			return a == null ? null : a.Value;
		}
	}

	public static class LayoutReader
	{
		public static View Inflate(Context context, int resource, ViewGroup root, bool attachToRoot)
		{
			XElement element = XElement.Load(Resources.LayoutFile(resource));
			View view = Create(context, element);
			// The root is used only to attach the view. Android also uses a root passed with
			// attachToRoot false to build the view's layout parameters.
			if (root != null && attachToRoot)
				root.AddView(view);
			return view;
		}

		static Type FindType(string name)
		{
			Type t = typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name)
				?? typeof(View).Assembly.GetType("Android.Webkit." + name);
			if (t != null)
				return t;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)) {
				Type[] types;
				try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				foreach (Type type in types) {
					Android.Runtime.RegisterAttribute register = type.GetCustomAttribute<Android.Runtime.RegisterAttribute>();
					if (type.FullName == name || (register != null && register.Name == name))
						return type;
				}
			}
			throw new InvalidOperationException("Binary XML: no view class " + name);
		}

		static int Size(string value)
		{
			if (value == null || value == "wrap_content")
				return ViewGroup.LayoutParams.WrapContent;
			if (value == "match_parent" || value == "fill_parent")
				return ViewGroup.LayoutParams.MatchParent;
			// The unit is dropped, so "16dp", "16sp" and "16px" all give 16. Android scales dp,
			// sp, pt, in and mm by the display metrics.
			return (int)float.Parse(new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), System.Globalization.CultureInfo.InvariantCulture);
		}

		static View Create(Context context, XElement element)
		{
			XmlAttributeSet attrs = new XmlAttributeSet(element);
			Type type = FindType(element.Name.LocalName);
			View view = (View)Activator.CreateInstance(type, context, attrs);
			string id = attrs.GetAttributeValue(null, "id");
			if (id != null && id.StartsWith("@+id/") || id != null && id.StartsWith("@id/"))
				view.Id = Resources.IdOf(id.Substring(id.IndexOf('/') + 1), "Id");
			string weight = attrs.GetAttributeValue(null, "layout_weight");
			// Every view gets LinearLayout parameters, whatever its parent is. Android asks the
			// parent ViewGroup to create parameters of its own type.
			view.LayoutParameters = new LinearLayout.LayoutParams(Size(attrs.GetAttributeValue(null, "layout_width")),
				Size(attrs.GetAttributeValue(null, "layout_height")), weight == null ? 0 : float.Parse(weight, System.Globalization.CultureInfo.InvariantCulture));
			if (attrs.GetAttributeValue(null, "visibility") == "gone")
				view.Visibility = ViewStates.Gone;
			string background = attrs.GetAttributeValue(null, "background");
			if (background != null)
				view.Background = new Android.Graphics.Drawables.ColorDrawable(background.StartsWith("#") ? new Android.Graphics.Color(unchecked((int)(0xFF000000 | uint.Parse(background.Substring(1), System.Globalization.NumberStyles.HexNumber)))) : Android.Graphics.Color.Transparent);
			TextView text = view as TextView;
			string size = attrs.GetAttributeValue(null, "textSize");
			if (text != null && size != null)
				text.TextSize = Size(size);
			ViewGroup group = view as ViewGroup;
			foreach (XElement child in element.Elements())
				group.AddView(Create(context, child));
			view.FinishInflate();
			return view;
		}
	}
}
