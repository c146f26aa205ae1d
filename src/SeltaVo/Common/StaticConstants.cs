/*
 * Holds shared UI constants: strings that name styles and control templates, and four fixed, fully
 * opaque colors. Every member is static, so values are read without an instance.
 */
using Windows.UI;

using SeltaVo.Service;

namespace SeltaVo.Common
{
    /// <summary>
    /// With no access modifier the class is internal to this assembly. Its fields are static but
    /// not readonly.
    /// </summary>
    class StaticConstants
    {
        #region UI
        /// <summary>
        /// Each string field here holds a value equal to its own name, except the four app bar
        /// button fields.
        /// </summary>
        public static string TortenexTitleTextStyle = "TortenexTitleTextStyle";
        public static string TortenexTextBox = "TortenexTextBox";
        public static string TortenexListBoxItemStyle = "TortenexListBoxItemStyle";
        public static string TortenexListBox = "TortenexListBox";
        public static string TortenexComboBoxItemContainerStyle = "TortenexComboBoxItemContainerStyle";
        public static string TortenexComboBox = "TortenexComboBox";
        public static string PageFieldComboBoxStyle = "PageFieldComboBoxStyle";
        public static string TortenexComboBoxControlTemplate = "TortenexComboBoxControlTemplate";
        public static string TortenexCheckBox = "TortenexCheckBox";
        public static string TortenexRadioButton = "TortenexRadioButton";
        /// <summary>
        /// The app bar fields map to differently named styles; for example,
        /// TortenexPageAppBarDeleteButton holds "DiscardAppBarButtonStyle". When renaming, search
        /// by the string value.
        /// </summary>
        public static string TortenexPageAppBarSaveButton = "SaveAppBarButtonStyle";
        public static string TortenexPageAppBarCancelButton = "CancelAppBarButtonStyle";
        public static string TortenexPageAppBarEditButton = "EditAppBarButtonStyle";
        public static string TortenexPageAppBarDeleteButton = "DiscardAppBarButtonStyle";
        public static string TortenexPageHeadingTextStyle = "TortenexPageHeadingTextStyle";

        //Constant colors
        public static Color White = Color.FromArgb(255, 255, 255, 255);
        /// <summary>
        /// FromArgb takes alpha first, and every color here uses 255 for full opacity.
        /// </summary>
        public static Color Red = Color.FromArgb(255, 255, 0, 0);
        public static Color Yellow = Color.FromArgb(255, 255, 255, 0);
        /// <summary>
        /// Green is the mid-tone (34, 139, 34), not pure (0, 255, 0).
        /// </summary>
        public static Color Green = Color.FromArgb(255, 34, 139, 34);
        #endregion
    }
}
