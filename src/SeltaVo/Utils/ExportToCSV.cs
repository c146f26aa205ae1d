/*
 * Builds CSV text from the accounts in a view model, writes it as a UTF-8 file in the temp folder
 * and opens it with the system's Open With picker. ExportListViewToCSV walks the header columns
 * once for the header row and again for each account, with MakeValueCsvFriendly quoting each cell.
 * The file name is the selected view's name with invalid characters replaced, followed by the
 * current date. ExportToFile is async void and is not awaited, so the export method returns before
 * the file is written or launched.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SeltaVo.Localization;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using Windows.Storage;
using Windows.System;
using WinRT.Interop;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Utils
{
    class ExportToCSV
    {   
        public static void ExportListViewToCSV(VMAccounts vm)
        {
            StringBuilder sb = new StringBuilder();
            // Columns run from index 1 to Count - 1, so column 0 is not exported. The count comes
            // from vm.HeaderData, while each column is looked up through
            // MyAccountValueConverter.HeaderData.
            for (int i = 1; i < vm.HeaderData.DataHeader.Count(); i++)
            {
                HeaderColumn col = MyAccountValueConverter.HeaderData.GetHeaderColumnByIndex(i);
                if (!string.IsNullOrEmpty(col.TextParentOrChild))
                {
                    // The quoted field contains a newline, so this header cell shows on two lines:
                    // the parent or child text, then the original text.
                    sb.Append("\"" + Escape(col.TextParentOrChild) + Environment.NewLine + Escape(col.TextOriginal) + "\"").Append(",");
                }
                else
                {
                    sb.Append("\"" + Escape(col.TextOriginal) + "\"").Append(",");
                }
            }
            sb.Remove(sb.Length - 1, 1).AppendLine();

            if(!vm.IsChildAccount)
            {
                // foreach casts each element to the named type, so IsChildAccount has to match the
                // kind of objects in vm.Accounts.
                foreach (SeltaVo.ViewModel.MyAccounts.AccountDetail ad in vm.Accounts)
                {
                    for (int i = 1; i < vm.HeaderData.DataHeader.Count(); i++)
                    {
                        HeaderColumn col = MyAccountValueConverter.HeaderData.GetHeaderColumnByIndex(i);
                        sb.Append(MakeValueCsvFriendly(col, ad)).Append(",");
                    }
                    sb.Remove(sb.Length - 1, 1).AppendLine();
                }
            }
            else
            {
                foreach (ChildAccountDetail ca in vm.Accounts)
                {
                    for (int i = 1; i < vm.HeaderData.DataHeader.Count(); i++)
                    {
                        HeaderColumn col = MyAccountValueConverter.HeaderData.GetHeaderColumnByIndex(i);
                        sb.Append(MakeValueCsvFriendly(col, ca)).Append(",");
                    }
                    sb.Remove(sb.Length - 1, 1).AppendLine();
                }
            }

            // Builds a regex character class from every character that
            // Path.GetInvalidFileNameChars reports, so a view named Q1/Q2 becomes Q1_Q2.
            var regexSearch = new StringBuilder("[")
                .Append(Regex.Escape(new string(Path.GetInvalidFileNameChars())))
                .Append(@"]")
                .ToString();
            var r = new Regex(regexSearch, RegexOptions.Singleline);

            ExportToFile(r.Replace(vm.SelectedDataView.ViewDefn.ViewName, "_") + " - " + DateTime.Now.ToString("MMM dd, yyyy") + ".csv", sb.ToString());
        }

        static async void ExportToFile(string path, string contents)
        {
            // GenerateUniqueName gives the file a different name when one with the same name
            // already exists, instead of overwriting it.
            var folder = await StorageFolder.GetFolderFromPathAsync(Path.GetTempPath());
            StorageFile storageFile = await folder.CreateFileAsync(path, CreationCollisionOption.GenerateUniqueName);
            
            await FileIO.WriteTextAsync(storageFile, contents, Windows.Storage.Streams.UnicodeEncoding.Utf8);
            // Ties the options to the app window handle so the launcher's picker has an owner
            // window.
            LauncherOptions options = InitializeWithWindow(new LauncherOptions());
            options.DisplayApplicationPicker = true;
            await Launcher.LaunchFileAsync(storageFile, options);
        }

        private static LauncherOptions InitializeWithWindow(LauncherOptions obj)
        {
            WinRT.Interop.InitializeWithWindow.Initialize(obj, App.WindowHandle);
            return obj;
        }

        static string MakeValueCsvFriendly(SeltaVo.ViewModel.HeaderColumn col, object ad)
        {
            string stringFromColumPropertyValue;
            switch (col.FieldInfo.Type)
            {
                case FieldType.Date:
                    // A value that is not a DateTime, such as null, becomes an empty quoted field.
                    // Date strings are not passed through Escape.
                    if ((col.GetValue(ad) is DateTime valueAsDateTime))
                        stringFromColumPropertyValue = LocalizationUtils.DateToString(valueAsDateTime);
                    else
                        stringFromColumPropertyValue = "";
                    break;
                case FieldType.DateTime:
                    if ((col.GetValue(ad) is DateTime valueAsDatetime))
                        stringFromColumPropertyValue = LocalizationUtils.DatetimeToString(valueAsDatetime, CultureInfo.InvariantCulture, true);
                    else
                        stringFromColumPropertyValue = "";
                    break;
                default:
                    stringFromColumPropertyValue = col.GetValueString(ad);

                    //Extract value from HYPERLINK formula
                    if (col.FieldInfo.FormulaField == true
                        && col.FieldInfo.Formula != null 
                        && col.FieldInfo.Formula.Contains("HYPERLINK"))
                        stringFromColumPropertyValue = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ExtractHtmlLinkValue(stringFromColumPropertyValue); 

                    // Only quotes need doubling, because the returned field is wrapped in quotes
                    // that keep commas and newlines inside it.
                    stringFromColumPropertyValue = Escape(stringFromColumPropertyValue);
                    break;
            }


            return "\"" + stringFromColumPropertyValue + "\"";
        }

        static string Escape(string s)
        {
            if (s == null)
                return null;
            // Doubles every quote, so say "hi" becomes say ""hi"". A null value is returned as
            // null, which concatenates as an empty string.
            return s.Replace("\"", "\"\"");
        }
    }
}
