#pragma warning disable 1591

namespace Syvatec.Droid {
	
	
	/// <summary>
	///  Auto-generated class containing all the resource id's
	/// </summary>
	public partial class Resource {
		
		public class Id {
			
			// aapt resource value: 0x7f090034
			public const int ALT = 2131296308;
			
			// aapt resource value: 0x7f0900ab
			public const int ApplicationList = 2131296427;
			
			// aapt resource value: 0x7f0900bc
			public const int AttachmentImage = 2131296444;
			
			// aapt resource value: 0x7f0900aa
			public const int Avatar = 2131296426;
			
			// aapt resource value: 0x7f0900b1
			public const int BoardLayout = 2131296433;
			
			// aapt resource value: 0x7f0900b2
			public const int BoardList = 2131296434;
			
			// aapt resource value: 0x7f0900ac
			public const int BoardRoot = 2131296428;
			
			// aapt resource value: 0x7f090035
			public const int CTRL = 2131296309;
			
			// aapt resource value: 0x7f0900b4
			public const int ChatLayout = 2131296436;
			
			// aapt resource value: 0x7f0900b7
			public const int ChatList = 2131296439;
			
			// aapt resource value: 0x7f0900b6
			public const int ChatListLayout = 2131296438;
			
			// aapt resource value: 0x7f09012e
			public const int ChatWebView = 2131296558;
			
			// aapt resource value: 0x7f090069
			public const int Closed = 2131296361;
			
			// aapt resource value: 0x7f0900be
			public const int ConnectionList = 2131296446;
			
			// aapt resource value: 0x7f0900e3
			public const int DebugAction = 2131296483;
			
			// aapt resource value: 0x7f0900df
			public const int DebugList = 2131296479;
			
			// aapt resource value: 0x7f0900de
			public const int DebugListLayout = 2131296478;
			
			// aapt resource value: 0x7f0900fe
			public const int DevList = 2131296510;
			
			// aapt resource value: 0x7f0900fd
			public const int DevListLayout = 2131296509;
			
			// aapt resource value: 0x7f090036
			public const int FUNCTION = 2131296310;
			
			// aapt resource value: 0x7f0900fc
			public const int FunctionList = 2131296508;
			
			// aapt resource value: 0x7f0900ad
			public const int GalleryLayout = 2131296429;
			
			// aapt resource value: 0x7f0900b3
			public const int InternalBorder = 2131296435;
			
			// aapt resource value: 0x7f0900b0
			public const int LeftBorder = 2131296432;
			
			// aapt resource value: 0x7f090037
			public const int META = 2131296311;
			
			// aapt resource value: 0x7f0900b8
			public const int Message = 2131296440;
			
			// aapt resource value: 0x7f090106
			public const int MessageList = 2131296518;
			
			// aapt resource value: 0x7f09001d
			public const int MvvmCrossTagId = 2131296285;
			
			// aapt resource value: 0x7f09001e
			public const int MvxBindingTagUnique = 2131296286;
			
			// aapt resource value: 0x7f09006a
			public const int Open = 2131296362;
			
			// aapt resource value: 0x7f09011f
			public const int RecentList = 2131296543;
			
			// aapt resource value: 0x7f090038
			public const int SHIFT = 2131296312;
			
			// aapt resource value: 0x7f090039
			public const int SYM = 2131296313;
			
			// aapt resource value: 0x7f0900b9
			public const int SendAttachment = 2131296441;
			
			// aapt resource value: 0x7f0900ba
			public const int SendCamera = 2131296442;
			
			// aapt resource value: 0x7f0900bb
			public const int SendMessage = 2131296443;
			
			// aapt resource value: 0x7f09006d
			public const int accelerate = 2131296365;
			
			// aapt resource value: 0x7f09006e
			public const int accelerateDecelerate = 2131296366;
			
			// aapt resource value: 0x7f09010e
			public const int action0 = 2131296526;
			
			// aapt resource value: 0x7f09009a
			public const int action_bar = 2131296410;
			
			// aapt resource value: 0x7f090001
			public const int action_bar_activity_content = 2131296257;
			
			// aapt resource value: 0x7f090099
			public const int action_bar_container = 2131296409;
			
			// aapt resource value: 0x7f090095
			public const int action_bar_root = 2131296405;
			
			// aapt resource value: 0x7f090002
			public const int action_bar_spinner = 2131296258;
			
			// aapt resource value: 0x7f090079
			public const int action_bar_subtitle = 2131296377;
			
			// aapt resource value: 0x7f090078
			public const int action_bar_title = 2131296376;
			
			// aapt resource value: 0x7f09010b
			public const int action_container = 2131296523;
			
			// aapt resource value: 0x7f09009b
			public const int action_context_bar = 2131296411;
			
			// aapt resource value: 0x7f090112
			public const int action_divider = 2131296530;
			
			// aapt resource value: 0x7f09010c
			public const int action_image = 2131296524;
			
			// aapt resource value: 0x7f090003
			public const int action_menu_divider = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int action_menu_presenter = 2131296260;
			
			// aapt resource value: 0x7f090097
			public const int action_mode_bar = 2131296407;
			
			// aapt resource value: 0x7f090096
			public const int action_mode_bar_stub = 2131296406;
			
			// aapt resource value: 0x7f09007a
			public const int action_mode_close_button = 2131296378;
			
			// aapt resource value: 0x7f09010d
			public const int action_text = 2131296525;
			
			// aapt resource value: 0x7f09011b
			public const int actions = 2131296539;
			
			// aapt resource value: 0x7f09007b
			public const int activity_chooser_view_content = 2131296379;
			
			// aapt resource value: 0x7f090029
			public const int @add = 2131296297;
			
			// aapt resource value: 0x7f09008e
			public const int alertTitle = 2131296398;
			
			// aapt resource value: 0x7f090054
			public const int all = 2131296340;
			
			// aapt resource value: 0x7f09003a
			public const int always = 2131296314;
			
			// aapt resource value: 0x7f09006f
			public const int anticipate = 2131296367;
			
			// aapt resource value: 0x7f090070
			public const int anticipateOvershoot = 2131296368;
			
			// aapt resource value: 0x7f0900f7
			public const int appbar = 2131296503;
			
			// aapt resource value: 0x7f0900c3
			public const int arrow_back = 2131296451;
			
			// aapt resource value: 0x7f090065
			public const int @async = 2131296357;
			
			// aapt resource value: 0x7f090046
			public const int auto = 2131296326;
			
			// aapt resource value: 0x7f090060
			public const int barrier = 2131296352;
			
			// aapt resource value: 0x7f090031
			public const int beginning = 2131296305;
			
			// aapt resource value: 0x7f090066
			public const int blocking = 2131296358;
			
			// aapt resource value: 0x7f09003f
			public const int bottom = 2131296319;
			
			// aapt resource value: 0x7f090071
			public const int bounce = 2131296369;
			
			// aapt resource value: 0x7f0900d1
			public const int breadcrumb = 2131296465;
			
			// aapt resource value: 0x7f0900d0
			public const int breadcrumbscroll = 2131296464;
			
			// aapt resource value: 0x7f0900fa
			public const int btn_debug = 2131296506;
			
			// aapt resource value: 0x7f0900d9
			public const int btn_debug_clear = 2131296473;
			
			// aapt resource value: 0x7f0900dd
			public const int btn_debug_close = 2131296477;
			
			// aapt resource value: 0x7f0900dc
			public const int btn_debug_maximize = 2131296476;
			
			// aapt resource value: 0x7f0900db
			public const int btn_debug_minimize = 2131296475;
			
			// aapt resource value: 0x7f0900da
			public const int btn_debug_send = 2131296474;
			
			// aapt resource value: 0x7f09012a
			public const int busypanel = 2131296554;
			
			// aapt resource value: 0x7f090081
			public const int buttonPanel = 2131296385;
			
			// aapt resource value: 0x7f09010f
			public const int cancel_action = 2131296527;
			
			// aapt resource value: 0x7f090047
			public const int center = 2131296327;
			
			// aapt resource value: 0x7f090048
			public const int center_horizontal = 2131296328;
			
			// aapt resource value: 0x7f090049
			public const int center_vertical = 2131296329;
			
			// aapt resource value: 0x7f090061
			public const int chains = 2131296353;
			
			// aapt resource value: 0x7f090091
			public const int checkbox = 2131296401;
			
			// aapt resource value: 0x7f090117
			public const int chronometer = 2131296535;
			
			// aapt resource value: 0x7f090050
			public const int clip_horizontal = 2131296336;
			
			// aapt resource value: 0x7f090051
			public const int clip_vertical = 2131296337;
			
			// aapt resource value: 0x7f0900c4
			public const int close = 2131296452;
			
			// aapt resource value: 0x7f09003b
			public const int collapseActionView = 2131296315;
			
			// aapt resource value: 0x7f0900e6
			public const int container = 2131296486;
			
			// aapt resource value: 0x7f090084
			public const int contentPanel = 2131296388;
			
			// aapt resource value: 0x7f0900e7
			public const int coordinator = 2131296487;
			
			// aapt resource value: 0x7f09008b
			public const int custom = 2131296395;
			
			// aapt resource value: 0x7f09008a
			public const int customPanel = 2131296394;
			
			// aapt resource value: 0x7f0900cf
			public const int customtype = 2131296463;
			
			// aapt resource value: 0x7f0900ce
			public const int customtype_m = 2131296462;
			
			// aapt resource value: 0x7f0900d5
			public const int debug_indent = 2131296469;
			
			// aapt resource value: 0x7f0900d8
			public const int debug_message = 2131296472;
			
