/*
 * Shared constants for the player: layout sizes, sharing-border styling, object and field API
 * names, message keys, packaged asset URIs and WebView2 folder names. The MSG_ entries are static
 * fields, not const, so they are not compile-time constants and can be reassigned at run time.
 */
namespace ClmPlayer.Metadata
{
    public class ConstantsClm
    {
        /// <summary>
        /// The pane width does not include the splitter. Together they take 236 + 4 = 240.
        /// </summary>
        public const double THUMBNAIL_PANE_DEFAULT_WIDTH = 236;
        public const double THUMBNAIL_PANE_GRIDSPLITTER_WIDTH = 4;
        public const double BOTTOM_NAV_BAR_HEIGHT = 50;
        public const double BOTTOM_NAV_BAR_HEIGHT_WINDOWED_SLIDESHOW = 20;
        public const double WINDOW_TITLEBAR_HEIGHT = 32;
        public const int REMOTE_DEBUGGING_PORT = 8309;

        public const double SCROLLBAR_COLLAPSED_WIDTH = 2;
        public const double SCROLLBAR_EXPANDED_WIDTH = 6;

        public const double SHADOW_BORDER_DEFAULT_THICKNESS = 0;
        /// <summary>
        /// One thickness is shared by both border colours below, so a paused share and an active
        /// share differ only in colour.
        /// </summary>
        public const double SHARING_BORDER_THICKNESS = 4;
        public const string PAUSED_SHARING_BORDER_COLOR_CODE = "#FFCC00";
        public const string SHARING_BORDER_COLOR_CODE = "#7ED321";

        /// <summary>
        /// Object API names used as string keys.
        /// </summary>
        public const string OBJ_ACCOUNT = "account__v";
        public const string OBJ_CALL = "call2__v";
        public const string OBJ_ADDRESS = "address__v";
        public const string OBJ_TSF = "tsf__v";
        public const string OBJ_USER = "user__sys";
        public const string OBJ_CALL_OBJECTIVE = "call_objective__v";
        public const string OBJ_PRESENTATION = "clm_presentation__v";
        public const string OBJ_KEY_MESSAGE = "key_message__v";
        public const string OBJ_CALL_CLICKSTREAM = "call_clickstream__v";
        public const string OBJ_TORTENEX_SETTING = "tortenex_settings__v";
        public const string OBJ_PRODUCT = "product__v";
        public const string OBJ_ACCOUNT_PLAN = "account_plan__v";
        public const string OBJ_HTML_REPORT = "html_report__v";
        public const string OBJ_ORDER = "order__v";
        public const string OBJ_INVENTORY_MONITOR = "inventory_monitoring__v";

        public const string FLD_ID = "id";
        /// <summary>
        /// Several field names equal object names, for example FLD_CALL_ACCOUNT and OBJ_ACCOUNT.
        /// Comparing by value alone cannot tell them apart.
        /// </summary>
        public const string FLD_CALL_ACCOUNT = "account__v";
        public const string FLD_CALL_PARENT_ADDRESS = "parent_address__v";
        public const string FLD_CALL_TERRITORY = "territory__v";
        public const string FLD_USER_USERNAME = "username__sys";
        public const string FLD_CALL_OBJECTIVE_CALL = "call2__v";
        public const string FLD_CALL_OBJECTIVE_PRESENTATION = "clm_presentation__v";
        public const string FLD_TSF_ACCOUNT = "account__v";
        public const string FLD_TSF_ADDRESS = "address__v";
        public const string FLD_TSF_TERRITORY = "territory__v";
        public const string FLD_TSF_TERRITORY_NAME = "territory_name__v";
        public const string FLD_CALL_CLICKSTREAM_CALL = "call__v";
        public const string FLD_CALL_CLICKSTREAM_CLM_ID = "clm_id__v";
        public const string FLD_CALL_CLICKSTREAM_PRESENTATION_ID = "presentation_id__v";
        public const string FLD_CALL_CLICKSTREAM_PRODUCT = "product__v";
        public const string FLD_CALL_CLICKSTREAM_KEY_MESSAGE = "key_message__v";
        /// <summary>
        /// Keys to look up text, not the displayed text itself.
        /// </summary>
        public static string MSG_MediaNotSupported = "MediaNotSupported";
        public static string MSG_ContactHostError = "ContactHostError";
        public static string MSG_SelectSlideToShareEngage = "SelectSlideToShareEngage";
        public static string MSG_Error = "Error";
        public static string MSG_Ok = "OK";
        public static string MSG_PresentationNotDownloaded = "PresentationNotDownloaded";
        public static string MSG_PageWidth = "PageWidth";
        public static string MSG_ActualSize = "ActualSize";
        public static string MSG_PageFit = "PageFit";
        public static string MSG_CLOSE = "Close";
        
        public static string MSG_CLM_TARGET_MEDIA_FILE_NOT_FOUND = "ClmTargetMediaFileNotFound";

        /// <summary>
        /// ms-appx URIs resolve to files inside the installed app package.
        /// </summary>
        public const string HOST_APP_ICON_PATH = "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/Application.ico";
        public const string WEBINAR_APP_ICON_PATH = "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/EngageIcon.ico";

        /// <summary>
        /// Folder and executable names used to locate a fixed-version WebView2 runtime and its
        /// user-data folder.
        /// </summary>
        public const string WEBVIEW2_FIXED_VERSION_RUNTIME_FOLDER_NAME = "Microsoft.WebView2.FixedVersionRuntime";
        public const string WEBVIEW2_FIXED_VERSION_EXE = "msedgewebview2.exe";
        public const string WEBVIEW2_USERDATA_FOLDER = "Microsoft.WebView2.Data";
        public const string PDF_JS_READER_FOLDER = "PdfReader";
        public const string VIDEO_VIEWER_FOLDER = "VideoViewer";
        public const string SETTING_CLM_VIDEO_AUTOPLAY = "clm_video_autoplay__v";
        /// <summary>
        /// Holds a value in the same form as SETTING_CLM_VIDEO_AUTOPLAY, despite the MSG_ prefix.
        /// </summary>
        public static string MSG_VideoLoop = "clm_video_loop__v";

        public const double PRESENTER_VIEW_SHARING_BORDER_THICKNESS = 4;
        public const double PRESENTER_VIEW_SHARING_BORDER_CORNER_RADIUS = 4;


    }
}
