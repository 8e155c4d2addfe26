#pragma warning disable 1591

namespace RenneDex.Droid {
    
    
    public partial class Resource {
        
        public partial class Layout {
            
            // aapt resource value: 0x7f0c0000
            public const int Tabbar = 2131492864;
            
            // aapt resource value: 0x7f0c0001
            public const int Toolbar = 2131492865;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public partial class Mipmap {
            
            // aapt resource value: 0x7f0e0000
            public const int down_arrow_24_idle_15_7_dp = 2131623936;
            
            // aapt resource value: 0x7f0e0001
            public const int icon = 2131623937;
            
            static Mipmap() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Mipmap() {
            }
        }
        
        public partial class Styleable {
            
            private Styleable() {
            }
        }
        
        public class Xml {
            
            // aapt resource value: 0x7f130000
            public const int image_share_filepaths = 2131951616;
            
            // aapt resource value: 0x7f130001
            public const int standalone_badge = 2131951617;
            
            // aapt resource value: 0x7f130002
            public const int standalone_badge_gravity_bottom_end = 2131951618;
            
            // aapt resource value: 0x7f130003
            public const int standalone_badge_gravity_bottom_start = 2131951619;
            
            // aapt resource value: 0x7f130004
            public const int standalone_badge_gravity_top_start = 2131951620;
            
            // aapt resource value: 0x7f130005
            public const int standalone_badge_offset = 2131951621;
            
            // aapt resource value: 0x7f130006
            public const int xamarin_essentials_fileprovider_file_paths = 2131951622;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
