namespace FalconAndroid
{
	public partial class Resource
	{
		public partial class Styleable
		{
			private Styleable()
			{
			}
		}

		public class Xml
		{
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}

			public const int file_paths = 2131820544;

			public const int image_share_filepaths = 2131820545;

			public const int network_security_config = 2131820546;

			public const int standalone_badge = 2131820547;

			public const int standalone_badge_gravity_bottom_end = 2131820548;

			public const int standalone_badge_gravity_bottom_start = 2131820549;

			public const int standalone_badge_gravity_top_start = 2131820550;

			public const int standalone_badge_offset = 2131820551;

			public const int xamarin_essentials_fileprovider_file_paths = 2131820552;
		}
	}
}
