#pragma warning disable 1591

namespace HMI
{
	/// <summary>
	///  Contains fields which are mapped to embedded resources of the Android project
	///  Each field's value is an int, and represents a unique resource identifier.
	///  A field's type represents the resource kind, as used in XML files.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public static void UpdateIdValues()
		{
		}
		
		public class Animation
		{
			
			// aapt resource value: 0x7f040000
			public const int fade = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int in_from_left = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int in_from_right = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int layout_grid_fade = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int none = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int out_to_left = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int out_to_right = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int zoom_enter = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int zoom_exit = 2130968584;
			
			static Animation()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation()
			{
			}
		}
		
		public class Array
		{
			
			// aapt resource value: 0x7f090000
			public const int alarm_views = 2131296256;
			
			// aapt resource value: 0x7f090001
			public const int display_modes = 2131296257;
			
			static Array()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Array()
			{
			}
		}
		
		public class Attribute
		{
			
			// aapt resource value: 0x7f010000
			public const int title = 2130771968;
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public class Color
		{
			
			// aapt resource value: 0x7f060003
			public const int actionbar_background_end = 2131099651;
			
			// aapt resource value: 0x7f060005
			public const int actionbar_background_item_pressed_end = 2131099653;
			
			// aapt resource value: 0x7f060004
			public const int actionbar_background_item_pressed_start = 2131099652;
			
			// aapt resource value: 0x7f060002
			public const int actionbar_background_start = 2131099650;
			
			// aapt resource value: 0x7f060000
			public const int actionbar_separator = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int actionbar_title = 2131099649;
			
			// aapt resource value: 0x7f06000b
			public const int alarmbtn_background_disabled_end = 2131099659;
			
			// aapt resource value: 0x7f06000a
			public const int alarmbtn_background_disabled_start = 2131099658;
			
			// aapt resource value: 0x7f060007
			public const int alarmbtn_background_end = 2131099655;
			
			// aapt resource value: 0x7f060009
			public const int alarmbtn_background_pressed_end = 2131099657;
			
			// aapt resource value: 0x7f060008
			public const int alarmbtn_background_pressed_start = 2131099656;
			
			// aapt resource value: 0x7f060006
			public const int alarmbtn_background_start = 2131099654;
			
			// aapt resource value: 0x7f06000d
			public const int discovery_color = 2131099661;
			
			// aapt resource value: 0x7f06000c
			public const int favorites_color = 2131099660;
			
			// aapt resource value: 0x7f06000f
			public const int light_grey = 2131099663;
			
			// aapt resource value: 0x7f06000e
			public const int white = 2131099662;
			
			static Color()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color()
			{
			}
		}
		
		public class Dimension
		{
			
			// aapt resource value: 0x7f070000
			public const int actionbar_height = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int actionbar_item_height = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int actionbar_item_width = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int alarmbar_height = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int alarmbtn_corners = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int alarmbtn_corners_inner = 2131165189;
			
			static Dimension()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension()
			{
			}
		}
		
		public class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int actionbar_back_indicator = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int actionbar_background = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int actionbar_btn = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int actionbar_btn_normal = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int actionbar_btn_pressed = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int alarm_btn = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int alarm_btn_disabled = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int alarm_btn_normal = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int alarm_btn_pressed = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int alarm_item_background = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int alarm_spinner = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int alarm_spinner_normal = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int alarm_spinner_pressed = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int alarmbar_background = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int alertIcon36x36Red = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int back = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int back_arrow = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int discovery_item_background = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int discovery_item_background_simple = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int downloadIcon36x36Green = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int hmi_icon = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int invert_zallanex_logo_only = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int mobile_icon_trial = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int plus_icon = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int plus_icon_100_black = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int prelogin_dialog_border_bottom = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int prelogin_dialog_border_full = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int prelogin_dialog_grey = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int refresh_icon = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int refresh_icon_100_black = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int refreshIcon36x36Blue = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int settings_icon = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int warning = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int jpm_main_background = 2130837537;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public class Id
		{
			
			// aapt resource value: 0x7f0b0049
			public const int actionbar = 2131427401;
			
			// aapt resource value: 0x7f0b0006
			public const int actionbar_actions = 2131427334;
			
