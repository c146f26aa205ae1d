/*
 * Handles string messages posted by the WebView2 email preview page and routes each one by its
 * content. Prefix checks run first: external link notices, unsubscribe clicks, fragment reordering
 * and removal, and paste requests that copy clipboard content back into the page. Any other
 * message is read as "index_value" and updates that custom input for the current TemplateId. The
 * update then reruns validation and, for custom text fields, sets or clears the field's error
 * marker in the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using Tortenex.CrmDesktop.Services.VaultService;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Utils;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.View.UIControl;
using SeltaVo.ViewModel.Email.EmailFragment;
using SeltaVoData.DataModels.Email;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using SeltaVoData.DataModels;
using SeltaVoData.DataModels.Loe;
using Microsoft.Web.WebView2.Core;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        #region Event Handlers

        internal async void Webviewer_ScriptNotify(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Non-string messages give null here and are ignored.
            var msg = e.TryGetWebMessageAsString();
            if (msg == null)
                return;

            if (msg.StartsWith(ExternalAnchorLink.ExternalAnchorLinkMsgSignature))
            {
                // The signature prefix is stripped so only the link text reaches the notice.
                ShowCannotNavigateVaultLinkMessage(msg.Replace(ExternalAnchorLink.ExternalAnchorLinkMsgSignature, string.Empty));
                return;
            }

            if (msg == "unsubscribe_product_link")
                return;

            if (msg.StartsWith("updateDocOrder_"))
            {
                // For "updateDocOrder_a,b,c" this yields "a,b,c", which splits into the ids in
                // their new page order.
                var split = msg.Split('_')[1];
                var fragIds = split.Split(',');
                ObservableCollection<IEmailFragmentSummary> fragments = new ObservableCollection<IEmailFragmentSummary>();
                // The collection is rebuilt in the page's order, so any selected fragment whose id
                // is absent from the message is dropped.
                foreach (string id in fragIds)
                {
                    var fragment = _SelectedFragments.Where(x => x.Id.Equals(id)).FirstOrDefault();
                    if (fragment != null)
                        fragments.Add(fragment);
                }
                _SelectedFragments = fragments;
                return;
            }

            if (msg.StartsWith("RemoveFragmentClicked_"))
            {
                // For "RemoveFragmentClicked_7" the id compared against fragments is "7".
                var idSplit = msg.Split('_');
                var fragmentToRemove = _SelectedFragments.Where(x => x.Id.Equals(idSplit[1])).FirstOrDefault();
                _SelectedFragments.Remove(fragmentToRemove);

                // Validation runs before the HTML is rebuilt, so the regenerated preview reflects
                // the smaller selection.
                RunValidation();
                UpdateHtml();
                return;
            }

            if (msg.StartsWith("Paste"))
            {
                try
                {
                    // The split makes at most two parts, so "Paste_ctl_1" gives the control id
                    // "ctl_1" with its own underscore kept.
                    var parts = msg.Split(new[] { "_" }, 2, StringSplitOptions.None);
                    if (parts.Length <= 1 || string.IsNullOrWhiteSpace(parts[1])) return;

                    var dataPackageView = Clipboard.GetContent();
                    var webView2 = sender as Microsoft.UI.Xaml.Controls.WebView2;

                    // HTML takes priority over plain text when the clipboard holds both.
                    if (dataPackageView.Contains(StandardDataFormats.Html))
                    {
                        var htmlContent = await dataPackageView.GetHtmlFormatAsync();
                        if (!string.IsNullOrEmpty(htmlContent))
                        {
                            // GetStaticFragment takes only the fragment part of the clipboard HTML
                            // format, leaving out its header.
                            var strippedContent = HtmlFormatHelper.GetStaticFragment(htmlContent);
                            if (!string.IsNullOrEmpty(strippedContent))
                            {
                                // The page script receives the target control id and the content
                                // to insert.
                                await webView2.ExecuteScriptFunctionAsync("pasteHTMLCtl", parts[1], strippedContent);
                            }
                        }
                    }
                    else if (dataPackageView.Contains(StandardDataFormats.Text))
                    {
                        var textContent = await dataPackageView.GetTextAsync();
                        if (!string.IsNullOrEmpty(textContent))
                        {
                            await webView2.ExecuteScriptFunctionAsync("pasteTextCtl", parts[1], textContent);
                        }
                    }
                }
                catch
                {
                    // Catching all exceptions and fail quietly.
                }

                return;
            }

            // As with paste, "3_a_b" gives index 3 and the value "a_b".
            var split2 = msg.Split(new[] { "_" }, 2, StringSplitOptions.None);
            var index = -1;
            // A message that does not start with a number, or that has no underscore, is ignored.
            if (!int.TryParse(split2[0], out index) || split2.Length < 2)
                return;
            if (index < 0)
                return;

            // Custom inputs are stored per template, so only the current TemplateId's list is
            // touched.
            List<(CustomInputType, string)> customInputDataList = null;
            _customInputData.TryGetValue(TemplateId, out customInputDataList);

            // check if customInput list exists
            if (customInputDataList == null)
            {
                return;
            }

            // Rich edit tokens keep the raw value, while other inputs are URL-unescaped, so
            // "Hello%20World" becomes "Hello World".
            customInputDataList[index] = (customInputDataList[index].Item1, _addRichEdit.IsRichEditToken(index) ? split2[1] : Uri.UnescapeDataString(split2[1]));
            
            RunValidation();

            // This reads _customInputValid after RunValidation has run on the new value.
            if (_customTextIndices.Contains(index))
            {
                List<bool> customInputValid = null;
                _customInputValid.TryGetValue(TemplateId, out customInputValid);

                // check if customInput list exists
                if (customInputValid == null)
                {
                    return;
                }

                // An index of 3 gives "CustomText_3", which the page scripts use to find the
                // field.
                var msgId = "CustomText_" + index.ToString();
                // Webviewer is read once into a local, so the null check and the script calls use
                // the same instance.
                var webviewer = Webviewer;
                if (webviewer != null)
                {
                    try
                    {
                        if (customInputValid[index])
                        {
                            await webviewer.ExecuteScriptFunctionAsync("ClearCustomText", msgId);
                        }
                        else
                        {
                            await webviewer.ExecuteScriptFunctionAsync("CustomTextError", msgId);
                        }
                    }
                    catch (Exception)
                    {}
                }
            }
        }
        #endregion
    }
}
