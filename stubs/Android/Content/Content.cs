// Stands in for Mono.Android's Android.Content, Android.Content.Res, Android.Content.PM and
// Android.Util types the app uses. Resources are read from the app's output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0
	}

	public class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string VibratorService = "vibrator";
		public const string NotificationService = "notification";
		public const string SensorService = "sensor";

		/// <summary>The device's data folder, under which the cache and files folders lie.</summary>
		public static string DataDirectory = Path.Combine(Path.GetTempPath(), "hmi-" + System.Environment.ProcessId);

		static readonly Dictionary<string, ISharedPreferences> preferences = new Dictionary<string, ISharedPreferences>();
		static readonly Resources resources = new Resources();
		static readonly AssetManager assets = new AssetManager();
		static readonly Dictionary<string, object> services = new Dictionary<string, object>();

		public virtual Context ApplicationContext { get { return Android.App.Application.Current ?? this; } }
		public Resources Resources { get { return resources; } }
		public AssetManager Assets { get { return assets; } }
		public Java.IO.File CacheDir { get { return new Java.IO.File(Path.Combine(DataDirectory, "cache")); } }
		public Java.IO.File FilesDir { get { return new Java.IO.File(Path.Combine(DataDirectory, "files")); } }
		public Java.IO.File ExternalCacheDir { get { return new Java.IO.File(Path.Combine(DataDirectory, "external-cache")); } }

		public string GetString(int resId)
		{
			return resources.GetString(resId);
		}

		public string GetString(int resId, params object[] args)
		{
			// The arguments are placed with .NET string.Format, so "{0}" placeholders are filled,
			// while the Java-style "%1$s" or "%d" specifiers that Android's getString fills
			// through String.format stay in the text unchanged.
			return string.Format(resources.GetString(resId), args);
		}

		public virtual object GetSystemService(string name)
		{
			if (name == LayoutInflaterService)
				return new LayoutInflater(this);
			lock (services) {
				object service;
				if (!services.TryGetValue(name, out service)) {
					switch (name) {
					case VibratorService: service = new Vibrator(); break;
					case NotificationService: service = new Android.App.NotificationManager(); break;
					case SensorService: service = new Android.Hardware.SensorManager(); break;
					}
					services[name] = service;
				}
				return service;
			}
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			lock (preferences) {
				ISharedPreferences prefs;
				if (!preferences.TryGetValue(name, out prefs))
					preferences[name] = prefs = new SharedPreferences();
				return prefs;
			}
		}
	}

	public class ContextWrapper : Context
	{
	}

	public interface ISharedPreferences
	{
		ISharedPreferencesEditor Edit();
		int GetInt(string key, int defValue);
		bool Contains(string key);
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutInt(string key, int value);
		bool Commit();
	}

	/// <summary>Shared preferences kept in memory.</summary>
	class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		readonly Dictionary<string, int> values = new Dictionary<string, int>();

		public ISharedPreferencesEditor Edit() { return this; }
		public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
		public int GetInt(string key, int defValue) { lock (values) { int v; return values.TryGetValue(key, out v) ? v : defValue; } }
		/// <summary>
		/// PutInt writes straight into the shared store, so GetInt sees the value before Commit. In
		/// Android, an editor's changes stay pending until commit or apply.
		/// </summary>
		public ISharedPreferencesEditor PutInt(string key, int value) { lock (values) values[key] = value; return this; }
		/// <summary>
		/// Commit writes nothing and always reports success. In Android, commit saves the changes
		/// to storage and returns false when the write fails.
		/// </summary>
		public bool Commit() { return true; }
	}

	public class Intent : Java.Lang.Object
	{
		readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent()
		{
		}

		public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }
		public string GetStringExtra(string name) { object v; return extras.TryGetValue(name, out v) ? v as string : null; }
		public bool GetBooleanExtra(string name, bool defaultValue) { object v; return extras.TryGetValue(name, out v) && v is bool ? (bool)v : defaultValue; }
		public IDictionary<string, object> Extras { get { return extras; } }
	}
}