			// aapt resource value: 0x7f0b0001
			public const int actionbar_home = 2131427329;
			
			// aapt resource value: 0x7f0b0003
			public const int actionbar_home_bg = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int actionbar_home_btn = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int actionbar_home_is_back = 2131427333;
			
			// aapt resource value: 0x7f0b0002
			public const int actionbar_home_logo = 2131427330;
			
			// aapt resource value: 0x7f0b0009
			public const int actionbar_item = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public const int actionbar_item_text = 2131427338;
			
			// aapt resource value: 0x7f0b0007
			public const int actionbar_progress = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public const int actionbar_title = 2131427336;
			
			// aapt resource value: 0x7f0b0025
			public const int addressEditText = 2131427365;
			
			// aapt resource value: 0x7f0b0024
			public const int addressTextView = 2131427364;
			
			// aapt resource value: 0x7f0b0016
			public const int alarmListView = 2131427350;
			
			// aapt resource value: 0x7f0b0015
			public const int alarm_ack_all = 2131427349;
			
			// aapt resource value: 0x7f0b0013
			public const int alarm_back = 2131427347;
			
			// aapt resource value: 0x7f0b0018
			public const int alarm_group_spinner = 2131427352;
			
			// aapt resource value: 0x7f0b0011
			public const int alarm_root = 2131427345;
			
			// aapt resource value: 0x7f0b0017
			public const int alarm_secondbar = 2131427351;
			
			// aapt resource value: 0x7f0b0012
			public const int alarm_topbar = 2131427346;
			
			// aapt resource value: 0x7f0b0014
			public const int alarm_view_spinner = 2131427348;
			
			// aapt resource value: 0x7f0b001a
			public const int alarmbtn_count = 2131427354;
			
			// aapt resource value: 0x7f0b001b
			public const int alarmbtn_operation = 2131427355;
			
			// aapt resource value: 0x7f0b0010
			public const int alarmitem_ack = 2131427344;
			
			// aapt resource value: 0x7f0b000d
			public const int alarmitem_date = 2131427341;
			
			// aapt resource value: 0x7f0b000e
			public const int alarmitem_msg = 2131427342;
			
			// aapt resource value: 0x7f0b000f
			public const int alarmitem_state = 2131427343;
			
			// aapt resource value: 0x7f0b000c
			public const int alarmitem_text_section = 2131427340;
			
			// aapt resource value: 0x7f0b001c
			public const int alarmspinner_label = 2131427356;
			
			// aapt resource value: 0x7f0b0053
			public const int appNameTextView = 2131427411;
			
			// aapt resource value: 0x7f0b002b
			public const int beepWhenTouchCheckBox = 2131427371;
			
			// aapt resource value: 0x7f0b0023
			public const int cacheListView = 2131427363;
			
			// aapt resource value: 0x7f0b0022
			public const int cacheManagerEmptyTextView = 2131427362;
			
			// aapt resource value: 0x7f0b0020
			public const int cacheSizeTextView = 2131427360;
			
			// aapt resource value: 0x7f0b0055
			public const int cacheStatusImageView = 2131427413;
			
			// aapt resource value: 0x7f0b0050
			public const int cooldownText = 2131427408;
			
			// aapt resource value: 0x7f0b0019
			public const int down_arrow = 2131427353;
			
			// aapt resource value: 0x7f0b0045
			public const int editTextIP = 2131427397;
			
			// aapt resource value: 0x7f0b0048
			public const int editTextPort = 2131427400;
			
			// aapt resource value: 0x7f0b0042
			public const int editTextProtocol = 2131427394;
			
			// aapt resource value: 0x7f0b005d
			public const int editText_password = 2131427421;
			
			// aapt resource value: 0x7f0b005c
			public const int editText_username = 2131427420;
			
			// aapt resource value: 0x7f0b0028
			public const int editValueEditText = 2131427368;
			
			// aapt resource value: 0x7f0b002a
			public const int editValueMaxText = 2131427370;
			
			// aapt resource value: 0x7f0b0029
			public const int editValueMinText = 2131427369;
			
			// aapt resource value: 0x7f0b004b
			public const int favoriteEmptyTextView = 2131427403;
			
			// aapt resource value: 0x7f0b001d
			public const int frameLayout1 = 2131427357;
			