			// aapt resource value: 0x7f0900d7
			public const int debug_name = 2131296471;
			
			// aapt resource value: 0x7f0900d6
			public const int debug_type = 2131296470;
			
			// aapt resource value: 0x7f090072
			public const int decelerate = 2131296370;
			
			// aapt resource value: 0x7f090098
			public const int decor_content_parent = 2131296408;
			
			// aapt resource value: 0x7f09007e
			public const int default_activity_button = 2131296382;
			
			// aapt resource value: 0x7f0900c7
			public const int description = 2131296455;
			
			// aapt resource value: 0x7f0900e9
			public const int design_bottom_sheet = 2131296489;
			
			// aapt resource value: 0x7f0900f0
			public const int design_menu_item_action_area = 2131296496;
			
			// aapt resource value: 0x7f0900ef
			public const int design_menu_item_action_area_stub = 2131296495;
			
			// aapt resource value: 0x7f0900ee
			public const int design_menu_item_text = 2131296494;
			
			// aapt resource value: 0x7f0900ed
			public const int design_navigation_view = 2131296493;
			
			// aapt resource value: 0x7f0900f5
			public const int devGoNext = 2131296501;
			
			// aapt resource value: 0x7f0900f2
			public const int devName = 2131296498;
			
			// aapt resource value: 0x7f0900f3
			public const int devType = 2131296499;
			
			// aapt resource value: 0x7f0900f4
			public const int devValue = 2131296500;
			
			// aapt resource value: 0x7f0900e2
			public const int dev_AvailHeapSize = 2131296482;
			
			// aapt resource value: 0x7f0900e1
			public const int dev_MaxHeapSize = 2131296481;
			
			// aapt resource value: 0x7f0900e0
			public const int dev_UsedMemory = 2131296480;
			
			// aapt resource value: 0x7f090136
			public const int dev_action = 2131296566;
			
			// aapt resource value: 0x7f090134
			public const int dev_app = 2131296564;
			
			// aapt resource value: 0x7f0900ff
			public const int dev_bottom_navigation = 2131296511;
			
			// aapt resource value: 0x7f090135
			public const int dev_function = 2131296565;
			
			// aapt resource value: 0x7f090131
			public const int dev_pause = 2131296561;
			
			// aapt resource value: 0x7f090133
			public const int dev_run = 2131296563;
			
			// aapt resource value: 0x7f090132
			public const int dev_skip = 2131296562;
			
			// aapt resource value: 0x7f090062
			public const int dimensions = 2131296354;
			
			// aapt resource value: 0x7f090063
			public const int direct = 2131296355;
			
			// aapt resource value: 0x7f090022
			public const int disableHome = 2131296290;
			
			// aapt resource value: 0x7f09012c
			public const int drawerApplicationMenu = 2131296556;
			
			// aapt resource value: 0x7f09012d
			public const int drawerFunctionMenu = 2131296557;
			
			// aapt resource value: 0x7f090102
			public const int drawerLayout = 2131296514;
			
			// aapt resource value: 0x7f09010a
			public const int drawerListView = 2131296522;
			
			// aapt resource value: 0x7f0900a9
			public const int drawerMenu = 2131296425;
			
			// aapt resource value: 0x7f090109
			public const int drawerMenuLayout = 2131296521;
			
			// aapt resource value: 0x7f09009c
			public const int edit_query = 2131296412;
			
			// aapt resource value: 0x7f090032
			public const int end = 2131296306;
			
			// aapt resource value: 0x7f09011d
			public const int end_padder = 2131296541;
			
			// aapt resource value: 0x7f090041
			public const int enterAlways = 2131296321;
			
			// aapt resource value: 0x7f090042
			public const int enterAlwaysCollapsed = 2131296322;
			
			// aapt resource value: 0x7f090043
			public const int exitUntilCollapsed = 2131296323;
			
			// aapt resource value: 0x7f09007c
			public const int expand_activities_button = 2131296380;
			
			// aapt resource value: 0x7f090090
			public const int expanded_menu = 2131296400;
			
			// aapt resource value: 0x7f0900bf
			public const int fab_add = 2131296447;
			
			// aapt resource value: 0x7f0900f9
			public const int fab_back = 2131296505;
			
			// aapt resource value: 0x7f090120
			public const int fab_play = 2131296544;
			
			// aapt resource value: 0x7f090129
			public const int fabmenu = 2131296553;
			
			// aapt resource value: 0x7f090073
			public const int fastOutLinearIn = 2131296371;
			
			// aapt resource value: 0x7f090074
			public const int fastOutSlowIn = 2131296372;
			
			// aapt resource value: 0x7f090052
			public const int fill = 2131296338;
			
			// aapt resource value: 0x7f090053
			public const int fill_horizontal = 2131296339;
			
			// aapt resource value: 0x7f09004a
			public const int fill_vertical = 2131296330;
			
			// aapt resource value: 0x7f0900c2
			public const int filter_toolbar = 2131296450;
			
			// aapt resource value: 0x7f090056
			public const int @fixed = 2131296342;
			
			// aapt resource value: 0x7f090067
			public const int forever = 2131296359;
			
			// aapt resource value: 0x7f090103
			public const int frameLayout = 2131296515;
			
			// aapt resource value: 0x7f090105
			public const int frame_layout_test = 2131296517;
			
			// aapt resource value: 0x7f09000a
			public const int ghost_view = 2131296266;
			
			// aapt resource value: 0x7f090058
			public const int gone = 2131296344;
			
			// aapt resource value: 0x7f0900af
			public const int gridview = 2131296431;
			
			// aapt resource value: 0x7f090137
			public const int group_close = 2131296567;
			
			// aapt resource value: 0x7f090100
			public const int historylist = 2131296512;
			
			// aapt resource value: 0x7f090005
			public const int home = 2131296261;
			
			// aapt resource value: 0x7f090023
			public const int homeAsUp = 2131296291;
			
			// aapt resource value: 0x7f09006b
			public const int horizontal = 2131296363;
			
			// aapt resource value: 0x7f090080
			public const int icon = 2131296384;
			
			// aapt resource value: 0x7f09011c
			public const int icon_group = 2131296540;
			
			// aapt resource value: 0x7f09003c
			public const int ifRoom = 2131296316;
			
			// aapt resource value: 0x7f09007d
			public const int image = 2131296381;
			
			// aapt resource value: 0x7f090118
			public const int info = 2131296536;
			
			// aapt resource value: 0x7f090059
			public const int invisible = 2131296345;
			
			// aapt resource value: 0x7f090068
			public const int italic = 2131296360;
			
			// aapt resource value: 0x7f090000
			public const int item_touch_helper_previous_elevation = 2131296256;
			
			// aapt resource value: 0x7f0900e5
			public const int largeLabel = 2131296485;
			
			// aapt resource value: 0x7f09004b
			public const int left = 2131296331;
			
			// aapt resource value: 0x7f090017
			public const int line1 = 2131296279;
			
			// aapt resource value: 0x7f090018
			public const int line3 = 2131296280;
			
			// aapt resource value: 0x7f090075
			public const int linear = 2131296373;
			
			// aapt resource value: 0x7f090076
			public const int linearOutSlowIn = 2131296374;
			
			// aapt resource value: 0x7f09001f
			public const int listMode = 2131296287;
			
			// aapt resource value: 0x7f09007f
			public const int list_item = 2131296383;
			
			// aapt resource value: 0x7f090101
			public const int mainActivityLayout = 2131296513;
			
			// aapt resource value: 0x7f090104
			public const int mainRightFrameLayout = 2131296516;
			
			// aapt resource value: 0x7f0900c5
			public const int mainpanel = 2131296453;
			
			// aapt resource value: 0x7f090130
			public const int masked = 2131296560;
			
			// aapt resource value: 0x7f090111
			public const int media_actions = 2131296529;
			
			// aapt resource value: 0x7f090139
			public const int menu_AddFavorite = 2131296569;
			
			// aapt resource value: 0x7f09013c
			public const int menu_Delete = 2131296572;
			
			// aapt resource value: 0x7f09013b
			public const int menu_Edit = 2131296571;
			
			// aapt resource value: 0x7f09013a
			public const int menu_RemoveFavorite = 2131296570;
			
			// aapt resource value: 0x7f090138
			public const int menu_close = 2131296568;
			
			// aapt resource value: 0x7f09013d
			public const int menu_login = 2131296573;
			
			// aapt resource value: 0x7f09013e
			public const int menu_save = 2131296574;
			
			// aapt resource value: 0x7f09013f
			public const int menu_search = 2131296575;
			
			// aapt resource value: 0x7f090123
			public const int message = 2131296547;
			
			// aapt resource value: 0x7f090033
			public const int middle = 2131296307;
			
			// aapt resource value: 0x7f090055
			public const int mini = 2131296341;
			
			// aapt resource value: 0x7f09002a
			public const int multiply = 2131296298;
			
			// aapt resource value: 0x7f0900bd
			public const int my_root = 2131296445;
			
			// aapt resource value: 0x7f090107
			public const int navMenuIcon = 2131296519;
			
			// aapt resource value: 0x7f090108
			public const int navMenuLabel = 2131296520;
			
			// aapt resource value: 0x7f0900ec
			public const int navigation_header_container = 2131296492;
			
			// aapt resource value: 0x7f09003d
			public const int never = 2131296317;
			
			// aapt resource value: 0x7f090024
			public const int none = 2131296292;
			
			// aapt resource value: 0x7f090020
			public const int normal = 2131296288;
			
