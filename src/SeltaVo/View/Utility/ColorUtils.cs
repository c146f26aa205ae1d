/*
 * Maps calendar and call color values between picklist strings, display labels and WinUI brushes.
 * Brush fields are built when the type initializes, either from named system colors or from the
 * application resource dictionary. The category string constants are the picklist values that
 * TranslateCustomColor, BorderColorBrush and GetCalendarItemColor compare against. Display labels
 * come from a dictionary built once from the call2__v color__v picklist metadata and shared
 * through static state. Several brush lookups by resource key fall back to another resource when
 * the lookup throws, and HexToBrush parses RGB or ARGB hex text directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Media;
using Metadata.SeltaVo.Metadata;
using Microsoft.UI;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Services.API;
using SeltaVo.Settings;
using SeltaVo.View.Controls.ColorPicker;
using SeltaVo.View.Controls.Scheduler.Converters;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Utility {
    /// <summary>
    /// Every member is static, so each brush field and the label cache is shared by the whole
    /// process.
    /// </summary>
    public class ColorUtils {
        /// <summary>
        /// Cache behind Text_Clear; it starts empty, so the first read of Text_Clear loads the
        /// catalog message, and it is fetched again on every read for as long as the catalog
        /// returns an empty string.
        /// </summary>
        private static string _Clear_Text = "";

        //these are basic colors, order as they appear on Draw_Shape_ColorActive flyout from Microsoft Paint
        public static Brush ColorWhite = new SolidColorBrush(Microsoft.UI.Colors.White);
        public static Brush ColorBlack = new SolidColorBrush(Microsoft.UI.Colors.Black);

        public static Brush ColorTransparent = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        public static Brush ColorBlue = new SolidColorBrush(Microsoft.UI.Colors.Blue);
        public static Brush ColorBrown = new SolidColorBrush(Microsoft.UI.Colors.Brown);
        public static Brush ColorCyan = new SolidColorBrush(Microsoft.UI.Colors.Cyan);
        public static Brush ColorGray = new SolidColorBrush(Microsoft.UI.Colors.Gray);
        public static Brush ColorGreen = new SolidColorBrush(Microsoft.UI.Colors.Green);
        public static Brush ColorMagenta = new SolidColorBrush(Microsoft.UI.Colors.Magenta);
        public static Brush ColorMaroon = new SolidColorBrush(Microsoft.UI.Colors.Maroon);
        public static Brush ColorNavy = new SolidColorBrush(Microsoft.UI.Colors.Navy);
        public static Brush ColorOlive = new SolidColorBrush(Microsoft.UI.Colors.Olive);
        public static Brush ColorOrange = new SolidColorBrush(Microsoft.UI.Colors.Orange);
        public static Brush ColorPink = new SolidColorBrush(Microsoft.UI.Colors.Pink);
        public static Brush ColorPurple = new SolidColorBrush(Microsoft.UI.Colors.Purple);
        public static Brush ColorRed = new SolidColorBrush(Microsoft.UI.Colors.Red);
        public static Brush ColorSalmon = new SolidColorBrush(Microsoft.UI.Colors.Salmon);
        public static Brush ColorSilver = new SolidColorBrush(Microsoft.UI.Colors.Silver);
        public static Brush ColorTan = new SolidColorBrush(Microsoft.UI.Colors.Tan);
        public static Brush ColorTeal = new SolidColorBrush(Microsoft.UI.Colors.Teal);
        public static Brush ColorTurquoise = new SolidColorBrush(Microsoft.UI.Colors.Turquoise);
        public static Brush ColorViolet = new SolidColorBrush(Microsoft.UI.Colors.Violet);
        public static Brush ColorYellow = new SolidColorBrush(Microsoft.UI.Colors.Yellow);

        /* metadata color strings */
        public static readonly string CategoryDefault = default;
        /// <summary>
        /// These fields read Application.Current.Resources in the type initializer, so ColorUtils
        /// must not be touched before the application and its resource dictionaries exist; a
        /// resource that is not a SolidColorBrush leaves its field null because of the as cast.
        /// CategoryDefault above is the null string, which several methods return to mean no
        /// recognized color.
        /// </summary>
        public static Brush ColorCalendarRed = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Red"] as SolidColorBrush;
        public static Brush ColorCalendarTeal = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Teal"] as SolidColorBrush;
        public static Brush ColorCalendarSteel = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Steel"] as SolidColorBrush;
        public static Brush ColorCalendarDarkRed = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkRed"] as SolidColorBrush;
        public static Brush ColorCalendarDarkTeal = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkTeal"] as SolidColorBrush;
        public static Brush ColorCalendarOrange = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Orange"] as SolidColorBrush;
        public static Brush ColorCalendarOlive = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Olive"] as SolidColorBrush;
        public static Brush ColorCalendarDarkSteel = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkSteel"] as SolidColorBrush;
        public static Brush ColorCalendarDarkOrange = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkOrange"] as SolidColorBrush;
        public static Brush ColorCalendarDarkOlive = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkOlive"] as SolidColorBrush;
        public static Brush ColorCalendarPeach = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Peach"] as SolidColorBrush;
        public static Brush ColorCalendarBlue = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Blue"] as SolidColorBrush;
        public static Brush ColorCalendarGray = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Grey"] as SolidColorBrush;
        public static Brush ColorCalendarDarkPeach = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkPeach"] as SolidColorBrush;
        public static Brush ColorCalendarDarkBlue = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkBlue"] as SolidColorBrush;
        public static Brush ColorCalendarYellow = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Yellow"] as SolidColorBrush;
        public static Brush ColorCalendarPurple = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Purple"] as SolidColorBrush;
        public static Brush ColorCalendarDarkGray = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkGrey"] as SolidColorBrush;
        public static Brush ColorCalendarDarkYellow = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkYellow"] as SolidColorBrush;
        public static Brush ColorCalendarDarkPurple = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkPurple"] as SolidColorBrush;
        public static Brush ColorCalendarGreen = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Green"] as SolidColorBrush;
        public static Brush ColorCalendarMaroon = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Maroon"] as SolidColorBrush;
        public static Brush ColorCalendarBlack = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_Black"] as SolidColorBrush;
        public static Brush ColorCalendarDarkGreen = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkGreen"] as SolidColorBrush;
        public static Brush ColorCalendarDarkMaroon = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_DarkMaroon"] as SolidColorBrush;
        public static Brush ColorCalendarDefault = Microsoft.UI.Xaml.Application.Current.Resources["ColorCalendarDefault"] as SolidColorBrush;
        public static Brush ColorOutlookCalendarDefault = Microsoft.UI.Xaml.Application.Current.Resources["ColorOutlookCalendarDefault"] as SolidColorBrush;

        /// <summary>
        /// Same pattern as the calendar brushes: each field reads the resource whose key is "Color"
        /// followed by the field's suffix, or "ColorError" for AppColorError.
        /// </summary>
        public static Brush AppColorC = Microsoft.UI.Xaml.Application.Current.Resources["ColorC"] as SolidColorBrush;
        public static Brush AppColorD = Microsoft.UI.Xaml.Application.Current.Resources["ColorD"] as SolidColorBrush;
        public static Brush AppColorE = Microsoft.UI.Xaml.Application.Current.Resources["ColorE"] as SolidColorBrush;
        public static Brush AppColorF = Microsoft.UI.Xaml.Application.Current.Resources["ColorF"] as SolidColorBrush;
        public static Brush AppColorM = Microsoft.UI.Xaml.Application.Current.Resources["ColorM"] as SolidColorBrush;
        public static Brush AppColorN = Microsoft.UI.Xaml.Application.Current.Resources["ColorN"] as SolidColorBrush;
        public static Brush AppColorP = Microsoft.UI.Xaml.Application.Current.Resources["ColorP"] as SolidColorBrush;
        public static Brush AppColorV = Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as SolidColorBrush;
        public static Brush AppColorW = Microsoft.UI.Xaml.Application.Current.Resources["ColorW"] as SolidColorBrush;
        public static Brush AppColorX = Microsoft.UI.Xaml.Application.Current.Resources["ColorX"] as SolidColorBrush;
        public static Brush AppColorY = Microsoft.UI.Xaml.Application.Current.Resources["ColorY"] as SolidColorBrush;
        public static Brush AppColorError = Microsoft.UI.Xaml.Application.Current.Resources["ColorError"] as SolidColorBrush;

        /// <summary>
        /// Picklist values for colors; every one except CategoryTransparent is recognized by
        /// TranslateCustomColor(string), and all comparisons against them are exact and
        /// case-sensitive, so "Red__v" matches nothing.
        /// </summary>
        public const string CategoryTransparent = "Transparent";
        public const string CategoryRed = "red__v";
        public const string CategoryOrange = "orange__v";
        public const string CategoryPeach = "peach__v";
        public const string CategoryYellow = "yellow__v";
        public const string CategoryGreen = "green__v";
        public const string CategoryTeal = "teal__v";
        public const string CategoryOlive = "olive__v";
        public const string CategoryBlue = "blue__v";
        public const string CategoryPurple = "purple__v";
        public const string CategoryMaroon = "maroon__v";
        public const string CategorySteel = "steel__v";
        public const string CategoryGray = "gray__v";
        public const string CategoryBlack = "black__v";
        public const string CategoryDarkRed = "darkred__v";
        public const string CategoryDarkOrange = "darkorange__v";
        public const string CategoryDarkPeach = "darkpeach__v";
        public const string CategoryDarkYellow = "darkyellow__v";
        public const string CategoryDarkGreen = "darkgreen__v";
        public const string CategoryDarkTeal = "darkteal__v";
        public const string CategoryDarkOlive = "darkolive__v";
        public const string CategoryDarkBlue = "darkblue__v";
        public const string CategoryDarkPurple = "darkpurple__v";
        public const string CategoryDarkMaroon = "darkmaroon__v";
        public const string CategoryDarkSteel = "darksteel__v";
        public const string CategoryDarkGray = "darkgray__v";


        /// <summary>
        /// Underlying values follow declaration order starting at Clear = 0, which is not the order
        /// of the constants above (DarkSteel = 12 comes before Gray = 13), so an enum value cannot
        /// be used as a position into those constants.
        /// </summary>
        public enum ColorCode {
            Clear, Red, Orange, Peach, Yellow, Green, Teal, Olive, Blue, Purple, Maroon, Steel, DarkSteel, Gray, DarkGray, Black,
            DarkRed, DarkOrange, DarkPeach, DarkYellow, DarkGreen, DarkTeal, DarkOlive, DarkBlue, DarkPurple, DarkMaroon
        };

        /// <summary>
        /// Resolved through the service locator on every access rather than stored; read only while
        /// the label dictionary is being built.
        /// </summary>
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Maps an uppercased, space-free picklist name to its display label; stays null until
        /// InitializeColorLabels first runs and is never rebuilt afterwards.
        /// </summary>
        private static Dictionary<string, string> color_labels = null;

        /// <summary>
        /// Builds color_labels from picklist metadata on the first call and does nothing on later
        /// calls; GetColorText calls it before each lookup.
        /// </summary>
        private static void InitializeColorLabels() {
            if (null != color_labels)
                return;
            // The field is assigned before it is filled, so once this line runs the early return
            // above skips any later rebuild.
            color_labels = new Dictionary<string, string>();
            // Both the empty string and "CLEAR" resolve to the localized Clear text, so null,
            // empty and "clear" inputs to GetColorText get the same label.
            color_labels.Add("", ColorUtils.Text_Clear);
            color_labels.Add("CLEAR", ColorUtils.Text_Clear);
            // When the field definition is not found, the dictionary keeps only the two Clear
            // entries.
            global::Metadata.SeltaVo.Metadata.VaultObject.Field fld_daily_color = MetadataProvider.GetFieldDefn("call2__v", "color__v", true);
            if (null != fld_daily_color) {
                foreach (global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry entry in fld_daily_color.ActivePicklistValues) {
                    if (entry.Active) {
                        string old_label = "";
                        // If an entry's uppercased label is already a key, that earlier entry is
                        // removed; for example an entry labeled "Clear" removes the "CLEAR" entry
                        // before its own name is added.
                        if (!String.IsNullOrEmpty(entry.Label) && color_labels.TryGetValue(entry.Label.ToUpper(), out old_label)) {
                            color_labels.Remove(entry.Label.ToUpper());
                        }
                        // The key is the entry name with spaces removed and uppercased, so "dark
                        // red__v" becomes "DARKRED__V". Dictionary.Add throws ArgumentException if
                        // that key is already present, such as two names that differ only in case
                        // or spaces.
                        string clean_name = entry.Name.Replace(" ", "").ToUpper();
                        // The label is stored when present; an entry with an empty label shows its
                        // raw name instead.
                        if (String.IsNullOrEmpty(entry.Label)) {
                            color_labels.Add(clean_name, entry.Name);
                        } else {
                            color_labels.Add(clean_name, entry.Label);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns the display label for a picklist color value by uppercasing it and looking it
        /// up, falling back to Text_Clear on any miss. For "red__v" the lookup key is "RED__V",
        /// which returns whatever label the picklist gave that entry. Only the stored keys have
        /// their spaces removed, so an input that still contains spaces looks up a key that was
        /// never stored and gets Text_Clear.
        /// </summary>
        public static string GetColorText(string color) {
            InitializeColorLabels();
            if (color_labels.Count == 0) {
                return Text_Clear;
            }

            // Null is turned into the empty string, which the dictionary maps to the Clear label.
            if (color == null) {
                color = ""; //translate to default
            }

            string pname = "";
            if (color_labels.TryGetValue(color.ToUpper(), out pname)) {
                return pname;
            }

            return Text_Clear;
        }

        /// <summary>
        /// Localized text for the Clear color, loaded from the tablet message catalog with "Clear"
        /// passed as the default text and cached in _Clear_Text.
        /// </summary>
        public static string Text_Clear {
            get {
                if (String.IsNullOrEmpty(_Clear_Text)) {
                    _Clear_Text = CalendarMessage(MessageCatalogConstants.MSG_TABLET_MENU_COLOR_CLEAR, "Clear");
                }
                return _Clear_Text;
            }
        }

        /// <summary>
        /// Reads a message from the MSG_CAT_TABLET category and turns each two-character
        /// backslash-n sequence into a real newline, so catalog text can carry line breaks.
        /// </summary>
        public static string CalendarMessage(string token, string default_text) {
            return MessageManager.getMessageCatalogWithDefault(token, MessageCatalogConstants.MSG_CAT_TABLET, default_text).Replace("\\n", "\n");
        }

        /// <summary>
        /// Same as the overload above, but the caller chooses the catalog category.
        /// </summary>
        public static string CalendarMessage(string token, string category, string default_text) {
            return MessageManager.getMessageCatalogWithDefault(token, category, default_text).Replace("\\n", "\n");
        }

        //There can be issue with color code if someone creates background brush with using "#"
        //Hence using sonner then handling
        public static Brush GetBackgroundBrush(string color) // picklist value
        {
            // Looks a brush up by the uppercased picklist value used as the resource key; for
            // example "darkred__v" reads the resource "DARKRED__V". The result is null if that
            // resource is not a SolidColorBrush.
            Brush backgroundBrush = null;

            try // in case the picklist value is having more than two digits
            {
                backgroundBrush = Microsoft.UI.Xaml.Application.Current.Resources[color.ToUpper()] as SolidColorBrush;
            } catch (Exception) {
                backgroundBrush = Microsoft.UI.Xaml.Application.Current.Resources["ColorE"] as SolidColorBrush;
            }

            return backgroundBrush;
        }

        public static Brush GetAccoutListBackgroundBrush(string color) // picklist value
        {
            Brush backgroundBrush = null;

            try // in case the picklist value is having more than two digits
            {
                // The key is "ColorPicker_" plus the value with its case unchanged, so "Red" reads
                // "ColorPicker_Red", one of the keys the ColorCalendar fields use.
                backgroundBrush = Microsoft.UI.Xaml.Application.Current.Resources["ColorPicker_" + color] as SolidColorBrush;
            } catch (Exception) {
                backgroundBrush = Microsoft.UI.Xaml.Application.Current.Resources["ColorE"] as SolidColorBrush;
            }

            return backgroundBrush;
        }

        public static Brush GetApplicationBrush(string brushName) // brush resource name
        {
            Brush brush = null;

            try
            {
                // The name is used unchanged as the resource key; if the lookup throws, the catch
                // reads the "White" resource instead, and that second read has no guard of its
                // own.
                brush = Microsoft.UI.Xaml.Application.Current.Resources[brushName] as SolidColorBrush;
            } catch (Exception) {
                brush = Microsoft.UI.Xaml.Application.Current.Resources["White"] as SolidColorBrush;
            }

            return brush;
        }


        public static Brush ConvertColorStringToBrush(string color) {
            // Reverse lookup: takes the first pair whose Value equals the color string. When
            // nothing matches, the default pair has a null Key.
            var matchingKeyValuePair = ColorPicker.ColorBrushToPicklistValue.FirstOrDefault(kvp => kvp.Value == color);
            string key = matchingKeyValuePair.Key;
            object returnVal = null;
            // Only a key that passes IsSomething(true) is looked up, and TryGetValue leaves
            // returnVal null when the resource is missing.
            if (key.IsSomething(true)) {
                Microsoft.UI.Xaml.Application.Current.Resources.TryGetValue(key, out returnVal);
            }
            // A resource that exists but is not a Brush also falls through to
            // ColorCalendarDefault.
            return (returnVal as Brush) ?? ColorCalendarDefault; //this is possibly null as well.
        }

        /// <summary>
        /// Normalizes a picklist color string to one of the category constants. Null or empty input
        /// returns CategoryDefault, which is null. For example "dark red__v" becomes "darkred__v"
        /// and returns CategoryDarkRed.
        /// </summary>
        public static string TranslateCustomColor(string new_color) {
            string ret_val = ColorUtils.CategoryDefault;
            if (!string.IsNullOrEmpty(new_color)) {
                // Only space characters are removed; tabs and other whitespace stay in the value
                // and make it miss every case.
                new_color = new_color.Replace(" ", ""); /* clear linebreaks */
                // The switch compares exactly and case-sensitively against 25 constants, which is
                // every category constant except CategoryTransparent.
                switch (new_color) {
                    case ColorUtils.CategoryGray: ret_val = ColorUtils.CategoryGray; break;
                    case ColorUtils.CategoryGreen: ret_val = ColorUtils.CategoryGreen; break;
                    case ColorUtils.CategoryYellow: ret_val = ColorUtils.CategoryYellow; break;
                    case ColorUtils.CategoryRed: ret_val = ColorUtils.CategoryRed; break;
                    case ColorUtils.CategoryBlue: ret_val = ColorUtils.CategoryBlue; break;
                    case ColorUtils.CategoryOrange: ret_val = ColorUtils.CategoryOrange; break;
                    case ColorUtils.CategoryPeach: ret_val = ColorUtils.CategoryPeach; break;
                    case ColorUtils.CategoryTeal: ret_val = ColorUtils.CategoryTeal; break;
                    case ColorUtils.CategoryOlive: ret_val = ColorUtils.CategoryOlive; break;
                    case ColorUtils.CategoryPurple: ret_val = ColorUtils.CategoryPurple; break;
                    case ColorUtils.CategoryMaroon: ret_val = ColorUtils.CategoryMaroon; break;
                    case ColorUtils.CategorySteel: ret_val = ColorUtils.CategorySteel; break;
                    case ColorUtils.CategoryBlack: ret_val = ColorUtils.CategoryBlack; break;
                    case ColorUtils.CategoryDarkGray: ret_val = ColorUtils.CategoryDarkGray; break;
                    case ColorUtils.CategoryDarkGreen: ret_val = ColorUtils.CategoryDarkGreen; break;
                    case ColorUtils.CategoryDarkYellow: ret_val = ColorUtils.CategoryDarkYellow; break;
                    case ColorUtils.CategoryDarkRed: ret_val = ColorUtils.CategoryDarkRed; break;
                    case ColorUtils.CategoryDarkBlue: ret_val = ColorUtils.CategoryDarkBlue; break;
                    case ColorUtils.CategoryDarkOrange: ret_val = ColorUtils.CategoryDarkOrange; break;
                    case ColorUtils.CategoryDarkPeach: ret_val = ColorUtils.CategoryDarkPeach; break;
                    case ColorUtils.CategoryDarkTeal: ret_val = ColorUtils.CategoryDarkTeal; break;
                    case ColorUtils.CategoryDarkOlive: ret_val = ColorUtils.CategoryDarkOlive; break;
                    case ColorUtils.CategoryDarkPurple: ret_val = ColorUtils.CategoryDarkPurple; break;
                    case ColorUtils.CategoryDarkMaroon: ret_val = ColorUtils.CategoryDarkMaroon; break;
                    case ColorUtils.CategoryDarkSteel: ret_val = ColorUtils.CategoryDarkSteel; break;
                    // Any unrecognized value, including "Transparent", maps to the null
                    // CategoryDefault.
                    default: ret_val = ColorUtils.CategoryDefault; break;
                }
            }
            return ret_val;
        }

        /// <summary>
        /// Maps a brush back to its category constant by testing Equals against each cached
        /// ColorCalendar brush in turn; the first match wins. A null brush throws
        /// NullReferenceException on the first Equals call. A field left null by a missing resource
        /// never matches, because Equals(null) is false for a non-null brush.
        /// </summary>
        public static string TranslateCustomColor(Brush brush) {
            string ret_val = ColorUtils.CategoryDefault;
            if (brush.Equals(ColorCalendarGray)) ret_val = ColorUtils.CategoryGray;
            else if (brush.Equals(ColorCalendarGreen)) ret_val = ColorUtils.CategoryGreen;
            else if (brush.Equals(ColorCalendarYellow)) ret_val = ColorUtils.CategoryYellow;
            else if (brush.Equals(ColorCalendarRed)) ret_val = ColorUtils.CategoryRed;
            else if (brush.Equals(ColorCalendarBlue)) ret_val = ColorUtils.CategoryBlue;
            else if (brush.Equals(ColorCalendarOrange)) ret_val = ColorUtils.CategoryOrange;
            else if (brush.Equals(ColorCalendarPeach)) ret_val = ColorUtils.CategoryPeach;
            else if (brush.Equals(ColorCalendarTeal)) ret_val = ColorUtils.CategoryTeal;
            else if (brush.Equals(ColorCalendarOlive)) ret_val = ColorUtils.CategoryOlive;
            else if (brush.Equals(ColorCalendarPurple)) ret_val = ColorUtils.CategoryPurple;
            else if (brush.Equals(ColorCalendarMaroon)) ret_val = ColorUtils.CategoryMaroon;
            else if (brush.Equals(ColorCalendarSteel)) ret_val = ColorUtils.CategorySteel;
            else if (brush.Equals(ColorCalendarBlack)) ret_val = ColorUtils.CategoryBlack;
            else if (brush.Equals(ColorCalendarDarkGray)) ret_val = ColorUtils.CategoryDarkGray;
            else if (brush.Equals(ColorCalendarDarkGreen)) ret_val = ColorUtils.CategoryDarkGreen;
            else if (brush.Equals(ColorCalendarDarkYellow)) ret_val = ColorUtils.CategoryDarkYellow;
            else if (brush.Equals(ColorCalendarDarkRed)) ret_val = ColorUtils.CategoryDarkRed;
            else if (brush.Equals(ColorCalendarDarkBlue)) ret_val = ColorUtils.CategoryDarkBlue;
            else if (brush.Equals(ColorCalendarDarkOrange)) ret_val = ColorUtils.CategoryDarkOrange;
            else if (brush.Equals(ColorCalendarDarkPeach)) ret_val = ColorUtils.CategoryDarkPeach;
            else if (brush.Equals(ColorCalendarDarkTeal)) ret_val = ColorUtils.CategoryDarkTeal;
            else if (brush.Equals(ColorCalendarDarkOlive)) ret_val = ColorUtils.CategoryDarkOlive;
            else if (brush.Equals(ColorCalendarDarkPurple)) ret_val = ColorUtils.CategoryDarkPurple;
            else if (brush.Equals(ColorCalendarDarkMaroon)) ret_val = ColorUtils.CategoryDarkMaroon;
            else if (brush.Equals(ColorCalendarDarkSteel)) ret_val = ColorUtils.CategoryDarkSteel;
            // When nothing matches, including ColorCalendarDefault and the basic Color* brushes,
            // the null CategoryDefault is returned.
            return ret_val;
        }

        /// <summary>
        /// Both paths create a new white brush, so the category only decides which branch runs and
        /// every caller gets its own instance.
        /// </summary>
        public static Brush ForegroundColorBrush(string category_color) {
            Brush ret_val = new SolidColorBrush(Microsoft.UI.Colors.White);
            if (!string.IsNullOrEmpty(category_color)) {
                //MSO_34234 - Changed the foreground color to default will look odd with all the colors added to the colorpicker
                ret_val = new SolidColorBrush(Microsoft.UI.Colors.White);
            }
            return ret_val;
        }

        /// <summary>
        /// Picks a border brush for a category color: Silver by default, or the category's own
        /// background brush for black and the dark shades listed below.
        /// </summary>
        public static Brush BorderColorBrush(string category_color) {
            Brush ret_val = new SolidColorBrush(Microsoft.UI.Colors.Silver);
            if (!string.IsNullOrEmpty(category_color)) {
                // Spaces are removed before comparing, as in TranslateCustomColor, so "dark
                // red__v" is treated as CategoryDarkRed.
                category_color = category_color.Replace(" ", ""); /* clear linebreaks */
                // Ten values are listed here; CategoryDarkPeach, CategoryDarkYellow and
                // CategoryDarkGray are not among them and keep the Silver border.
                if ((category_color == ColorUtils.CategoryBlack) ||
                    (category_color == ColorUtils.CategoryDarkRed) ||
                    (category_color == ColorUtils.CategoryDarkOrange) ||
                    (category_color == ColorUtils.CategoryDarkGreen) ||
                    (category_color == ColorUtils.CategoryDarkTeal) ||
                    (category_color == ColorUtils.CategoryDarkOlive) ||
                    (category_color == ColorUtils.CategoryDarkBlue) ||
                    (category_color == ColorUtils.CategoryDarkPurple) ||
                    (category_color == ColorUtils.CategoryDarkMaroon) ||
                    (category_color == ColorUtils.CategoryDarkSteel)) {
                    // For "darkblue__v" this reads the resource "DARKBLUE__V"; if that resource is
                    // not a SolidColorBrush the border is null rather than Silver.
                    ret_val = GetBackgroundBrush(category_color);
                }
            }
            return ret_val;
        }

        /// <summary>
        /// Chooses a category color string for a calendar item from its type, and for calls also
        /// from status, date and stored color. Item types without a case below return the null
        /// CategoryDefault, and a null calendarData throws when ItemType is read.
        /// </summary>
        public static string GetCalendarItemColor(VMCalendarItem calendarData) {
            string categoryColor = CategoryDefault;
            switch (calendarData.ItemType) {
                case EnumCalendarDataType.call2__v:
                    // Status is checked before the date, so a submitted or saved call in the past
                    // stays blue or teal rather than red; each status gives the same color whether
                    // or not sample_card__v is set.
                    if (calendarData.CallStatus == "submitted__v") {
                        if (string.IsNullOrEmpty(calendarData.CallData.sample_card__v)) {
                            categoryColor = CategoryBlue;
                        } else {
                            categoryColor = CategoryBlue;
                        }
                    } else if (calendarData.CallStatus == "saved__v") {
                        if (string.IsNullOrEmpty(calendarData.CallData.sample_card__v)) {
                            categoryColor = CategoryTeal;
                        } else {
                            categoryColor = CategoryTeal;
                        }
                    } else if (calendarData.CurrentDate.Date < DateTime.Today) {
                        categoryColor = CategoryRed;
                    } else if (string.IsNullOrEmpty(calendarData.CallData.color__v) == false) {
                        // A stored color__v that is not one of the recognized constants translates
                        // to the null CategoryDefault.
                        categoryColor = ColorUtils.TranslateCustomColor(calendarData.CallData.color__v);
                    } else {
                        // TranslateCustomColor returns null for the null CategoryDefault, so this
                        // branch yields null.
                        categoryColor = ColorUtils.TranslateCustomColor(CategoryDefault);
                    }
                    break;
                case EnumCalendarDataType.time_off_territory__v:
                    categoryColor = CategoryMaroon;
                    break;
                case EnumCalendarDataType.external_calendar_event__v:
                    categoryColor = CategoryBlue;
                    break;
                case EnumCalendarDataType.medical_event__v:
                    categoryColor = CategoryPurple;
                    break;
                case EnumCalendarDataType.sent_email__v:
                    categoryColor = CategoryPeach;
                    break;
                case EnumCalendarDataType.medical_inquiry__v:
                    categoryColor = CategoryOlive;
                    break;
                case EnumCalendarDataType.multichannel_activity__v:
                    categoryColor = CategoryOlive;
                    break;
            }
            return categoryColor;
        }

        /// <summary>
        /// Builds an AgendaItemToBrushConverter filled with one of three sets of resource brushes
        /// and lets it choose the brush for the item. Selection takes precedence, so isBorder has
        /// no effect when isSelected is true.
        /// </summary>
        public static Brush GetCalendarItemSunriseBrush(VMCalendarItem calendarData, bool isBorder, bool isSelected = false) {
            var agendaConvertor = new AgendaItemToBrushConverter();
            if (isSelected) {
                agendaConvertor.PlannedCallBrush = GetApplicationBrush("PlannedCallSelectedBrush");
                agendaConvertor.PlannedInThePastCallBrush = GetApplicationBrush("PlannedInThePastCallSelectedBrush");
                agendaConvertor.SavedCallBrush = GetApplicationBrush("SavedCallSelectedBrush");
                agendaConvertor.SavedInThePastCallBrush = GetApplicationBrush("SavedInThePastCallSelectedBrush");
                agendaConvertor.SubmittedCallBrush = GetApplicationBrush("SubmittedCallSelectedBrush");
                agendaConvertor.TimeOffTerritoryBrush = GetApplicationBrush("TimeOffTerritorySelectedBrush");
                agendaConvertor.SFDCBrush = GetApplicationBrush("SFDCSelectedBrush");
                agendaConvertor.MedicalEventsBrush = GetApplicationBrush("MedicalEventsSelectedBrush");
                agendaConvertor.UnassignedPresentationsBrush = GetApplicationBrush("UnassignedPresentationSelectedBrush");
                agendaConvertor.SentEmailBrush = GetApplicationBrush("SentEmailSelectedBrush");
                agendaConvertor.MedicalInquiryBrush = GetApplicationBrush("MedicalInquirySelectedBrush");
                agendaConvertor.CallCycleBrush = GetApplicationBrush("CallCycleSelectedBrush");
                // The external calendar event brush is plain white here, as in the default set.
                agendaConvertor.ExternalCalendarEventBrush = GetApplicationBrush("White");
            } else if (isBorder) {
                agendaConvertor.PlannedCallBrush = GetApplicationBrush("PlannedCallBorderBrush");
                agendaConvertor.PlannedInThePastCallBrush = GetApplicationBrush("PlannedInThePastCallBorderBrush");
                agendaConvertor.SavedCallBrush = GetApplicationBrush("SavedCallBorderBrush");
                agendaConvertor.SavedInThePastCallBrush = GetApplicationBrush("SavedInThePastCallBorderBrush");
                agendaConvertor.SubmittedCallBrush = GetApplicationBrush("SubmittedCallBorderBrush");
                agendaConvertor.TimeOffTerritoryBrush = GetApplicationBrush("TimeOffTerritoryBorderBrush");
                agendaConvertor.SFDCBrush = GetApplicationBrush("SFDCBorderBrush");
                agendaConvertor.MedicalEventsBrush = GetApplicationBrush("MedicalEventsBorderBrush");
                agendaConvertor.UnassignedPresentationsBrush = GetApplicationBrush("UnassignedPresentationBorderBrush");
                agendaConvertor.SentEmailBrush = GetApplicationBrush("SentEmailBorderBrush");
                agendaConvertor.MedicalInquiryBrush = GetApplicationBrush("MedicalInquiryBorderBrush");
                agendaConvertor.CallCycleBrush = GetApplicationBrush("CallCycleBorderBrush");
                // Only the border set uses the item's own external calendar brush, and only this
                // set turns on CheckUserDefinedBrush.
                agendaConvertor.ExternalCalendarEventBrush = calendarData.ExternalCalendarBorderBrush;
                agendaConvertor.CheckUserDefinedBrush = true;
            } else {
                agendaConvertor.PlannedCallBrush = GetApplicationBrush("PlannedCallBrush");
                agendaConvertor.PlannedInThePastCallBrush = GetApplicationBrush("PlannedInThePastCallBrush");
                agendaConvertor.SavedCallBrush = GetApplicationBrush("SavedCallBrush");
                agendaConvertor.SavedInThePastCallBrush = GetApplicationBrush("SavedInThePastCallBrush");
                agendaConvertor.SubmittedCallBrush = GetApplicationBrush("SubmittedCallBrush");
                agendaConvertor.TimeOffTerritoryBrush = GetApplicationBrush("TimeOffTerritoryBrush");
                agendaConvertor.SFDCBrush = GetApplicationBrush("SFDCBrush");
                agendaConvertor.MedicalEventsBrush = GetApplicationBrush("MedicalEventsBrush");
                agendaConvertor.UnassignedPresentationsBrush = GetApplicationBrush("UnassignedPresentationBrush");
                agendaConvertor.SentEmailBrush = GetApplicationBrush("SentEmailBrush");
                agendaConvertor.MedicalInquiryBrush = GetApplicationBrush("MedicalInquiryBrush");
                agendaConvertor.CallCycleBrush = GetApplicationBrush("CallCycleBrush");
                agendaConvertor.ExternalCalendarEventBrush = GetApplicationBrush("White");
            }
            // The converter is called with null target type, parameter and language; a result that
            // is not a Brush comes back as null.
            return agendaConvertor.Convert(calendarData, null, null, null) as Brush;
        }

        /// <summary>
        /// Parses hex color text into a solid brush. Null or whitespace returns null; text shorter
        /// than six digits after removing '#' throws from Substring, and non-hex digits throw
        /// FormatException from byte.Parse.
        /// </summary>
        public static Brush HexToBrush(string hex) {
            if (string.IsNullOrWhiteSpace(hex)) {
                return null;
            }
            // Every '#' is removed, not only a leading one.
            hex = hex.Replace("#", string.Empty);
            byte a = 255;
            int startIndex = 0;
            // Eight digits are read as AARRGGBB, so alpha comes first; any other length keeps full
            // opacity and reads only the first six digits, so a seventh digit is ignored.
            if (hex.Length == 8) {
                a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                startIndex = 2;
            }
            // Worked example: "#80FF8800" gives a = 128, r = 255, g = 136, b = 0, while "#FF8800"
            // gives the same color with a = 255.
            byte r = byte.Parse(hex.Substring(startIndex, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(startIndex + 2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(startIndex + 4, 2), System.Globalization.NumberStyles.HexNumber);
            return new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(a, r, g, b));
        }
    }
}