			// aapt resource value: 0x7f0b0051
			public const int freeTextLinearLayout = 2131427409;
			
			// aapt resource value: 0x7f0b004c
			public const int gridFavorite = 2131427404;
			
			// aapt resource value: 0x7f0b004f
			public const int gridNearby = 2131427407;
			
			// aapt resource value: 0x7f0b0054
			public const int hostnameTextView = 2131427412;
			
			// aapt resource value: 0x7f0b0052
			public const int itemIconImageView = 2131427410;
			
			// aapt resource value: 0x7f0b0035
			public const int layoutDevice = 2131427381;
			
			// aapt resource value: 0x7f0b0039
			public const int layoutEdgeMargin = 2131427385;
			
			// aapt resource value: 0x7f0b0038
			public const int layoutHolder = 2131427384;
			
			// aapt resource value: 0x7f0b0043
			public const int layoutIPHolder = 2131427395;
			
			// aapt resource value: 0x7f0b0046
			public const int layoutPortHolder = 2131427398;
			
			// aapt resource value: 0x7f0b0040
			public const int layoutProtocolHolder = 2131427392;
			
			// aapt resource value: 0x7f0b003d
			public const int layoutSupportedFormats = 2131427389;
			
			// aapt resource value: 0x7f0b003a
			public const int layoutTitleHolder = 2131427386;
			
			// aapt resource value: 0x7f0b000b
			public const int linearLayout1 = 2131427339;
			
			// aapt resource value: 0x7f0b0037
			public const int listViewDevices = 2131427383;
			
			// aapt resource value: 0x7f0b0058
			public const int mainFlipper = 2131427416;
			
			// aapt resource value: 0x7f0b004e
			public const int nearbyEmptyTextView = 2131427406;
			
			// aapt resource value: 0x7f0b005a
			public const int notification_date = 2131427418;
			
			// aapt resource value: 0x7f0b0059
			public const int notification_listview = 2131427417;
			
			// aapt resource value: 0x7f0b005b
			public const int notification_msg = 2131427419;
			
			// aapt resource value: 0x7f0b0027
			public const int portEditText = 2131427367;
			
			// aapt resource value: 0x7f0b0026
			public const int portTextView = 2131427366;
			
			// aapt resource value: 0x7f0b0060
			public const int preLoginBody1 = 2131427424;
			
			// aapt resource value: 0x7f0b0065
			public const int preLoginBody2 = 2131427429;
			
			// aapt resource value: 0x7f0b0066
			public const int preLoginBody3 = 2131427430;
			
			// aapt resource value: 0x7f0b0063
			public const int preLoginBody4 = 2131427427;
			
			// aapt resource value: 0x7f0b0061
			public const int preLoginButtonBox = 2131427425;
			
			// aapt resource value: 0x7f0b006b
			public const int preLoginButtonCancel = 2131427435;
			
			// aapt resource value: 0x7f0b0062
			public const int preLoginButtonOk = 2131427426;
			
			// aapt resource value: 0x7f0b0068
			public const int preLoginCheck = 2131427432;
			
			// aapt resource value: 0x7f0b0069
			public const int preLoginFooter = 2131427433;
			
			// aapt resource value: 0x7f0b0064
			public const int preLoginLinearLayout1 = 2131427428;
			
			// aapt resource value: 0x7f0b0067
			public const int preLoginLinearLayout2 = 2131427431;
			
			// aapt resource value: 0x7f0b006a
			public const int preLoginLinearLayout3 = 2131427434;
			
			// aapt resource value: 0x7f0b005f
			public const int preLoginTitle = 2131427423;
			
			// aapt resource value: 0x7f0b005e
			public const int preLoginTitleBox = 2131427422;
			
			// aapt resource value: 0x7f0b001e
			public const int projNameTextView = 2131427358;
			
			// aapt resource value: 0x7f0b001f
			public const int projTimeTextView = 2131427359;
			
			// aapt resource value: 0x7f0b0057
			public const int remoteView = 2131427415;
			
			// aapt resource value: 0x7f0b0056
			public const int rootLayout = 2131427414;
			
			// aapt resource value: 0x7f0b0000
			public const int screen = 2131427328;
			