			// aapt resource value: 0x7f09011a
			public const int notification_background = 2131296538;
			
			// aapt resource value: 0x7f090114
			public const int notification_main_column = 2131296532;
			
			// aapt resource value: 0x7f090113
			public const int notification_main_column_container = 2131296531;
			
			// aapt resource value: 0x7f09011e
			public const int notifylist = 2131296542;
			
			// aapt resource value: 0x7f090077
			public const int overshoot = 2131296375;
			
			// aapt resource value: 0x7f09005e
			public const int packed = 2131296350;
			
			// aapt resource value: 0x7f0900d4
			public const int panelslist = 2131296468;
			
			// aapt resource value: 0x7f09004e
			public const int parallax = 2131296334;
			
			// aapt resource value: 0x7f09005a
			public const int parent = 2131296346;
			
			// aapt resource value: 0x7f090083
			public const int parentPanel = 2131296387;
			
			// aapt resource value: 0x7f09000b
			public const int parent_matrix = 2131296267;
			
			// aapt resource value: 0x7f09005b
			public const int percent = 2131296347;
			
			// aapt resource value: 0x7f09004f
			public const int pin = 2131296335;
			
			// aapt resource value: 0x7f090006
			public const int progress_circular = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int progress_horizontal = 2131296263;
			
			// aapt resource value: 0x7f0900cc
			public const int propdescription = 2131296460;
			
			// aapt resource value: 0x7f0900ca
			public const int propertieslist = 2131296458;
			
			// aapt resource value: 0x7f0900d2
			public const int propertylist = 2131296466;
			
			// aapt resource value: 0x7f090093
			public const int radio = 2131296403;
			
			// aapt resource value: 0x7f09004c
			public const int right = 2131296332;
			
			// aapt resource value: 0x7f090119
			public const int right_icon = 2131296537;
			
			// aapt resource value: 0x7f090115
			public const int right_side = 2131296533;
			
			// aapt resource value: 0x7f09000c
			public const int save_image_matrix = 2131296268;
			
			// aapt resource value: 0x7f09000d
			public const int save_non_transition_alpha = 2131296269;
			
			// aapt resource value: 0x7f09000e
			public const int save_scale_type = 2131296270;
			
			// aapt resource value: 0x7f09002b
			public const int screen = 2131296299;
			
			// aapt resource value: 0x7f090044
			public const int scroll = 2131296324;
			
			// aapt resource value: 0x7f090089
			public const int scrollIndicatorDown = 2131296393;
			
			// aapt resource value: 0x7f090085
			public const int scrollIndicatorUp = 2131296389;
			
			// aapt resource value: 0x7f090086
			public const int scrollView = 2131296390;
			
			// aapt resource value: 0x7f090057
			public const int scrollable = 2131296343;
			
			// aapt resource value: 0x7f0900c6
			public const int scrollpanel = 2131296454;
			
			// aapt resource value: 0x7f0900cb
			public const int scrollproperty = 2131296459;
			
			// aapt resource value: 0x7f09009e
			public const int search_badge = 2131296414;
			
			// aapt resource value: 0x7f09009d
			public const int search_bar = 2131296413;
			
			// aapt resource value: 0x7f09009f
			public const int search_button = 2131296415;
			
			// aapt resource value: 0x7f0900a4
			public const int search_close_btn = 2131296420;
			
			// aapt resource value: 0x7f0900a0
			public const int search_edit_frame = 2131296416;
			
			// aapt resource value: 0x7f0900a6
			public const int search_go_btn = 2131296422;
			
			// aapt resource value: 0x7f0900a1
			public const int search_mag_icon = 2131296417;
			
			// aapt resource value: 0x7f0900a2
			public const int search_plate = 2131296418;
			
			// aapt resource value: 0x7f0900a3
			public const int search_src_text = 2131296419;
			
			// aapt resource value: 0x7f0900a7
			public const int search_voice_btn = 2131296423;
			
			// aapt resource value: 0x7f0900cd
			public const int searchmode = 2131296461;
			
			// aapt resource value: 0x7f0900a8
			public const int select_dialog_listview = 2131296424;
			
			// aapt resource value: 0x7f090092
			public const int shortcut = 2131296402;
			
			// aapt resource value: 0x7f090025
			public const int showCustom = 2131296293;
			
			// aapt resource value: 0x7f090026
			public const int showHome = 2131296294;
			
			// aapt resource value: 0x7f090027
			public const int showTitle = 2131296295;
			
			// aapt resource value: 0x7f0900e4
			public const int smallLabel = 2131296484;
			
			// aapt resource value: 0x7f0900eb
			public const int snackbar_action = 2131296491;
			
			// aapt resource value: 0x7f0900ea
			public const int snackbar_text = 2131296490;
			
			// aapt resource value: 0x7f090045
			public const int snap = 2131296325;
			
			// aapt resource value: 0x7f090082
			public const int spacer = 2131296386;
			
			// aapt resource value: 0x7f090008
			public const int split_action_bar = 2131296264;
			
			// aapt resource value: 0x7f09005c
			public const int spread = 2131296348;
			
			// aapt resource value: 0x7f09005f
			public const int spread_inside = 2131296351;
			
			// aapt resource value: 0x7f09002c
			public const int src_atop = 2131296300;
			
			// aapt resource value: 0x7f09002d
			public const int src_in = 2131296301;
			
			// aapt resource value: 0x7f09002e
			public const int src_over = 2131296302;
			
			// aapt resource value: 0x7f090064
			public const int standard = 2131296356;
			
			// aapt resource value: 0x7f09004d
			public const int start = 2131296333;
			
			// aapt resource value: 0x7f090110
			public const int status_bar_latest_event_content = 2131296528;
			
			// aapt resource value: 0x7f090094
			public const int submenuarrow = 2131296404;
			
			// aapt resource value: 0x7f0900a5
			public const int submit_area = 2131296421;
			
			// aapt resource value: 0x7f0900c0
			public const int swipeitem = 2131296448;
			
			// aapt resource value: 0x7f0900c1
			public const int swipemenu = 2131296449;
			
			// aapt resource value: 0x7f0900fb
			public const int switch_debug = 2131296507;
			
			// aapt resource value: 0x7f090021
			public const int tabMode = 2131296289;
			
			// aapt resource value: 0x7f0900f8
			public const int tabs = 2131296504;
			
			// aapt resource value: 0x7f090019
			public const int tag_transition_group = 2131296281;
			
			// aapt resource value: 0x7f09001a
			public const int text = 2131296282;
			
			// aapt resource value: 0x7f09001b
			public const int text2 = 2131296283;
			
			// aapt resource value: 0x7f090088
			public const int textSpacerNoButtons = 2131296392;
			
			// aapt resource value: 0x7f090087
			public const int textSpacerNoTitle = 2131296391;
			
			// aapt resource value: 0x7f0900d3
			public const int textView1 = 2131296467;
			
			// aapt resource value: 0x7f0900f1
			public const int text_input_password_toggle = 2131296497;
			
			// aapt resource value: 0x7f090014
			public const int textinput_counter = 2131296276;
			
			// aapt resource value: 0x7f090015
			public const int textinput_error = 2131296277;
			
			// aapt resource value: 0x7f090127
			public const int textlogo = 2131296551;
			
			// aapt resource value: 0x7f090116
			public const int time = 2131296534;
			
			// aapt resource value: 0x7f09001c
			public const int title = 2131296284;
			
			// aapt resource value: 0x7f09008f
			public const int titleDividerNoCustom = 2131296399;
			
			// aapt resource value: 0x7f09008d
			public const int title_template = 2131296397;
			
			// aapt resource value: 0x7f090122
			public const int toolbar = 2131296546;
			
			// aapt resource value: 0x7f0900b5
			public const int toolbarChat = 2131296437;
			
			// aapt resource value: 0x7f0900ae
			public const int toolbarGallery = 2131296430;
			
			// aapt resource value: 0x7f0900f6
			public const int toolbar_filter = 2131296502;
			
			// aapt resource value: 0x7f090040
			public const int top = 2131296320;
			
			// aapt resource value: 0x7f09008c
			public const int topPanel = 2131296396;
			
			// aapt resource value: 0x7f0900e8
			public const int touch_outside = 2131296488;
			
			// aapt resource value: 0x7f09000f
			public const int transition_current_scene = 2131296271;
			
			// aapt resource value: 0x7f090010
			public const int transition_layout_save = 2131296272;
			
			// aapt resource value: 0x7f090011
			public const int transition_position = 2131296273;
			
			// aapt resource value: 0x7f090012
			public const int transition_scene_layoutid_cache = 2131296274;
			
			// aapt resource value: 0x7f090013
			public const int transition_transform = 2131296275;
			
			// aapt resource value: 0x7f09002f
			public const int uniform = 2131296303;
			
			// aapt resource value: 0x7f090009
			public const int up = 2131296265;
			
			// aapt resource value: 0x7f090028
			public const int useLogo = 2131296296;
			
			// aapt resource value: 0x7f0900c9
			public const int usergroups = 2131296457;
			
			// aapt resource value: 0x7f0900c8
			public const int users = 2131296456;
			
			// aapt resource value: 0x7f090121
			public const int version = 2131296545;
			
			// aapt resource value: 0x7f09006c
			public const int vertical = 2131296364;
			
			// aapt resource value: 0x7f090124
			public const int syvatecActivityLayout = 2131296548;
			
			// aapt resource value: 0x7f090128
			public const int syvatecChatFrameLayout = 2131296552;
			
			// aapt resource value: 0x7f090126
			public const int syvatecFrameLayout = 2131296550;
			
