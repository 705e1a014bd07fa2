[assembly: global::Android.Runtime.ResourceDesignerAttribute("TicketVerification.Resource", IsApplication = true)]

namespace TicketVerification
{
    // The resource ids of the app, kept in the repository as classic Xamarin.Android does. The
    // layouts are Resources/layout/<Layout name>.axml; each view id is the @+id name there.
    public partial class Resource
    {
        public partial class Id
        {
            public const int buttonLogin = 0x7f080000;
            public const int editTextLogin = 0x7f080001;
            public const int editTextPassword = 0x7f080002;
            public const int checkBoxKeepLogged = 0x7f080003;
            public const int buttonLogout = 0x7f080004;
            public const int buttonSettings = 0x7f080005;
            public const int buttonScanningGetNumber = 0x7f080006;
            public const int buttonScan = 0x7f080007;
            public const int textViewLogin = 0x7f080008;
            public const int buttonScanningTorch = 0x7f080009;
            public const int TicketStatusLabel = 0x7f08000a;
            public const int NameLabel = 0x7f08000b;
            public const int TicketTypeDetailLabel = 0x7f08000c;
            public const int DateDetailtLabel = 0x7f08000d;
            public const int TimeDetailtLabel = 0x7f08000e;
            public const int PersonCountDetailLabel = 0x7f08000f;
            public const int OrderIdDetailLabel = 0x7f080010;
            public const int TicketNumberDetailLabel = 0x7f080011;
            public const int VerificationCodeDetailLabel = 0x7f080012;
            public const int UsedAtDetailLabel = 0x7f080013;
            public const int UsedByNameDetailLabel = 0x7f080014;
            public const int PriceDetailLabel = 0x7f080015;
            public const int CreatedAtDetailLabel = 0x7f080016;
            public const int CanceledAtDetailLabel = 0x7f080017;
            public const int NextButton = 0x7f080018;
            public const int CloseButton = 0x7f080019;
            public const int DetailTableScrollView = 0x7f08001a;
            public const int TableDetail = 0x7f08001b;
            public const int buttonGetTicketClose = 0x7f08001c;
            public const int buttonGetTicketCheck = 0x7f08001d;
            public const int editTextGetTicketNumber = 0x7f08001e;
            public const int GateTextView = 0x7f08001f;
            public const int URLTextView = 0x7f080020;
            public const int CaptueremutionSpinner = 0x7f080021;
            public const int DownloadButton = 0x7f080022;
            public const int OnlyOfflineCheckBox = 0x7f080023;
        }

        public partial class Layout
        {
            public const int Login = 0x7f0b0000;
            public const int Scanning = 0x7f0b0001;
            public const int ScanningOverlay = 0x7f0b0002;
            public const int Ticket = 0x7f0b0003;
            public const int GetTicketActivity = 0x7f0b0004;
            public const int Settings = 0x7f0b0005;
            public const int CameraResItem = 0x7f0b0006;
        }

        public partial class Styleable
        {
            public static int[] ActionBar;
            public static int[] ActionBarLayout;
            public static int[] ActionMenuItemView;
            public static int[] ActionMenuView;
            public static int[] ActionMode;
            public static int[] ActivityChooserView;
            public static int[] AlertDialog;
            public static int[] AnimatedStateListDrawableCompat;
            public static int[] AnimatedStateListDrawableItem;
            public static int[] AnimatedStateListDrawableTransition;
            public static int[] AppBarLayout;
            public static int[] AppBarLayoutStates;
            public static int[] AppBarLayout_Layout;
            public static int[] AppCompatImageView;
            public static int[] AppCompatSeekBar;
            public static int[] AppCompatTextHelper;
            public static int[] AppCompatTextView;
            public static int[] AppCompatTheme;
            public static int[] BottomAppBar;
            public static int[] BottomNavigationView;
            public static int[] BottomSheetBehavior_Layout;
            public static int[] ButtonBarLayout;
            public static int[] CardView;
            public static int[] Chip;
            public static int[] ChipGroup;
            public static int[] CollapsingToolbarLayout;
            public static int[] CollapsingToolbarLayout_Layout;
            public static int[] ColorStateListItem;
            public static int[] CompoundButton;
            public static int[] CoordinatorLayout;
            public static int[] CoordinatorLayout_Layout;
            public static int[] DesignTheme;
            public static int[] DrawerArrowToggle;
            public static int[] FloatingActionButton;
            public static int[] FloatingActionButton_Behavior_Layout;
            public static int[] FlowLayout;
            public static int[] FontFamily;
            public static int[] FontFamilyFont;
            public static int[] ForegroundLinearLayout;
            public static int[] GradientColor;
            public static int[] GradientColorItem;
            public static int[] LinearLayoutCompat;
            public static int[] LinearLayoutCompat_Layout;
            public static int[] ListPopupWindow;
            public static int[] MaterialButton;
            public static int[] MaterialCardView;
            public static int[] MaterialComponentsTheme;
            public static int[] MediaRouteButton;
            public static int[] MenuGroup;
            public static int[] MenuItem;
            public static int[] MenuView;
            public static int[] NavigationView;
            public static int[] PopupWindow;
            public static int[] PopupWindowBackgroundState;
            public static int[] RecycleListView;
            public static int[] RecyclerView;
            public static int[] ScrimInsetsFrameLayout;
            public static int[] ScrollingViewBehavior_Layout;
            public static int[] SearchView;
            public static int[] Snackbar;
            public static int[] SnackbarLayout;
            public static int[] Spinner;
            public static int[] StateListDrawable;
            public static int[] StateListDrawableItem;
            public static int[] SwitchCompat;
            public static int[] TabItem;
            public static int[] TabLayout;
            public static int[] TextAppearance;
            public static int[] TextInputLayout;
            public static int[] ThemeEnforcement;
            public static int[] Toolbar;
            public static int[] View;
            public static int[] ViewBackgroundHelper;
            public static int[] ViewStubCompat;
        }
    }
}
