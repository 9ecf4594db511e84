#pragma warning disable 1591

namespace PelriMex.Droid {
	using global::System;
	using global::Android.Runtime;
	using global::Java.Lang;
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable
		{
			
			/* Resource IDs */ 
			public const int Icon = 2131230720;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public partial class Layout
		{
			
			/* Resource IDs */ 
			public const int Tabbar = 2131427328;
			
			public const int Toolbar = 2131427329;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
        public partial class Style {
            static Style() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            private Style() {
            }
        }
		
		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
		
		public class Xml
		{

			/* Resource IDs */ 
			public const int image_share_filepaths = 2131886080;

			public const int network_security_config = 2131886081;

			public const int standalone_badge = 2131886082;

			public const int standalone_badge_gravity_bottom_end = 2131886083;

			public const int standalone_badge_gravity_bottom_start = 2131886084;

			public const int standalone_badge_gravity_top_start = 2131886085;

			public const int standalone_badge_offset = 2131886086;

			public const int xamarin_essentials_fileprovider_file_paths = 2131886087;


			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}

#pragma warning restore 1591