namespace Android.Content.Res
{
	/// <summary>Assets are the files of the app's output Assets folder.</summary>
	public class AssetManager : Java.Lang.Object
	{
		public static string Root { get { return Path.Combine(Resources.AppDirectory, "Assets"); } }

		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(Root, fileName));
		}

		public AssetFileDescriptor OpenFd(string fileName)
		{
			return new AssetFileDescriptor(new FileInfo(Path.Combine(Root, fileName)));
		}
	}

	public class AssetFileDescriptor : Java.Lang.Object
	{
		public AssetFileDescriptor(FileInfo file)
		{
			Length = file.Length;
		}

		public long Length { get; private set; }
	}

	/// <summary>
	/// An id is a constant of the app's Resource class; values/*.xml and layout/NAME.xml are read
	/// from the Resources folder beside the app.
	/// </summary>
	public class Resources : Java.Lang.Object
	{
		static Type resourceClass;
		static Dictionary<string, string> strings;
		static Dictionary<string, string[]> arrays;
		public static int ScreenWidth = 1280, ScreenHeight = 800;

		public static Type ResourceClass
		{
			get {
				if (resourceClass == null) {
					// The app is the assembly beside the stand-in holding a Resource class with layouts.
					foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
						try { AssemblyName.GetAssemblyName(dll); Assembly.LoadFrom(dll); } catch { }
					resourceClass = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
						.SelectMany(a => { try { return a.GetExportedTypes(); } catch { return new Type[0]; } })
						.First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
				}
				return resourceClass;
			}
		}

		public static string AppDirectory { get { return Path.GetDirectoryName(ResourceClass.Assembly.Location); } }

		public static string NameOf(int id, string kind)
		{
			Type nested = ResourceClass.GetNestedType(kind);
			FieldInfo field = nested == null ? null : nested.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
			if (field == null)
				throw new NotFoundException(kind + " resource 0x" + id.ToString("x"));
			return field.Name;
		}

		public static int IdOf(string name, string kind)
		{
			Type nested = ResourceClass.GetNestedType(kind);
			FieldInfo field = nested == null ? null : nested.GetField(name);
			return field == null ? 0 : (int)field.GetRawConstantValue();
		}

		static void LoadValues()
		{
			if (strings != null)
				return;
			Dictionary<string, string> s = new Dictionary<string, string>();
			Dictionary<string, string[]> a = new Dictionary<string, string[]>();
			// Only the plain values folder is read. Android also picks values-xx folders by the
			// device's locale and configuration qualifiers, so localized strings are never used
			// here.
			string folder = Path.Combine(AppDirectory, "Resources", "values");
			if (Directory.Exists(folder)) {
				foreach (string file in Directory.GetFiles(folder, "*.xml")) {
					XElement root = XElement.Load(file);
					foreach (XElement e in root.Elements("string"))
						s[(string)e.Attribute("name")] = Unescape(e.Value);
					foreach (XElement e in root.Elements("string-array"))
						a[(string)e.Attribute("name")] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray();
				}
			}
			arrays = a;
			strings = s;
		}

		static string Unescape(string text)
		{
			return text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
		}

		/// <summary>Text of a "@string/x" reference, or the text itself.</summary>
		public static string ResolveText(string text)
		{
			if (text != null && text.StartsWith("@string/")) {
				LoadValues();
				string value;
				return strings.TryGetValue(text.Substring(8), out value) ? value : text;
			}
			return text;
		}

		public string GetString(int id)
		{
			LoadValues();
			string name = NameOf(id, "String"), value;
			if (!strings.TryGetValue(name, out value))
				throw new NotFoundException("String resource " + name);
			return value;
		}

		public string[] GetStringArray(int id)
		{
			LoadValues();
			string name = NameOf(id, "Array");
			string[] value;
			if (!arrays.TryGetValue(name, out value))
				throw new NotFoundException("Array resource " + name);
			return value;
		}

		public static string LayoutFile(int id)
		{
			return Path.Combine(AppDirectory, "Resources", "layout", NameOf(id, "Layout") + ".xml");
		}

		public Android.Util.DisplayMetrics DisplayMetrics
		{
			// The size is a fixed 1280 by 800 that the program may change, and Density is always
			// 1. Android reports the device's real screen size and density.
			get { return new Android.Util.DisplayMetrics { WidthPixels = ScreenWidth, HeightPixels = ScreenHeight, Density = 1 }; }
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
		int AttributeCount { get; }
		string GetAttributeValue(string ns, string name);
		bool GetAttributeBooleanValue(int index, bool defaultValue);
		int GetAttributeIntValue(int index, int defaultValue);
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels;
		public int HeightPixels;
		public float Density = 1;
		public float Xdpi = 160;
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
		Sensor = 4
	}
}