			// aapt resource value: 0x7f0b004a
			public const int scrollView1 = 2131427402;
			
			// aapt resource value: 0x7f0b0030
			public const int securityRecommendationsButton = 2131427376;
			
			// aapt resource value: 0x7f0b002f
			public const int showSecurityRecommendations_layout = 2131427375;
			
			// aapt resource value: 0x7f0b002e
			public const int showStatusBarCheckBox = 2131427374;
			
			// aapt resource value: 0x7f0b002d
			public const int showStatusBar_layout = 2131427373;
			
			// aapt resource value: 0x7f0b0034
			public const int textView1 = 2131427380;
			
			// aapt resource value: 0x7f0b004d
			public const int textView2 = 2131427405;
			
			// aapt resource value: 0x7f0b0036
			public const int textViewDevice = 2131427382;
			
			// aapt resource value: 0x7f0b0033
			public const int textViewResolution = 2131427379;
			
			// aapt resource value: 0x7f0b0021
			public const int trashCanImageButton = 2131427361;
			
			// aapt resource value: 0x7f0b0044
			public const int txtIPAddress = 2131427396;
			
			// aapt resource value: 0x7f0b003c
			public const int txtName = 2131427388;
			
			// aapt resource value: 0x7f0b003b
			public const int txtNameTitle = 2131427387;
			
			// aapt resource value: 0x7f0b0047
			public const int txtPort = 2131427399;
			
			// aapt resource value: 0x7f0b0041
			public const int txtProtocol = 2131427393;
			
			// aapt resource value: 0x7f0b003e
			public const int txtSupportedFormats = 2131427390;
			
			// aapt resource value: 0x7f0b003f
			public const int txtSupportedFormatsValue = 2131427391;
			
			// aapt resource value: 0x7f0b0032
			public const int upgrade = 2131427378;
			
			// aapt resource value: 0x7f0b0031
			public const int upgrade_layout = 2131427377;
			
			// aapt resource value: 0x7f0b002c
			public const int wakelockCheckBox = 2131427372;
			
			// aapt resource value: 0x7f0b006c
			public const int alarm_timestamp = 2131427436;
			
			// aapt resource value: 0x7f0b006d
			public const int alarm_state = 2131427437;
			
			// aapt resource value: 0x7f0b006e
			public const int alarm_message = 2131427438;
			
			// aapt resource value: 0x7f0b006f
			public const int button_ack = 2131427439;
			
			// aapt resource value: 0x7f0b0070
			public const int list_item_background = 2131427440;
			
			// aapt resource value: 0x7f0b0071
			public const int alarmview_viewselect = 2131427441;
			
			// aapt resource value: 0x7f0b0072
			public const int alarmview_groupselect = 2131427442;
			
			// aapt resource value: 0x7f0b0073
			public const int alarmview_ack_all = 2131427443;
			
			// aapt resource value: 0x7f0b0074
			public const int alarm_bar_back = 2131427444;
			
			// aapt resource value: 0x7f0b0075
			public const int list_of_alarms = 2131427445;
			
			// aapt resource value: 0x7f0b0076
			public const int button_label = 2131427446;
			
			// aapt resource value: 0x7f0b0077
			public const int button_operation = 2131427447;
			
			// aapt resource value: 0x7f0b0078
			public const int spinner_label = 2131427448;
			
			// aapt resource value: 0x7f0b0079
			public const int mNotificationListView = 2131427449;
			
			// aapt resource value: 0x7f0b007a
			public const int mTimestampTextView = 2131427450;
			
