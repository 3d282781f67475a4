// Stand-in for the Android host's activity types (Android.App, Android.Content, Android.Content.PM,
// Android.Content.Res): the activity the launcher derives from, its manifest attributes, its intent,
// its packaged assets and its string resources. There is no Android system here: the host program
// (start/) creates the activity, hands it its intent and the folder of its packaged game data, and
// calls OnCreate as Android does. The UI thread is the caller's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;

namespace Android.Content
{
	public class Context
	{
		/// <summary>
		/// The package's assets; the host hands them on (on Android, the package manager does).
		/// </summary>
		public AssetManager Assets { get; set; }

		public Resources Resources { get; } = new Resources();
	}

	public class Intent
	{
		private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

		public Intent PutExtra(string name, string value)
		{
			extras[name] = value;
			return this;
		}

		/// <summary>
		/// Null when the intent holds no such extra.
		/// </summary>
		public string GetStringExtra(string name)
		{
			string value;
			return extras.TryGetValue(name, out value) ? value : null;
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}
}

namespace Android.Content.Res
{
	/// <summary>
	/// The package's assets, read from the folder that holds them (here: the folder whose Data/ is the
	/// game data). A file that cannot be opened throws Java.IO.IOException, as on Android.
	/// </summary>
	public class AssetManager
	{
		private readonly string folder;

		public AssetManager(string folder)
		{
			this.folder = folder;
		}

		public Stream Open(string fileName)
		{
			if (folder == null)
				throw new Java.IO.IOException(fileName);
			try
			{
				return File.OpenRead(Path.Combine(folder, fileName));
			}
			catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
			{
				throw new Java.IO.IOException(fileName);
			}
		}
	}

	/// <summary>
	/// The package's string resources: an id of the generated Resource class (the one that the
	/// assembly's ResourceDesignerAttribute names) is looked up by its name in Resources/values/strings.xml,
	/// which the build packages into the assembly.
	/// </summary>
	public class Resources
	{
		public string GetString(int id)
		{
			Assembly assembly = typeof(Resources).Assembly;
			var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
			var field = assembly.GetType(designer.FullName + "+String")?.GetFields(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
			XElement value = null;
			if (field != null)
			{
				using (Stream strings = assembly.GetManifestResourceStream("Resources/values/strings.xml"))
				{
					value = XDocument.Load(strings).Root.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == field.Name);
				}
			}
			if (value == null)
				throw new KeyNotFoundException("String resource ID #0x" + id.ToString("x"));
			return value.Value;
		}
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode
	{
		SingleTop = 1,
	}

	public enum ScreenOrientation
	{
		SensorLandscape = 6,
	}

	[Flags]
	public enum ConfigChanges
	{
		Mcc = 0x1,
		Mnc = 0x2,
		Locale = 0x4,
		Touchscreen = 0x8,
		Keyboard = 0x10,
		KeyboardHidden = 0x20,
		Navigation = 0x40,
		Orientation = 0x80,
		ScreenLayout = 0x100,
		UiMode = 0x200,
		ScreenSize = 0x400,
		SmallestScreenSize = 0x800,
		Density = 0x1000,
		LayoutDirection = 0x2000,
		FontScale = 0x40000000,
	}
}

namespace Android.App
{
	/// <summary>
	/// The activity's entry in the manifest (Xamarin writes it from this attribute).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public bool ResizeableActivity { get; set; }
		public bool MultiProcess { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public string Theme { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
		}

		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
	}

	public class Activity : Android.Content.Context
	{
		public Android.Content.Intent Intent { get; set; }

		public Window Window { get; } = new Window();

		public bool IsFinishing { get; private set; }

		/// <summary>
		/// The caller is the UI thread here, so the action runs at once.
		/// </summary>
		public void RunOnUiThread(Action action)
		{
			action();
		}

		/// <summary>
		/// Finishes this activity and those below it in its task: the activity is destroyed.
		/// </summary>
		public void FinishAffinity()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			OnDestroy();
		}

		protected virtual void OnDestroy()
		{
		}
	}
}
