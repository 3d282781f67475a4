// Stand-in for the Resource class that Xamarin generates from the launcher's resources
// (016_XaLaunchANMP/Resources): the ids of its strings, by name. Android.Content.Res.Resources finds
// this class through the attribute below and reads a string by its id's name.
[assembly: global::Android.Runtime.ResourceDesignerAttribute("XaLaunchANMP.Resource", IsApplication = true)]

namespace Android.Runtime
{
	[System.AttributeUsage(System.AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : System.Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }
		public bool IsApplication { get; set; }
	}
}

namespace XaLaunchANMP
{
	public partial class Resource
	{
		public partial class String
		{
			public const int icon_label = 0x7f0c0000;
			public const int no_connection_exit = 0x7f0c0001;
			public const int no_connection_msg = 0x7f0c0002;
			public const int no_connection_title = 0x7f0c0003;
		}
	}
}