			// aapt resource value: 0x7f0b007b
			public const int mMessageTextView = 2131427451;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public class Layout
		{
			
			// aapt resource value: 0x7f030000
			public const int ActionBar = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int ActionBar_Item = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int ActionBar_Item_With_Text = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int alarm_record = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int alarm_viewer = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int AlarmBarButton = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int AlarmButton = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int AlarmSpinner = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int alert_dialog_cache_item = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int alert_dialog_cache_manager = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int alert_dialog_connection_entry = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int alert_dialog_edit_value = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int alert_dialog_settings = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int configurable_device_item_layout = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int configurable_devices = 2130903054;
			
			// aapt resource value: 0x7f03000f
			public const int demo_alarm_viewer = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int device_configuration = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int discovery_activity_layout = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int discovery_item_layout = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int discovery_item_layout_simple = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int Main = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int notification_dialog_layout = 2130903061;
			
			// aapt resource value: 0x7f030016
			public const int notification_item_layout = 2130903062;

			// aapt resource value: 0x7f030017
			public const int security_dialog = 2130903063;
			
			// aapt resource value: 0x7f030018
			public const int security_info_layout = 2130903064;

			// aapt resource value: 0x7f030019
			public const int warning_dialog_layout = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int alarm_list_item = 2130903066;
			
			// aapt resource value: 0x7f03001b
			public const int alarm_button = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int alarm_bar_button = 2130903068;
			
			// aapt resource value: 0x7f03001d
			public const int alarm_spinner = 2130903069;
			
			// aapt resource value: 0x7f03001e
			public const int NotificationDialog = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int NotificationListItem = 2130903071;

			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public class Raw
		{
			
			// aapt resource value: 0x7f050000
			public const int beep = 2131034112;
			
			static Raw()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw()
			{
			}
		}
		
		public class String
		{
			
			// aapt resource value: 0x7f080001
			public const int No = 2131230721;
			
			// aapt resource value: 0x7f080000
			public const int Yes = 2131230720;
			
			// aapt resource value: 0x7f08007a
			public const int ack_all_button_text = 2131230842;
			
			// aapt resource value: 0x7f08007b
			public const int ack_button_text = 2131230843;
			
			// aapt resource value: 0x7f080034
			public const int add_button = 2131230772;
			
			// aapt resource value: 0x7f08003a
			public const int add_connection = 2131230778;
			
			// aapt resource value: 0x7f080037
			public const int add_to_favorite = 2131230775;
			
			// aapt resource value: 0x7f080039
			public const int address = 2131230777;
			
			// aapt resource value: 0x7f08007f
			public const int alarm_group_offlineflag = 2131230847;
			
			// aapt resource value: 0x7f080079
			public const int alarm_group_spinner_title = 2131230841;
			
			// aapt resource value: 0x7f080074
			public const int all_items_are_already_in_favorite = 2131230836;
			
			// aapt resource value: 0x7f080018
			public const int allow = 2131230744;
			
			// aapt resource value: 0x7f08002c
			public const int app_name = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int app_name_demo = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int app_name_trial = 2131230766;
			
			// aapt resource value: 0x7f080019
			public const int application_error = 2131230745;
			
			// aapt resource value: 0x7f080085
			public const int building_panel = 2131230853;
			
			// aapt resource value: 0x7f08001d
			public const int buy_button = 2131230749;
			
			// aapt resource value: 0x7f08005b
			public const int bytes_size = 2131230811;
			
			// aapt resource value: 0x7f080049
			public const int cache_manager = 2131230793;
			
			// aapt resource value: 0x7f080014
			public const int check_google = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int check_license = 2131230741;
			
			// aapt resource value: 0x7f08000f
			public const int check_purchase = 2131230735;
			
			// aapt resource value: 0x7f080013
			public const int check_purchase_from_cooldown = 2131230739;
			
			// aapt resource value: 0x7f080012
			public const int check_purchase_from_fivetimes = 2131230738;
			
			// aapt resource value: 0x7f080011
			public const int check_purchase_from_view = 2131230737;
			
			// aapt resource value: 0x7f080010
			public const int check_purchase_long = 2131230736;
			
			// aapt resource value: 0x7f080016
			public const int checking_license = 2131230742;
			
			// aapt resource value: 0x7f080076
			public const int choose_alarm_display_mode = 2131230838;
			
			// aapt resource value: 0x7f080077
			public const int choose_display_groups = 2131230839;
			
			// aapt resource value: 0x7f080057
			public const int configure_device = 2131230807;
			
			// aapt resource value: 0x7f08004b
			public const int configure_device_settings = 2131230795;
			
			// aapt resource value: 0x7f08004a
			public const int configure_devices_list = 2131230794;
			
			// aapt resource value: 0x7f080021
			public const int connectin = 2131230753;
			
			// aapt resource value: 0x7f080061
			public const int converting_project = 2131230817;
			
			// aapt resource value: 0x7f080041
			public const int copyright = 2131230785;
			
			// aapt resource value: 0x7f080073
			public const int current_download_progress = 2131230835;
			
			// aapt resource value: 0x7f08000c
			public const int demoHelp = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int demoHelpPortrait = 2131230733;
			
			// aapt resource value: 0x7f080024
			public const int derr_addfail_download = 2131230756;
			
			// aapt resource value: 0x7f080023
			public const int derr_addfail_no_ip = 2131230755;
			
			// aapt resource value: 0x7f080025
			public const int derr_addfail_xml = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int derr_sync_insufficientspace = 2131230758;
			
			// aapt resource value: 0x7f080064
			public const int device_name = 2131230820;
			
			// aapt resource value: 0x7f080078
			public const int dialog_continue = 2131230840;
			
			// aapt resource value: 0x7f080022
			public const int disconnectin = 2131230754;
			
			// aapt resource value: 0x7f080017
			public const int dont_allow = 2131230743;
			
			// aapt resource value: 0x7f080072
			public const int downloadinflateresult_canceled = 2131230834;
			
			// aapt resource value: 0x7f080070
			public const int downloadinflateresult_downloadfail = 2131230832;
			
			// aapt resource value: 0x7f080071
			public const int downloadinflateresult_inflatefail = 2131230833;
			
			// aapt resource value: 0x7f08005d
			public const int downloading_project = 2131230813;
			
			// aapt resource value: 0x7f080003
			public const int ds_error_airconnected = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int ds_error_airplusconnected = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int ds_error_airplusdisabled = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int ds_error_connectionfailed = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int ds_error_differentversion = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int ds_error_dnsfailure = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int ds_error_maxconnections = 2131230729;
			
			// aapt resource value: 0x7f080044
			public const int edit = 2131230788;
			
			// aapt resource value: 0x7f08003b
			public const int edit_connection = 2131230779;
			
			// aapt resource value: 0x7f080075
			public const int edit_value = 2131230837;
			
			// aapt resource value: 0x7f080047
			public const int error_occurred_while_scanning = 2131230791;
			
			// aapt resource value: 0x7f080050
			public const int error_title = 2131230800;
			
			// aapt resource value: 0x7f08004d
			public const int estimating = 2131230797;
			
			// aapt resource value: 0x7f08005f
			public const int extracting_project = 2131230815;
			
			// aapt resource value: 0x7f08005c
			public const int failed_to_launch_project = 2131230812;

			// aapt resource value: 0x7f080031
			public const int favorite = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int favorite_empty = 2131230770;
			
			// aapt resource value: 0x7f08000e
			public const int feature_not_available = 2131230734;

			// aapt resource value: 0x7f080058
			public const int gb_size = 2131230808;
			
			// aapt resource value: 0x7f080080
			public const int incorrect_login = 2131230848;

			// aapt resource value: 0x7f08004e
			public const int inflating = 2131230798;
			
			// aapt resource value: 0x7f080062
			public const int invaid_host_name = 2131230818;
			
			// aapt resource value: 0x7f08003c
			public const int invaild_port = 2131230780;
			
			// aapt resource value: 0x7f080084
			public const int invalid_config_entries = 2131230852;
			
			// aapt resource value: 0x7f080083
			public const int invalid_runtime_version = 2131230851;
			
			// aapt resource value: 0x7f080067
			public const int ip_address = 2131230823;
			
			// aapt resource value: 0x7f08005a
			public const int kb_size = 2131230810;
			
			// aapt resource value: 0x7f08003d
			public const int keep_device_awake_during_connection = 2131230781;

			// aapt resource value: 0x7f08007e
			public const int login_title = 2131230846;
			
			// aapt resource value: 0x7f080059
			public const int mb_size = 2131230809;
			
			// aapt resource value: 0x7f080056
			public const int more_info = 2131230806;
			
			// aapt resource value: 0x7f080063
			public const int more_info_message = 2131230819;
			
			// aapt resource value: 0x7f08002f
			public const int nearby = 2131230767;
			
			// aapt resource value: 0x7f080081
			public const int new_version_available = 2131230849;
			
			// aapt resource value: 0x7f080055
			public const int no_cached_project = 2131230805;
			
			// aapt resource value: 0x7f080033
			public const int no_hmi_found = 2131230771;
			
			// aapt resource value: 0x7f080052
			public const int no_project_found_on_server = 2131230802;
			
			// aapt resource value: 0x7f080002
			public const int notification_dialog_title = 2131230722;
			
			// aapt resource value: 0x7f08007d
			public const int password = 2131230845;
			
			// aapt resource value: 0x7f080038
			public const int port = 2131230776;
			
			// aapt resource value: 0x7f080068
			public const int port_number = 2131230824;
			
			// aapt resource value: 0x7f080086
			public const int prelogin_string1 = 2131230854;
			
			// aapt resource value: 0x7f080087
			public const int prelogin_string2 = 2131230855;
			
			// aapt resource value: 0x7f080088
			public const int prelogin_string3 = 2131230856;
			
			// aapt resource value: 0x7f080089
			public const int prelogin_string4 = 2131230857;
			
			// aapt resource value: 0x7f08008a
			public const int prelogin_string5 = 2131230858;
			
			// aapt resource value: 0x7f08008b
			public const int prelogin_string6 = 2131230859;
			
			// aapt resource value: 0x7f080066
			public const int protocol = 2131230822;
			
			// aapt resource value: 0x7f080054
			public const int purge_cache = 2131230804;
			
			// aapt resource value: 0x7f08001f
			public const int quit_button = 2131230751;
			
			// aapt resource value: 0x7f080035
			public const int refresh_button = 2131230773;
			
			// aapt resource value: 0x7f080045
			public const int remove_from_favorite = 2131230789;
			
			// aapt resource value: 0x7f08003f
			public const int resolutionInfo = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int resolutionInfo_phone = 2131230784;
			
			// aapt resource value: 0x7f08001e
			public const int retry_button = 2131230750;
			
			// aapt resource value: 0x7f08004c
			public const int run_test_project = 2131230796;
			
			// aapt resource value: 0x7f080048
			public const int scanning = 2131230792;
			
			// aapt resource value: 0x7f080030
			public const int search = 2131230768;
			
			// aapt resource value: 0x7f080046
			public const int search_completed = 2131230790;

			// aapt resource value: 0x7f08008f
			public const int security_dialog_text1 = 2131230863;

			// aapt resource value: 0x7f08008e
			public const int security_dialog_title = 2131230862;
			
			// aapt resource value: 0x7f080036
			public const int settings_button = 2131230774;
			
			// aapt resource value: 0x7f080090
			public const int show_security_recommendations = 2131230864;
			
			// aapt resource value: 0x7f08008d
			public const int show_statusbar = 2131230861;
			
			// aapt resource value: 0x7f080060
			public const int size_downloaded = 2131230816;
			
			// aapt resource value: 0x7f080043
			public const int start = 2131230787;
			
			// aapt resource value: 0x7f080065
			public const int supported_address_formats = 2131230821;
			
			// aapt resource value: 0x7f08004f
			public const int synchronizing = 2131230799;
			
			// aapt resource value: 0x7f08006c
			public const int syncstatus_appidnotfound = 2131230828;
			
			// aapt resource value: 0x7f08006e
			public const int syncstatus_cachenotready = 2131230830;
			
			// aapt resource value: 0x7f080069
			public const int syncstatus_canceled = 2131230825;
			
			// aapt resource value: 0x7f08006b
			public const int syncstatus_downloadfail = 2131230827;
			
			// aapt resource value: 0x7f08006a
			public const int syncstatus_parsexmlfail = 2131230826;
			
			// aapt resource value: 0x7f08006f
			public const int syncstatus_unauthorized = 2131230831;
			
			// aapt resource value: 0x7f08006d
			public const int syncstatus_unexpectedexception = 2131230829;

			// aapt resource value: 0x7f08002b
			public const int toast_deviceconfig_no_devices = 2131230763;
			
			// aapt resource value: 0x7f08002a
			public const int toast_deviceconfig_not_downloaded = 2131230762;
			
			// aapt resource value: 0x7f080027
			public const int toast_discovery_complete = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int toast_discovery_network_down = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int toast_discovery_network_fail = 2131230761;
			
			// aapt resource value: 0x7f08003e
			public const int touch_audio_feedback = 2131230782;
			
			// aapt resource value: 0x7f080020
			public const int trial = 2131230752;
			
			// aapt resource value: 0x7f08001b
			public const int unlicensed_dialog_body = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int unlicensed_dialog_retry_body = 2131230748;
			
			// aapt resource value: 0x7f08001a
			public const int unlicensed_dialog_title = 2131230746;
			
			// aapt resource value: 0x7f080082
			public const int update_to_new_version = 2131230850;
			
			// aapt resource value: 0x7f08005e
			public const int updating_project = 2131230814;
			
			// aapt resource value: 0x7f08000b
			public const int upgrade = 2131230731;

			// aapt resource value: 0x7f08000a
			public const int upgrade_section = 2131230730;

			// aapt resource value: 0x7f08007c
			public const int usernameHint = 2131230844;
			
			// aapt resource value: 0x7f080051
			public const int validating = 2131230801;
			
			// aapt resource value: 0x7f080042
			public const int version = 2131230786;

			// aapt resource value: 0x7f08008c
			public const int warning_agreement_viewonly = 2131230860;
			
			// aapt resource value: 0x7f080053
			public const int warning_title = 2131230803;
			
			// aapt resource value: 0x7f080091
			public const int ack_all = 2131230865;
			
			// aapt resource value: 0x7f080092
			public const int acknowledge = 2131230866;
			
			// aapt resource value: 0x7f080093
			public const int alerts = 2131230867;
			
			// aapt resource value: 0x7f080094
			public const int alarm_groups_format = 2131230868;
			
			// aapt resource value: 0x7f080095
			public const int alarms_group_loading = 2131230869;
			
			// aapt resource value: 0x7f080096
			public const int dialog_display_title = 2131230870;
			
			// aapt resource value: 0x7f080097
			public const int dialog_groups_title = 2131230871;
			
			// aapt resource value: 0x7f080098
			public const int dialog_groups_okay = 2131230872;
			
			// aapt resource value: 0x7f080099
			public const int Notification_DD_AIR_CONNECTED = 2131230873;
			
			// aapt resource value: 0x7f08009a
			public const int Notification_DD_AIRPLUS_CONNECTED = 2131230874;
			
			// aapt resource value: 0x7f08009b
			public const int Notification_DD_AIRPLUS_DISABLED = 2131230875;
			
			// aapt resource value: 0x7f08009c
			public const int Notification_DD_CONNECTION_FAILURE = 2131230876;
			
			// aapt resource value: 0x7f08009d
			public const int Notification_DD_DIFFERENT_VERSION = 2131230877;
			
			// aapt resource value: 0x7f08009e
			public const int Notification_DD_DNS_FAILURE = 2131230878;
			
			// aapt resource value: 0x7f08009f
			public const int Notification_DD_MAXCONNECTIONS = 2131230879;
			
			// aapt resource value: 0x7f0800a0
			public const int trial_remaining_time = 2131230880;
			
			// aapt resource value: 0x7f0800a1
			public const int ok = 2131230881;
			
			// aapt resource value: 0x7f0800a2
			public const int cancel = 2131230882;
			
			// aapt resource value: 0x7f0800a3
			public const int invalid_value = 2131230883;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public class Style
		{
			
			// aapt resource value: 0x7f0a0000
			public const int ActionBar = 2131361792;
			
			// aapt resource value: 0x7f0a0002
			public const int ActionBarHomeItem = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int ActionBarHomeLogo = 2131361795;
			
			// aapt resource value: 0x7f0a0001
			public const int ActionBarItem = 2131361793;
			
			// aapt resource value: 0x7f0a0004
			public const int ActionBarProgressBar = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int AlarmBar = 2131361797;
			
			// aapt resource value: 0x7f0a0007
			public const int AlarmBarButton = 2131361799;
			
			// aapt resource value: 0x7f0a0006
			public const int AlarmBarSpinner = 2131361798;
			
			// aapt resource value: 0x7f0a0008
			public const int AlarmItemHeaderText = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int WarningDialogTheme = 2131361801;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
		
		public class Styleable
		{
			
			public static int[] ActionBar = new int[] {
					2130771968};
			
			// aapt resource value: 0
			public const int ActionBar_title = 0;
			
			static Styleable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable()
			{
			}
		}
	}
}
#pragma warning restore 1591