			// aapt resource value: 0x7f090125
			public const int syvatecLeftFrameLayout = 2131296549;
			
			// aapt resource value: 0x7f09012b
			public const int syvatecRightFrameLayout = 2131296555;
			
			// aapt resource value: 0x7f090016
			public const int view_offset_helper = 2131296278;
			
			// aapt resource value: 0x7f09012f
			public const int visible = 2131296559;
			
			// aapt resource value: 0x7f09003e
			public const int withText = 2131296318;
			
			// aapt resource value: 0x7f09005d
			public const int wrap = 2131296349;
			
			// aapt resource value: 0x7f090030
			public const int wrap_content = 2131296304;
			
			public const int AdaptDrawerMenu = 0x7f090140;
			public const int Closeclipart = 0x7f090141;
			public const int Closeclipart1 = 0x7f090142;
			public const int Closeclipart2 = 0x7f090143;
			public const int Layout = 0x7f090144;
			public const int Menu = 0x7f090145;
			public const int action_login = 0x7f090146;
			public const int action_save = 0x7f090147;
			public const int action_search = 0x7f090148;
			public const int app_avatar = 0x7f090149;
			public const int app_badge = 0x7f09014a;
			public const int app_busy = 0x7f09014b;
			public const int app_connection = 0x7f09014c;
			public const int app_exit = 0x7f09014d;
			public const int app_info = 0x7f09014e;
			public const int app_list = 0x7f09014f;
			public const int app_user = 0x7f090150;
			public const int application_description = 0x7f090151;
			public const int application_icon = 0x7f090152;
			public const int application_title = 0x7f090153;
			public const int backview = 0x7f090154;
			public const int boardRoot = 0x7f090155;
			public const int board_description = 0x7f090156;
			public const int board_message = 0x7f090157;
			public const int board_spinner = 0x7f090158;
			public const int breadcrumbView1 = 0x7f090159;
			public const int chat_bubble = 0x7f09015a;
			public const int chat_creator = 0x7f09015b;
			public const int chat_document = 0x7f09015c;
			public const int chat_text = 0x7f09015d;
			public const int chat_time = 0x7f09015e;
			public const int chatpicture = 0x7f09015f;
			public const int conn_host = 0x7f090160;
			public const int conn_name = 0x7f090161;
			public const int conn_remember = 0x7f090162;
			public const int conn_secure = 0x7f090163;
			public const int conn_user = 0x7f090164;
			public const int content_frame = 0x7f090165;
			public const int cs_busy = 0x7f090166;
			public const int cs_close = 0x7f090167;
			public const int cs_custom_filter = 0x7f090168;
			public const int cs_custom_filter_switch = 0x7f090169;
			public const int cs_description = 0x7f09016a;
			public const int cs_group = 0x7f09016b;
			public const int cs_item_text = 0x7f09016c;
			public const int cs_list = 0x7f09016d;
			public const int cs_properties = 0x7f09016e;
			public const int cs_search_mode = 0x7f09016f;
			public const int cs_title = 0x7f090170;
			public const int cs_user = 0x7f090171;
			public const int csp_back = 0x7f090172;
			public const int csp_busy = 0x7f090173;
			public const int csp_close = 0x7f090174;
			public const int csp_save = 0x7f090175;
			public const int csp_title = 0x7f090176;
			public const int debug_offset = 0x7f090177;
			public const int debug_value = 0x7f090178;
			public const int devbottomnavigation = 0x7f090179;
			public const int devlist = 0x7f09017a;
			public const int devlistlayout = 0x7f09017b;
			public const int drawer_layout = 0x7f09017c;
			public const int drawer_menu_layout = 0x7f09017d;
			public const int dynamic_breadcrumb = 0x7f09017e;
			public const int dynamic_breadcrumb_scroll = 0x7f09017f;
			public const int dynamic_content = 0x7f090180;
			public const int dynamic_frame = 0x7f090181;
			public const int dynamic_root = 0x7f090182;
			public const int fragment_content = 0x7f090183;
			public const int fragment_frame = 0x7f090184;
			public const int frontview = 0x7f090185;
			public const int function_title = 0x7f090186;
			public const int galleryLayout = 0x7f090187;
			public const int gallery_image = 0x7f090188;
			public const int history_back = 0x7f090189;
			public const int history_close = 0x7f09018a;
			public const int history_icon = 0x7f09018b;
			public const int history_list = 0x7f09018c;
			public const int history_range = 0x7f09018d;
			public const int history_range_bottom = 0x7f09018e;
			public const int history_range_bottom_to = 0x7f09018f;
			public const int history_range_to = 0x7f090190;
			public const int history_show = 0x7f090191;
			public const int history_text = 0x7f090192;
			public const int history_user = 0x7f090193;
			public const int history_when = 0x7f090194;
			public const int idNotifyMessageList = 0x7f090195;
			public const int image_gallery_grid = 0x7f090196;
			public const int layout_board = 0x7f090197;
			public const int layout_board_border = 0x7f090198;
			public const int layout_board_internalBorder = 0x7f090199;
			public const int layout_board_listView = 0x7f09019a;
			public const int layout_chat = 0x7f09019b;
			public const int layout_chat_attachment = 0x7f09019c;
			public const int layout_chat_camera = 0x7f09019d;
			public const int layout_chat_gallery = 0x7f09019e;
			public const int layout_chat_listView = 0x7f09019f;
			public const int layout_chat_message_text = 0x7f0901a0;
			public const int layout_chat_send = 0x7f0901a1;
			public const int left_drawer = 0x7f0901a2;
			public const int list = 0x7f0901a3;
			public const int listLayout = 0x7f0901a4;
			public const int list_chat = 0x7f0901a5;
			public const int login_busy = 0x7f0901a6;
			public const int login_button = 0x7f0901a7;
			public const int login_host = 0x7f0901a8;
			public const int login_name = 0x7f0901a9;
			public const int login_password = 0x7f0901aa;
			public const int login_user = 0x7f0901ab;
			public const int menu_drawer = 0x7f0901ac;
			public const int menu_filter = 0x7f0901ad;
			public const int nav_icon = 0x7f0901ae;
			public const int nav_label = 0x7f0901af;
			public const int notify_cancel = 0x7f0901b0;
			public const int notify_date = 0x7f0901b1;
			public const int notify_erase = 0x7f0901b2;
			public const int notify_text = 0x7f0901b3;
			public const int notify_title = 0x7f0901b4;
			public const int panel_item_name = 0x7f0901b5;
			public const int panel_item_text = 0x7f0901b6;
			public const int panel_list = 0x7f0901b7;
			public const int play_busy = 0x7f0901b8;
			public const int play_host = 0x7f0901b9;
			public const int play_password = 0x7f0901ba;
			public const int play_secure = 0x7f0901bb;
			public const int play_user = 0x7f0901bc;
			public const int prop_icon = 0x7f0901bd;
			public const int prop_label = 0x7f0901be;
			public const int prop_list = 0x7f0901bf;
			public const int prop_selected = 0x7f0901c0;
			public const int pt_advanced = 0x7f0901c1;
			public const int pt_default = 0x7f0901c2;
			public const int pt_description = 0x7f0901c3;
			public const int pt_filter = 0x7f0901c4;
			public const int pt_mandatory = 0x7f0901c5;
			public const int pt_name = 0x7f0901c6;
			public const int pt_name2 = 0x7f0901c7;
			public const int pt_properties = 0x7f0901c8;
			public const int pt_text = 0x7f0901c9;
			public const int pt_text2 = 0x7f0901ca;
			public const int pt_visible = 0x7f0901cb;
			public const int recent_delete = 0x7f0901cc;
			public const int recent_edit = 0x7f0901cd;
			public const int recent_host = 0x7f0901ce;
			public const int recent_name = 0x7f0901cf;
			public const int recent_user = 0x7f0901d0;
			public const int right_drawer = 0x7f0901d1;
			public const int scrollView1 = 0x7f0901d2;
			public const int settings_debug = 0x7f0901d3;
			public const int settings_disable_board = 0x7f0901d4;
			public const int settings_email = 0x7f0901d5;
			public const int spinner = 0x7f0901d6;
			public const int svPanel = 0x7f0901d7;
			public const int svProperty = 0x7f0901d8;
			public const int swipe_delete = 0x7f0901d9;
			public const int syvatec_busy = 0x7f0901da;
			public const int tablayout = 0x7f0901db;
			public const int textArrow = 0x7f0901dc;
			public const int textName = 0x7f0901dd;
			public const int textType = 0x7f0901de;
			public const int textValue = 0x7f0901df;
			public const int toolbar_chat = 0x7f0901e0;
			public const int web = 0x7f0901e1;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Integer {
			
			// aapt resource value: 0x7f0e0000
			public const int abc_config_activityDefaultDur = 2131623936;
			
			// aapt resource value: 0x7f0e0001
			public const int abc_config_activityShortDur = 2131623937;
			
			// aapt resource value: 0x7f0e0005
			public const int app_bar_elevation_anim_duration = 2131623941;
			
			// aapt resource value: 0x7f0e0006
			public const int bottom_sheet_slide_duration = 2131623942;
			
			// aapt resource value: 0x7f0e0002
			public const int cancel_button_image_alpha = 2131623938;
			
			// aapt resource value: 0x7f0e0003
			public const int config_tooltipAnimTime = 2131623939;
			
			// aapt resource value: 0x7f0e0004
			public const int design_snackbar_text_max_lines = 2131623940;
			
			// aapt resource value: 0x7f0e0007
			public const int hide_password_duration = 2131623943;
			
			// aapt resource value: 0x7f0e0008
			public const int show_password_duration = 2131623944;
			
			// aapt resource value: 0x7f0e0009
			public const int status_bar_notification_info_maxnum = 2131623945;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public class Interpolator {
			
			// aapt resource value: 0x7f0f0000
			public const int msf_interpolator = 2131689472;
			
			static Interpolator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
		
		public class Layout {
			
			// aapt resource value: 0x7f040000
			public const int abc_action_bar_title_item = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int abc_action_bar_up_container = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int abc_action_menu_item_layout = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int abc_action_menu_layout = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int abc_action_mode_bar = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int abc_action_mode_close_item_material = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int abc_activity_chooser_view = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int abc_activity_chooser_view_list_item = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int abc_alert_dialog_button_bar_material = 2130968584;
			
			// aapt resource value: 0x7f040009
			public const int abc_alert_dialog_material = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int abc_alert_dialog_title_material = 2130968586;
			
			// aapt resource value: 0x7f04000b
			public const int abc_dialog_title_material = 2130968587;
			
			// aapt resource value: 0x7f04000c
			public const int abc_expanded_menu_layout = 2130968588;
			
			// aapt resource value: 0x7f04000d
			public const int abc_list_menu_item_checkbox = 2130968589;
			
			// aapt resource value: 0x7f04000e
			public const int abc_list_menu_item_icon = 2130968590;
			
			// aapt resource value: 0x7f04000f
			public const int abc_list_menu_item_layout = 2130968591;
			
			// aapt resource value: 0x7f040010
			public const int abc_list_menu_item_radio = 2130968592;
			
			// aapt resource value: 0x7f040011
			public const int abc_popup_menu_header_item_layout = 2130968593;
			
			// aapt resource value: 0x7f040012
			public const int abc_popup_menu_item_layout = 2130968594;
			
			// aapt resource value: 0x7f040013
			public const int abc_screen_content_include = 2130968595;
			
			// aapt resource value: 0x7f040014
			public const int abc_screen_simple = 2130968596;
			
			// aapt resource value: 0x7f040015
			public const int abc_screen_simple_overlay_action_mode = 2130968597;
			
			// aapt resource value: 0x7f040016
			public const int abc_screen_toolbar = 2130968598;
			
			// aapt resource value: 0x7f040017
			public const int abc_search_dropdown_item_icons_2line = 2130968599;
			
			// aapt resource value: 0x7f040018
			public const int abc_search_view = 2130968600;
			
			// aapt resource value: 0x7f040019
			public const int abc_select_dialog_material = 2130968601;
			
			// aapt resource value: 0x7f04001a
			public const int AddView = 2130968602;
			
			// aapt resource value: 0x7f04001b
			public const int appbar_filter_list = 2130968603;
			
			// aapt resource value: 0x7f04001c
			public const int appbar_filter_title = 2130968604;
			
			// aapt resource value: 0x7f04001d
			public const int ApplicationView = 2130968605;
			
			// aapt resource value: 0x7f04001e
			public const int AttachmentItem = 2130968606;
			
			// aapt resource value: 0x7f04001f
			public const int BoardGalleryView = 2130968607;
			
			// aapt resource value: 0x7f040020
			public const int BoardItem = 2130968608;
			
			// aapt resource value: 0x7f040021
			public const int BoardItem_Group = 2130968609;
			
			// aapt resource value: 0x7f040022
			public const int BoardView = 2130968610;
			
			// aapt resource value: 0x7f040023
			public const int Chat_Document = 2130968611;
			
			// aapt resource value: 0x7f040024
			public const int Chat_Message = 2130968612;
			
			// aapt resource value: 0x7f040025
			public const int Chat_MyDocument = 2130968613;
			
			// aapt resource value: 0x7f040026
			public const int Chat_MyMessage = 2130968614;
			
			// aapt resource value: 0x7f040027
			public const int Chat_MyPicture = 2130968615;
			
			// aapt resource value: 0x7f040028
			public const int Chat_Picture = 2130968616;
			
			// aapt resource value: 0x7f040029
			public const int ConnectionView = 2130968617;
			
			// aapt resource value: 0x7f04002a
			public const int customsearchpanelcelllayout = 2130968618;
			
			// aapt resource value: 0x7f04002b
			public const int CustomSearchPanelDialogLayout = 2130968619;
			
			// aapt resource value: 0x7f04002c
			public const int CustomSearchPanelsDialogLayout = 2130968620;
			
			// aapt resource value: 0x7f04002d
			public const int DebugItem = 2130968621;
			
			// aapt resource value: 0x7f04002e
			public const int DebugView = 2130968622;
			
			// aapt resource value: 0x7f04002f
			public const int design_bottom_navigation_item = 2130968623;
			
			// aapt resource value: 0x7f040030
			public const int design_bottom_sheet_dialog = 2130968624;
			
			// aapt resource value: 0x7f040031
			public const int design_layout_snackbar = 2130968625;
			
			// aapt resource value: 0x7f040032
			public const int design_layout_snackbar_include = 2130968626;
			
			// aapt resource value: 0x7f040033
			public const int design_layout_tab_icon = 2130968627;
			
			// aapt resource value: 0x7f040034
			public const int design_layout_tab_text = 2130968628;
			
			// aapt resource value: 0x7f040035
			public const int design_menu_item_action_area = 2130968629;
			
			// aapt resource value: 0x7f040036
			public const int design_navigation_item = 2130968630;
			
			// aapt resource value: 0x7f040037
			public const int design_navigation_item_header = 2130968631;
			
			// aapt resource value: 0x7f040038
			public const int design_navigation_item_separator = 2130968632;
			
			// aapt resource value: 0x7f040039
			public const int design_navigation_item_subheader = 2130968633;
			
			// aapt resource value: 0x7f04003a
			public const int design_navigation_menu = 2130968634;
			
			// aapt resource value: 0x7f04003b
			public const int design_navigation_menu_item = 2130968635;
			
			// aapt resource value: 0x7f04003c
			public const int design_text_input_password_icon = 2130968636;
			
			// aapt resource value: 0x7f04003d
			public const int DevRow = 2130968637;
			
			// aapt resource value: 0x7f04003e
			public const int dim_overlay = 2130968638;
			
			// aapt resource value: 0x7f04003f
			public const int FilterToolbar = 2130968639;
			
			// aapt resource value: 0x7f040040
			public const int FunctionView = 2130968640;
			
			// aapt resource value: 0x7f040041
			public const int historycelllayout = 2130968641;
			
			// aapt resource value: 0x7f040042
			public const int HistoryDialogLayout = 2130968642;
			
			// aapt resource value: 0x7f040043
			public const int LoginView = 2130968643;
			
			// aapt resource value: 0x7f040044
			public const int Main = 2130968644;
			
			// aapt resource value: 0x7f040045
			public const int MessageItem = 2130968645;
			
			// aapt resource value: 0x7f040046
			public const int MessageItem_Document = 2130968646;
			
			// aapt resource value: 0x7f040047
			public const int MessageItem_Group = 2130968647;
			
			// aapt resource value: 0x7f040048
			public const int MessageItem_Picture = 2130968648;
			
			// aapt resource value: 0x7f040049
			public const int MessageItemComp = 2130968649;
			
			// aapt resource value: 0x7f04004a
			public const int MessageItemComp_Document = 2130968650;
			
			// aapt resource value: 0x7f04004b
			public const int MessageItemComp_Picture = 2130968651;
			
			// aapt resource value: 0x7f04004c
			public const int MessageItemNext = 2130968652;
			
			// aapt resource value: 0x7f04004d
			public const int MessageItemNext_Document = 2130968653;
			
			// aapt resource value: 0x7f04004e
			public const int MessageItemNext_Picture = 2130968654;
			
			// aapt resource value: 0x7f04004f
			public const int MessageItemNextComp = 2130968655;
			
			// aapt resource value: 0x7f040050
			public const int MessageItemNextComp_Document = 2130968656;
			
			// aapt resource value: 0x7f040051
			public const int MessageItemNextComp_Picture = 2130968657;
			
			// aapt resource value: 0x7f040052
			public const int MessageView = 2130968658;
			
			// aapt resource value: 0x7f040053
			public const int MyMessageItem = 2130968659;
			
			// aapt resource value: 0x7f040054
			public const int MyMessageItem_Document = 2130968660;
			
			// aapt resource value: 0x7f040055
			public const int MyMessageItem_Picture = 2130968661;
			
			// aapt resource value: 0x7f040056
			public const int MyMessageItemComp = 2130968662;
			
			// aapt resource value: 0x7f040057
			public const int MyMessageItemComp_Document = 2130968663;
			
			// aapt resource value: 0x7f040058
			public const int MyMessageItemComp_Picture = 2130968664;
			
			// aapt resource value: 0x7f040059
			public const int MyMessageItemNext = 2130968665;
			
			// aapt resource value: 0x7f04005a
			public const int MyMessageItemNext_Document = 2130968666;
			
			// aapt resource value: 0x7f04005b
			public const int MyMessageItemNext_Picture = 2130968667;
			
			// aapt resource value: 0x7f04005c
			public const int MyMessageItemNextComp = 2130968668;
			
			// aapt resource value: 0x7f04005d
			public const int MyMessageItemNextComp_Document = 2130968669;
			
			// aapt resource value: 0x7f04005e
			public const int MyMessageItemNextComp_Picture = 2130968670;
			
			// aapt resource value: 0x7f04005f
			public const int NavApplicationItem = 2130968671;
			
			// aapt resource value: 0x7f040060
			public const int NavFunctionItem = 2130968672;
			
			// aapt resource value: 0x7f040061
			public const int NavigationView = 2130968673;
			
			// aapt resource value: 0x7f040062
			public const int NavMenuItem = 2130968674;
			
			// aapt resource value: 0x7f040063
			public const int notification_action = 2130968675;
			
			// aapt resource value: 0x7f040064
			public const int notification_action_tombstone = 2130968676;
			
			// aapt resource value: 0x7f040065
			public const int notification_media_action = 2130968677;
			
			// aapt resource value: 0x7f040066
			public const int notification_media_cancel_action = 2130968678;
			
			// aapt resource value: 0x7f040067
			public const int notification_template_big_media = 2130968679;
			
			// aapt resource value: 0x7f040068
			public const int notification_template_big_media_custom = 2130968680;
			
			// aapt resource value: 0x7f040069
			public const int notification_template_big_media_narrow = 2130968681;
			
			// aapt resource value: 0x7f04006a
			public const int notification_template_big_media_narrow_custom = 2130968682;
			
			// aapt resource value: 0x7f04006b
			public const int notification_template_custom_big = 2130968683;
			
			// aapt resource value: 0x7f04006c
			public const int notification_template_icon_group = 2130968684;
			
			// aapt resource value: 0x7f04006d
			public const int notification_template_lines_media = 2130968685;
			
			// aapt resource value: 0x7f04006e
			public const int notification_template_media = 2130968686;
			
			// aapt resource value: 0x7f04006f
			public const int notification_template_media_custom = 2130968687;
			
			// aapt resource value: 0x7f040070
			public const int notification_template_part_chronometer = 2130968688;
			
			// aapt resource value: 0x7f040071
			public const int notification_template_part_time = 2130968689;
			
			// aapt resource value: 0x7f040072
			public const int notifymessage = 2130968690;
			
			// aapt resource value: 0x7f040073
			public const int NotifyMessageDialogLayout = 2130968691;
			
			// aapt resource value: 0x7f040074
			public const int PlayView = 2130968692;
			
			// aapt resource value: 0x7f040075
			public const int propertycelllayout = 2130968693;
			
			// aapt resource value: 0x7f040076
			public const int RecentItem = 2130968694;
			
			// aapt resource value: 0x7f040077
			public const int RecentItem_Group = 2130968695;
			
			// aapt resource value: 0x7f040078
			public const int RecentView = 2130968696;
			
			// aapt resource value: 0x7f040079
			public const int RunningItem = 2130968697;
			
			// aapt resource value: 0x7f04007a
			public const int searchpanelcelllayout = 2130968698;
			
			// aapt resource value: 0x7f04007b
			public const int select_dialog_item_material = 2130968699;
			
			// aapt resource value: 0x7f04007c
			public const int select_dialog_multichoice_material = 2130968700;
			
			// aapt resource value: 0x7f04007d
			public const int select_dialog_singlechoice_material = 2130968701;
			
			// aapt resource value: 0x7f04007e
			public const int SettingsView = 2130968702;
			
			// aapt resource value: 0x7f04007f
			public const int Splash = 2130968703;
			
			// aapt resource value: 0x7f040080
			public const int support_simple_spinner_dropdown_item = 2130968704;
			
			// aapt resource value: 0x7f040081
			public const int Toolbar = 2130968705;
			
			// aapt resource value: 0x7f040082
			public const int tooltip = 2130968706;
			
			// aapt resource value: 0x7f040083
			public const int Syvatec = 2130968707;
			
			// aapt resource value: 0x7f040084
			public const int SyvatecView = 2130968708;
			
			// aapt resource value: 0x7f040085
			public const int WebMessageDialog = 2130968709;
			
			public const int ActivityFormConnection = 0x7f040086;
			public const int ActivityLogin = 0x7f040087;
			public const int ActivityPlayView = 0x7f040088;
			public const int BoardGalleryFragment = 0x7f040089;
			public const int FunctionFragment = 0x7f04008a;
			public const int RecentFragment = 0x7f04008b;
			public const int SettingsFragment = 0x7f04008c;
			public const int SplashScreen = 0x7f04008d;
			public const int activity_main = 0x7f04008e;
			public const int activity_syvatec = 0x7f04008f;
			public const int application_item = 0x7f040090;
			public const int board_iplist_item_grouped = 0x7f040091;
			public const int board_iplist_item_header = 0x7f040092;
			public const int chat_date = 0x7f040093;
			public const int chat_line_compact_mine = 0x7f040094;
			public const int chat_line_compact_mine_document = 0x7f040095;
			public const int chat_line_compact_mine_first = 0x7f040096;
			public const int chat_line_compact_mine_first_document = 0x7f040097;
			public const int chat_line_compact_mine_first_picture = 0x7f040098;
			public const int chat_line_compact_mine_picture = 0x7f040099;
			public const int chat_line_compact_yours = 0x7f04009a;
			public const int chat_line_compact_yours_document = 0x7f04009b;
			public const int chat_line_compact_yours_first = 0x7f04009c;
			public const int chat_line_compact_yours_first_document = 0x7f04009d;
			public const int chat_line_compact_yours_first_picture = 0x7f04009e;
			public const int chat_line_compact_yours_picture = 0x7f04009f;
			public const int chat_line_mine = 0x7f0400a0;
			public const int chat_line_mine_document = 0x7f0400a1;
			public const int chat_line_mine_first = 0x7f0400a2;
			public const int chat_line_mine_first_document = 0x7f0400a3;
			public const int chat_line_mine_first_picture = 0x7f0400a4;
			public const int chat_line_mine_picture = 0x7f0400a5;
			public const int chat_line_yours = 0x7f0400a6;
			public const int chat_line_yours_document = 0x7f0400a7;
			public const int chat_line_yours_first = 0x7f0400a8;
			public const int chat_line_yours_first_document = 0x7f0400a9;
			public const int chat_line_yours_first_picture = 0x7f0400aa;
			public const int chat_line_yours_picture = 0x7f0400ab;
			public const int custom_searchpanel_item = 0x7f0400ac;
			public const int custom_searchpanels_editview = 0x7f0400ad;
			public const int custom_searchpanels_selectview = 0x7f0400ae;
			public const int debug_line = 0x7f0400af;
			public const int dynamicobject_line = 0x7f0400b0;
			public const int fragment_board = 0x7f0400b1;
			public const int fragment_dynamic = 0x7f0400b2;
			public const int function_item = 0x7f0400b3;
			public const int gallery_item = 0x7f0400b4;
			public const int history_item = 0x7f0400b5;
			public const int historyview = 0x7f0400b6;
			public const int nav_menu_item = 0x7f0400b7;
			public const int notifymessage_item = 0x7f0400b8;
			public const int notifymessagelistview = 0x7f0400b9;
			public const int property_item = 0x7f0400ba;
			public const int recent_item = 0x7f0400bb;
			public const int recent_item_header = 0x7f0400bc;
			public const int searchpanel_property_item = 0x7f0400bd;
			public const int support_simple_spinner_dropdown_item2 = 0x7f0400be;
			public const int support_simple_spinner_dropdown_item_right = 0x7f0400bf;
			public const int template_spinner_item = 0x7f0400c0;
			public const int template_spinner_item_dropdown = 0x7f0400c1;
			public const int view_application = 0x7f0400c2;
			public const int view_webmessage = 0x7f0400c3;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Menu {
			
			// aapt resource value: 0x7f100000
			public const int bottom_debugmenu = 2131755008;
			
			// aapt resource value: 0x7f100001
			public const int bottom_devmenu = 2131755009;
			
			// aapt resource value: 0x7f100002
			public const int close = 2131755010;
			
			// aapt resource value: 0x7f100003
			public const int connection = 2131755011;
			
			// aapt resource value: 0x7f100004
			public const int login = 2131755012;
			
			// aapt resource value: 0x7f100005
			public const int save = 2131755013;
			
			// aapt resource value: 0x7f100006
			public const int search = 2131755014;
			
			public const int FormConnection = 0x7f100007;
			public const int appbar = 0x7f100008;
			public const int board_menu = 0x7f100009;
			public const int datasource_search = 0x7f10000a;
			public const int options_menu_connect = 0x7f10000b;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public class Mipmap {
			
			// aapt resource value: 0x7f030000
			public const int Icon = 2130903040;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f0c002b
			public const int CloseDrawerString = 2131492907;
			
			// aapt resource value: 0x7f0c002a
			public const int OpenDrawerString = 2131492906;
			
			// aapt resource value: 0x7f0c0000
			public const int abc_action_bar_home_description = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int abc_action_bar_up_description = 2131492865;
			
			// aapt resource value: 0x7f0c0002
			public const int abc_action_menu_overflow_description = 2131492866;
			
			// aapt resource value: 0x7f0c0003
			public const int abc_action_mode_done = 2131492867;
			
			// aapt resource value: 0x7f0c0004
			public const int abc_activity_chooser_view_see_all = 2131492868;
			
			// aapt resource value: 0x7f0c0005
			public const int abc_activitychooserview_choose_application = 2131492869;
			
			// aapt resource value: 0x7f0c0006
			public const int abc_capital_off = 2131492870;
			
			// aapt resource value: 0x7f0c0007
			public const int abc_capital_on = 2131492871;
			
			// aapt resource value: 0x7f0c0012
			public const int abc_font_family_body_1_material = 2131492882;
			
			// aapt resource value: 0x7f0c0013
			public const int abc_font_family_body_2_material = 2131492883;
			
			// aapt resource value: 0x7f0c0014
			public const int abc_font_family_button_material = 2131492884;
			
			// aapt resource value: 0x7f0c0015
			public const int abc_font_family_caption_material = 2131492885;
			
			// aapt resource value: 0x7f0c0016
			public const int abc_font_family_display_1_material = 2131492886;
			
			// aapt resource value: 0x7f0c0017
			public const int abc_font_family_display_2_material = 2131492887;
			
			// aapt resource value: 0x7f0c0018
			public const int abc_font_family_display_3_material = 2131492888;
			
			// aapt resource value: 0x7f0c0019
			public const int abc_font_family_display_4_material = 2131492889;
			
			// aapt resource value: 0x7f0c001a
			public const int abc_font_family_headline_material = 2131492890;
			
			// aapt resource value: 0x7f0c001b
			public const int abc_font_family_menu_material = 2131492891;
			
			// aapt resource value: 0x7f0c001c
			public const int abc_font_family_subhead_material = 2131492892;
			
			// aapt resource value: 0x7f0c001d
			public const int abc_font_family_title_material = 2131492893;
			
			// aapt resource value: 0x7f0c0008
			public const int abc_search_hint = 2131492872;
			
			// aapt resource value: 0x7f0c0009
			public const int abc_searchview_description_clear = 2131492873;
			
			// aapt resource value: 0x7f0c000a
			public const int abc_searchview_description_query = 2131492874;
			
			// aapt resource value: 0x7f0c000b
			public const int abc_searchview_description_search = 2131492875;
			
			// aapt resource value: 0x7f0c000c
			public const int abc_searchview_description_submit = 2131492876;
			
			// aapt resource value: 0x7f0c000d
			public const int abc_searchview_description_voice = 2131492877;
			
			// aapt resource value: 0x7f0c000e
			public const int abc_shareactionprovider_share_with = 2131492878;
			
			// aapt resource value: 0x7f0c000f
			public const int abc_shareactionprovider_share_with_application = 2131492879;
			
			// aapt resource value: 0x7f0c0010
			public const int abc_toolbar_collapse_description = 2131492880;
			
			// aapt resource value: 0x7f0c0029
			public const int app_name = 2131492905;
			
			// aapt resource value: 0x7f0c001e
			public const int appbar_scrolling_view_behavior = 2131492894;
			
			// aapt resource value: 0x7f0c001f
			public const int bottom_sheet_behavior = 2131492895;
			
			// aapt resource value: 0x7f0c0020
			public const int character_counter_pattern = 2131492896;
			
			// aapt resource value: 0x7f0c0027
			public const int fab_scroll_shrink_grow_autohide_behavior = 2131492903;
			
			// aapt resource value: 0x7f0c0033
			public const int icon_add = 2131492915;
			
			// aapt resource value: 0x7f0c0037
			public const int icon_angle_down = 2131492919;
			
			// aapt resource value: 0x7f0c0038
			public const int icon_angle_up = 2131492920;
			
			// aapt resource value: 0x7f0c004a
			public const int icon_attachment = 2131492938;
			
			// aapt resource value: 0x7f0c0041
			public const int icon_bars = 2131492929;
			
			// aapt resource value: 0x7f0c003f
			public const int icon_book = 2131492927;
			
			// aapt resource value: 0x7f0c0045
			public const int icon_camera = 2131492933;
			
			// aapt resource value: 0x7f0c0049
			public const int icon_cancel = 2131492937;
			
			// aapt resource value: 0x7f0c0035
			public const int icon_caret = 2131492917;
			
			// aapt resource value: 0x7f0c004c
			public const int icon_chat = 2131492940;
			
			// aapt resource value: 0x7f0c002c
			public const int icon_circle = 2131492908;
			
			// aapt resource value: 0x7f0c003d
			public const int icon_clear = 2131492925;
			
			// aapt resource value: 0x7f0c0047
			public const int icon_confirm = 2131492935;
			
			// aapt resource value: 0x7f0c002e
			public const int icon_connections = 2131492910;
			
			// aapt resource value: 0x7f0c0031
			public const int icon_delete = 2131492913;
			
			// aapt resource value: 0x7f0c0030
			public const int icon_edit = 2131492912;
			
			// aapt resource value: 0x7f0c003b
			public const int icon_exchange = 2131492923;
			
			// aapt resource value: 0x7f0c004e
			public const int icon_exit = 2131492942;
			
			// aapt resource value: 0x7f0c0044
			public const int icon_eye = 2131492932;
			
			// aapt resource value: 0x7f0c003c
			public const int icon_gear = 2131492924;
			
			// aapt resource value: 0x7f0c004d
			public const int icon_history = 2131492941;
			
			// aapt resource value: 0x7f0c0043
			public const int icon_minus = 2131492931;
			
			// aapt resource value: 0x7f0c0032
			public const int icon_other = 2131492914;
			
			// aapt resource value: 0x7f0c0046
			public const int icon_picture = 2131492934;
			
			// aapt resource value: 0x7f0c0042
			public const int icon_plus = 2131492930;
			
			// aapt resource value: 0x7f0c002d
			public const int icon_recent = 2131492909;
			
			// aapt resource value: 0x7f0c0034
			public const int icon_refresh = 2131492916;
			
			// aapt resource value: 0x7f0c004b
			public const int icon_removecircle = 2131492939;
			
			// aapt resource value: 0x7f0c0036
			public const int icon_right = 2131492918;
			
			// aapt resource value: 0x7f0c0048
			public const int icon_save = 2131492936;
			
			// aapt resource value: 0x7f0c0039
			public const int icon_search = 2131492921;
			
			// aapt resource value: 0x7f0c003a
			public const int icon_sliders = 2131492922;
			
			// aapt resource value: 0x7f0c002f
			public const int icon_user = 2131492911;
			
			// aapt resource value: 0x7f0c003e
			public const int icon_vellipsis = 2131492926;
			
			// aapt resource value: 0x7f0c0040
			public const int icon_warning = 2131492928;
			
			// aapt resource value: 0x7f0c0021
			public const int password_toggle_content_description = 2131492897;
			
			// aapt resource value: 0x7f0c0022
			public const int path_password_eye = 2131492898;
			
			// aapt resource value: 0x7f0c0023
			public const int path_password_eye_mask_strike_through = 2131492899;
			
			// aapt resource value: 0x7f0c0024
			public const int path_password_eye_mask_visible = 2131492900;
			
			// aapt resource value: 0x7f0c0025
			public const int path_password_strike_through = 2131492901;
			
			// aapt resource value: 0x7f0c0011
			public const int search_menu_title = 2131492881;
			
			// aapt resource value: 0x7f0c0026
			public const int status_bar_notification_info_overflow = 2131492902;
			
			// aapt resource value: 0x7f0c0028
			public const int view_scroll_translation_autohide_behavior = 2131492904;
			
			public const int drawer_open = 0x7f0c004f;
			public const int drawer_close = 0x7f0c0050;
			public const int abc_warning_outline = 0x7f0c0051;
			public const int attach_file = 0x7f0c0052;
			public const int chevron_down = 0x7f0c0053;
			public const int cmd_ellipsis_v = 0x7f0c0054;
			public const int default_dropdown_icon = 0x7f0c0055;
			public const int fa_camera = 0x7f0c0056;
			public const int fa_check_square_o = 0x7f0c0057;
			public const int fa_chevron_down_regular = 0x7f0c0058;
			public const int fa_circle = 0x7f0c0059;
			public const int fa_file_o = 0x7f0c005a;
			public const int fa_fonticon_370 = 0x7f0c005b;
			public const int fa_fonticon_374 = 0x7f0c005c;
			public const int fa_i_cursor = 0x7f0c005d;
			public const int fa_lk = 0x7f0c005e;
			public const int fa_paper_plane = 0x7f0c005f;
			public const int fa_picture_o = 0x7f0c0060;
			public const int fa_search = 0x7f0c0061;
			public const int fa_sign_out = 0x7f0c0062;
			public const int fa_square_o = 0x7f0c0063;
			public const int fa_sw = 0x7f0c0064;
			public const int fa_warning_solid = 0x7f0c0065;
			public const int font_dropdown = 0x7f0c0066;
			public const int material_design_icons_menu_down = 0x7f0c0067;
			public const int material_remove_chip = 0x7f0c0068;
			public const int md_check_circle_outline = 0x7f0c0069;
			public const int md_clear = 0x7f0c006a;
			public const int md_edit = 0x7f0c006b;
			public const int md_file_upload = 0x7f0c006c;
			public const int md_help_outline = 0x7f0c006d;
			public const int md_keyboard_arrow_right = 0x7f0c006e;
			public const int md_more_horiz = 0x7f0c006f;
			public const int md_open_in_new = 0x7f0c0070;
			public const int md_redo = 0x7f0c0071;
			public const int md_save = 0x7f0c0072;
			public const int md_undo = 0x7f0c0073;
			public const int md_warning = 0x7f0c0074;
			public const int mdi_drag_horizontal = 0x7f0c0075;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Attribute {
			public const int autofit = 0x7f0101ad;
			public const int bubbleColor = 0x7f0101ae;
			public const int el_animationType = 0x7f0101be;
			public const int el_childIndex = 0x7f0101bf;
			public const int el_defaultPosition = 0x7f0101c0;
			public const int el_duration = 0x7f0101c1;
			public const int el_expanded = 0x7f0101c2;
			public const int imageUrl = 0x7f0101b3;
			public const int imageUrlResource = 0x7f0101b4;
			public const int imageUrlRound = 0x7f0101b5;
			public const int isFirst = 0x7f0101af;
			public const int isMine = 0x7f0101b0;
			public const int isTitle = 0x7f0101b1;
			public const int labelColor = 0x7f0101a5;
			public const int llxA_maxWidth = 0x7f0101b6;
			public const int llxB_maxHeight = 0x7f0101b7;
			public const int llxC_maxWidthPerc = 0x7f0101b8;
			public const int llxD_maxHeightPerc = 0x7f0101b9;
			public const int llxE_minWidth = 0x7f0101ba;
			public const int llxF_minHeight = 0x7f0101bb;
			public const int llxG_minWidthPerc = 0x7f0101bc;
			public const int llxH_minHeightPerc = 0x7f0101bd;
			public const int maxLevels = 0x7f0101a6;
			public const int noShadow = 0x7f0101b2;
			public const int path = 0x7f0101a7;
			public const int separator = 0x7f0101a8;
			public const int spinnerStyle = 0x7f0101d7;
			public const int start = 0x7f0101a9;
			public const int textColor = 0x7f0101aa;
			public const int textSize = 0x7f0101ab;
		}
		
		public partial class Color {
			public const int accentColor = 0x7f050000;
			public const int black = 0x7f050001;
			public const int chat_mine = 0x7f050002;
			public const int colorAccent = 0x7f050003;
			public const int colorPrimary = 0x7f050004;
			public const int main_theme_color_dark = 0x7f050005;
			public const int maincolor = 0x7f050006;
			public const int material_colorPrimaryDark = 0x7f050007;
			public const int mtrl_text_btn_text_color_selector = 0x7f050008;
			public const int out_of = 0x7f050009;
			public const int primary_text_light = 0x7f05000a;
			public const int red = 0x7f05000b;
			public const int text_light_primary_disabled = 0x7f05000c;
			public const int touch_color = 0x7f05000d;
			public const int white = 0x7f05000e;
		}
		
		public partial class Dimension {
			public const int abc_action_bar_content_inset_material = 0x7f060000;
			public const int abc_action_bar_subtitle_top_margin_material = 0x7f060001;
			public const int abc_control_inset_material = 0x7f060002;
			public const int abc_list_item_padding_horizontal_material = 0x7f060003;
			public const int board_list_width = 0x7f060004;
			public const int bottomsheet_icon = 0x7f060005;
			public const int default_icon_size = 0x7f060006;
			public const int dp_16 = 0x7f060007;
			public const int dp_24 = 0x7f060008;
			public const int dp_48 = 0x7f060009;
			public const int dynamic_panel_edge_distance = 0x7f06000a;
			public const int dynamic_panel_internal_edge_distance = 0x7f06000b;
			public const int dynamic_panel_internal_padding = 0x7f06000c;
			public const int elevation_size = 0x7f06000d;
			public const int fixed_padding = 0x7f06000e;
			public const int hori_padding = 0x7f06000f;
			public const int icon_padding = 0x7f060010;
			public const int icon_sizeM = 0x7f060011;
			public const int inputFieldPadding = 0x7f060012;
			public const int material_design_spacing_medium = 0x7f060013;
			public const int material_design_spacing_xsmall = 0x7f060014;
			public const int navDrawerSize = 0x7f060015;
			public const int prefered_board_width = 0x7f060016;
			public const int prefered_navigation_width = 0x7f060017;
			public const int spinnerMinWidth = 0x7f060018;
			public const int sub_list_item_padding_vertical_material = 0x7f060019;
		}
		
		public partial class Drawable {
			public const int ClipartGeneral1 = 0x7f020000;
			public const int ClipartTranslatereverse1 = 0x7f020001;
			public const int RippleLight = 0x7f020002;
			public const int abc_spinner_textfield_background_material = 0x7f020003;
			public const int arrow = 0x7f020004;
			public const int arrow_left = 0x7f020005;
			public const int arrow_right = 0x7f020006;
			public const int baseline_add_24 = 0x7f020007;
			public const int baseline_attach_file_24 = 0x7f020008;
			public const int baseline_autorenew_24 = 0x7f020009;
			public const int baseline_file_copy_24 = 0x7f02000a;
			public const int baseline_filter_alt_24 = 0x7f02000b;
			public const int baseline_folder_24 = 0x7f02000c;
			public const int checkbox_intermediate = 0x7f02000d;
			public const int checkbox_off = 0x7f02000e;
			public const int checkbox_on = 0x7f02000f;
			public const int function_search = 0x7f020010;
			public const int panel = 0x7f020011;
			public const int plus = 0x7f020012;
			public const int preference_item_background = 0x7f020013;
			public const int sort_down = 0x7f020014;
			public const int sort_up = 0x7f020015;
		}
		
		public partial class Style {
			public const int MyTheme = 0x7f0d0000;
			public const int MyTheme_Splash = 0x7f0d0001;
		}
		
		// Arrays filled in Resource.Styleable.designer.cs; indexes into them as the views read them.
		public partial class Styleable {
			public static int[] ActionBar;
			public static int[] ActionBarLayout;
			public static int[] ActionMenuItemView;
			public static int[] ActionMode;
			public static int[] ActivityChooserView;
			public static int[] AlertDialog;
			public static int[] AppBarLayout;
			public static int[] AppBarLayoutStates;
			public static int[] AppBarLayout_Layout;
			public static int[] AppCompatImageView;
			public static int[] AppCompatSeekBar;
			public static int[] AppCompatTextHelper;
			public static int[] AppCompatTextView;
			public static int[] AppCompatTheme;
			public static int[] BottomNavigationView;
			public static int[] BottomSheetBehavior_Layout;
			public static int[] BreadcrumbView;
			public static int[] ButtonBarLayout;
			public static int[] CardView;
			public static int[] ChatMessageLayout;
			public static int[] CollapsingToolbarLayout;
			public static int[] CollapsingToolbarLayout_Layout;
			public static int[] ColorStateListItem;
			public static int[] CompoundButton;
			public static int[] ConstraintLayout_Layout;
			public static int[] ConstraintLayout_placeholder;
			public static int[] ConstraintSet;
			public static int[] CoordinatorLayout;
			public static int[] CoordinatorLayout_Layout;
			public static int[] DesignTheme;
			public static int[] DrawerArrowToggle;
			public static int[] ExpansionPanel;
			public static int[] FloatingActionButton;
			public static int[] FloatingActionButton_Behavior_Layout;
			public static int[] FontFamily;
			public static int[] FontFamilyFont;
			public static int[] ForegroundLinearLayout;
			public static int[] ImageViewEx;
			public static int[] LinearConstraintLayout;
			public static int[] LinearLayoutCompat;
			public static int[] LinearLayoutCompat_Layout;
			public static int[] LinearLayoutEx;
			public static int[] ListPopupWindow;
			public static int[] MenuGroup;
			public static int[] MenuItem;
			public static int[] MenuView;
			public static int[] MvxBinding;
			public static int[] MvxControl;
			public static int[] MvxExpandableListView;
			public static int[] MvxListView;
			public static int[] MvxRecyclerView;
			public static int[] NavigationView;
			public static int[] PopupWindow;
			public static int[] PopupWindowBackgroundState;
			public static int[] RecycleListView;
			public static int[] RecyclerView;
			public static int[] ScrimInsetsFrameLayout;
			public static int[] ScrollingViewBehavior_Layout;
			public static int[] SearchView;
			public static int[] SnackbarLayout;
			public static int[] Spinner;
			public static int[] SpinnerView;
			public static int[] SwitchCompat;
			public static int[] TabItem;
			public static int[] TabLayout;
			public static int[] TextAppearance;
			public static int[] TextAwesome;
			public static int[] TextInputLayout;
			public static int[] Toolbar;
			public static int[] View;
			public static int[] ViewBackgroundHelper;
			public static int[] ViewStubCompat;
			public const int BreadcrumbView_labelColor = 0;
			public const int BreadcrumbView_maxLevels = 1;
			public const int BreadcrumbView_path = 2;
			public const int BreadcrumbView_separator = 3;
			public const int BreadcrumbView_start = 4;
			public const int BreadcrumbView_textColor = 5;
			public const int BreadcrumbView_textSize = 6;
			public const int ChatMessageLayout_bubbleColor = 0;
			public const int ChatMessageLayout_isFirst = 1;
			public const int ChatMessageLayout_isMine = 2;
			public const int ChatMessageLayout_isTitle = 3;
			public const int ChatMessageLayout_noShadow = 4;
			public const int ExpansionPanel_el_animationType = 0;
			public const int ExpansionPanel_el_childIndex = 1;
			public const int ExpansionPanel_el_defaultPosition = 2;
			public const int ExpansionPanel_el_duration = 3;
			public const int ExpansionPanel_el_expanded = 4;
			public const int ImageViewEx_imageUrl = 0;
			public const int ImageViewEx_imageUrlResource = 1;
			public const int ImageViewEx_imageUrlRound = 2;
			public const int LinearLayoutEx_llxA_maxWidth = 0;
			public const int LinearLayoutEx_llxB_maxHeight = 1;
			public const int LinearLayoutEx_llxC_maxWidthPerc = 2;
			public const int LinearLayoutEx_llxD_maxHeightPerc = 3;
			public const int LinearLayoutEx_llxE_minWidth = 4;
			public const int LinearLayoutEx_llxF_minHeight = 5;
			public const int LinearLayoutEx_llxG_minWidthPerc = 6;
			public const int LinearLayoutEx_llxH_minHeightPerc = 7;
			public const int Spinner_dropDownWidth = 3;
			public const int Spinner_popupBackground = 1;
			public const int TextAwesome_autofit = 0;
		}
	}
}
