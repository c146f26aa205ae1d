/*
 * Runs a named callback with an argument given as a string or a StringBuilder, and EntryPoints
 * lists callers by position.
 */
using Microsoft.UI.Xaml.Controls;
using System.Text;
using System.Text.Json;
using WinRT.Interop;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public interface IJavaScriptHelpersManager
    {
        void RunCallBack(string callBackFunctionName, string callBackArg);
        /// <summary>
        /// Lets callers hand over a built argument without calling ToString first.
        /// </summary>
        void RunCallBack(string callBackFunctionName, StringBuilder callBackArg);
    }

    /// <summary>
    /// Unknown is 0, so default(EntryPoints) is Unknown.
    /// </summary>
    public enum EntryPoints
    {
        Unknown,
        CLM,
        Orders,
        KOL_Profile,
        Account_Reports,
        Remote_Meeting,
        Account_Plan,
        Territory_Insights,
        Account_Profile_Override,
        Inventory_Monitoring,
        Suggestions,
        TopLevel,
        PreCall
    }
}
