/*
 * Builds the HTML and JavaScript that turn numbered placeholders in an email body into CKEditor
 * rich-text editors inside a WebView2, and pulls their contents back out. GetRichEditCtrlHtml
 * emits a textarea for each token and records the token and its element id in the mapping. GetHtml
 * then injects a script header, generated from that mapping, before "</head>". After the page
 * loads, WebViewGotFocus runs the generated AddCKEditorFunc once, and TriggerToGetCtlsData runs
 * the generated getter, which sends each editor's text back prefixed with its token. Clear resets
 * the run-once flag and, optionally, the mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.Email
{
	internal class AddCKEditorControl
	{
		/// <summary>
		/// Token 3 becomes "RichEdCtlCkeNumber3". That one string serves as the textarea id and
		/// name, the suffix of the JS variable instx, and the CKEDITOR.instances key.
		/// </summary>
		const string _editorName = "RichEdCtlCkeNumber{0}";

		/// <summary>
		/// Wraps the textarea in a paragraph whose id and class are the editor id plus "Pos".
		/// </summary>
		const string _textAreaWithInParagraph =
"<p id='{0}Pos' class='{0}Pos'><div><p><textarea id='{0}' name='{0}'>{1}</textarea></p></div> </p>";

		const string _textArea = "<textarea id='{0}' name='{0}'>{1}</textarea>";

		public Dictionary<int, string> Mapping
		{
			get
			{
				return _mapping;
			}
		}

		public List<string> AdditionalStyleElements
		{
			get
			{
				return _AdditionalStyleElements;
			}
		}

		/// <summary>
		/// Stores the id for tokenIndex in the mapping, replacing any earlier entry for the same
		/// token, then returns the markup. Call it before GetHtml, because the header scripts are
		/// generated from whatever the mapping holds at that moment.
		/// </summary>
		public string GetRichEditCtrlHtml(string textData, int tokenIndex, int maxChars, bool addBR = true, bool addP = true)
		{
			var title = string.Format(_editorName, tokenIndex);

			_mapping[tokenIndex] = title;

			var newText = addP
				? string.Format(_textAreaWithInParagraph, title, textData)
				: string.Format(_textArea, title, textData);

			if (addBR)
			{
				newText = "</br></br>" + newText;
			}

			return newText;
		}

		/// <summary>
		/// The flag is set before the await, so a second focus event during the script call does
		/// not start it again. It stays set until Clear, and exceptions from the call are
		/// discarded.
		/// </summary>
		public async Task WebViewGotFocus(WebView2 wv)
		{
			try
			{
				if (wv is not null && _mapping.Count > 0 && !_once)
				{
					_once = true;
					await wv.ExecuteScriptAsync("AddCKEditorFunc()");
				}
			}
			catch
			{
			}
		}

		public const string GET_ALL_DATA_FUNC_NAME = "GetAddCKEditorControlContents";

		/// <summary>
		/// The editor contents do not come back as the script result; each one arrives separately
		/// through window.external.notify. Failures are logged.
		/// </summary>
		public async Task TriggerToGetCtlsData(WebView2 webView)
		{
			try
			{
				if (webView is not null && _mapping.Count > 0)
				{
					await webView.ExecuteScriptAsync(GET_ALL_DATA_FUNC_NAME + "()");
				}
			}
			catch (Exception x)
			{
				Logger.WriteException("TriggerToGetCtlsData", x);
			}
		}

        readonly Dictionary<int, string> _mapping = new();

		readonly List<string> _AdditionalStyleElements = new List<string>();

		/// <summary>
		/// Returns the input unchanged when it is blank, when no editors are registered, or when it
		/// has no "&lt;/head&gt;". Otherwise it inserts the header just before the first
		/// "&lt;/head&gt;".
		/// </summary>
		public string GetHtml(string originalHtml)
		{
			if (string.IsNullOrWhiteSpace(originalHtml) || _mapping.Count == 0)
			{
				return originalHtml;
			}

			var headIndex = originalHtml.IndexOf("</head>");

			if (headIndex < 0)
			{
				return originalHtml;
			}

			return originalHtml.Insert(headIndex, GetHeaderHtml());
		}

		public string GetHeaderHtml()
		{
			var doctype = "<!DOCTYPE html>";
			var includeCKEditor = IncludeCKEditorScript();

			var style = AddStyle();

			var retrieveDataFunc = GetDataAndNotifyBack();
			var triggerCKEditor = AddTriggerCkEditorsFunction();
			var pasteTextAndHtml = BuildPasteFunctions();

			return doctype
				+ includeCKEditor
				+ style
				+ retrieveDataFunc
				+ triggerCKEditor
				+ pasteTextAndHtml;
		}

		string IncludeCKEditorScript()
		{
			return 
@"
<meta charset=""utf-8"">
<script src='http://HomeFolder/assets/ckeditor/ckeditor.js'></script>
";
		}

		/// <summary>
		/// Each AdditionalStyleElements entry is appended verbatim with no separator, so each must
		/// be a complete CSS rule.
		/// </summary>
		string AddStyle()
		{
			var sb = new StringBuilder
				(".cke_textarea_inline {margin-left:auto; margin-right:auto; margin-top:-12px; padding: 5px; height: 180px; width:100%; overflow: auto; border: 1px solid gray; -webkit-appearance: textfield;}\n");

			foreach (var str in AdditionalStyleElements)
			{
				sb.Append(str);
			}

			return $@"<style>
{sb.ToString()}</style>
";
		}

		/// <summary>
		/// For each editor, CKEDITOR.replace creates an instance. Its blur handler sets the data
		/// back to what getData returns. Its change handler sends the token and HTML to the host.
		/// Its instanceReady handler removes indentation and line breaks from the output of block,
		/// list and table elements. The doubled braces are format escapes for literal JS braces.
		/// </summary>
		string AddTriggerCkEditorsFunction()
		{
			var creator =
@"var instx{0} = CKEDITOR.replace('{0}');
";

			var blur =
@"if (instx{0} != null) {{ instx{0}.on('blur', function (e) {{ var data = CKEDITOR.instances.{0}.getData(); CKEDITOR.instances.{0}.setData(data); }}); }}
";

			// Here {1} is the token, so token 3 produces variable ckedd3_3 and a message of "3_"
			// followed by the editor HTML.
			var change =
@"if (instx{0} != null) {{ instx{0}.on('change', function (e) {{ var ckedd{1}_{1} = '{1}_' +  CKEDITOR.instances.{0}.getData(); window.external.notify(ckedd{1}_{1}); }}); }}
";

			var ready =
				@"if (instx{0} != null) {{ instx{0}.on('instanceReady', function() {{ var writer = this.dataProcessor.writer; writer.indentationChars = ''; writer.lineBreakChars = ''; var dtd = CKEDITOR.dtd; for (var el in CKEDITOR.tools.extend({{}}, dtd.$nonBodyContent, dtd.$block, dtd.$listItem, dtd.$tableContent, dtd.$list)) {{ writer.setRules(el, {{ indent: false, breakBeforeOpen: false, breakAfterOpen: false, breakBeforeClose: false, breakAfterClose: false }}); }} }}); }}
";

			var startUpSetting = 
@"CKEDITOR.config.startupFocus = true;
CKEDITOR.disableAutoInline = true;
";

			var strCreateData = creator + blur + change + ready;

			var str = string.Empty;

			// Enumerable.Reverse walks the dictionary in reverse of its enumeration order.
			foreach (var kvp in _mapping.Reverse())
			{
				str += string.Format(strCreateData, kvp.Value, kvp.Key);
			}

			// The startup settings come first in the function body, so they are set before any
			// replace call runs.
			return $@"
<script type='text/javascript'>
function AddCKEditorFunc() {{
{startUpSetting}{str}}};
</script>
";
		}

		/// <summary>
		/// Emits one statement per editor. For example, token 3 with id RichEdCtlCkeNumber3 sends
		/// "3_" followed by that instance's getData, so the token is the text before the first
		/// underscore.
		/// </summary>
		string GetDataAndNotifyBack()
		{
			var getDataAndNotifyBackRichEditCkeStuff = "var ckedd{0} = '{0}_' +  CKEDITOR.instances.{1}.getData(); window.external.notify(ckedd{0});";

			var sb = new StringBuilder();

			foreach (var kvp in _mapping)
			{
				sb.AppendLine(string.Format(getDataAndNotifyBackRichEditCkeStuff, kvp.Key, kvp.Value));
			}

			return $@"
<script type='text/javascript'>
 function {GET_ALL_DATA_FUNC_NAME}() {{ {sb.ToString()} }};
</script>
";
		}

		/// <summary>
		/// pasteHTMLCtl inserts at the first selection range when there is one, and otherwise uses
		/// a plain insertHtml. Host scripts reach these functions by the names in PASTEHTMLNAME and
		/// PASTETEXTNAME.
		/// </summary>
		string BuildPasteFunctions()
		{
			var builder = new StringBuilder();

			builder.AppendLine();
			builder.AppendLine("<script type='text/javascript'>");

			var pasteTextCtl = @"
    function pasteTextCtl (ctrlName, textToPaste)
    {{
        CKEDITOR.instances[ctrlName].insertText(textToPaste);
    }}
";

			var pasteHTMLCtl = @"
    function pasteHTMLCtl (ctrlName, htmlToPaste)
    {{
        var sel = CKEDITOR.instances[ctrlName].getSelection();
        if (sel == null)
        {{
            CKEDITOR.instances[ctrlName].insertHtml(htmlToPaste);
        }}
        else
        {{
            var ranges = sel.getRanges();
            if (ranges == null)
            {{
                CKEDITOR.instances[ctrlName].insertHtml(htmlToPaste);
            }}
            else if (ranges.length ==0)
            {{
                CKEDITOR.instances[ctrlName].insertHtml(htmlToPaste);
            }}
            else
            {{
                CKEDITOR.instances[ctrlName].insertHtml(htmlToPaste,'html',ranges[0]);
            }}

        }}
        
    }}
";

			builder.Append(pasteTextCtl);
			builder.Append(pasteHTMLCtl);

			builder.AppendLine("</script>");
			builder.AppendLine();

			return builder.ToString();
		}

		public const string PASTEHTMLNAME = "pasteHTMLCtl";
		public const string PASTETEXTNAME = "pasteTextCtl";

		public bool IsRichEditToken(int token)
		{
			return _mapping.Keys.Contains(token);
		}

		/// <summary>
		/// Clear(false) keeps the registered editors but lets WebViewGotFocus run AddCKEditorFunc
		/// again.
		/// </summary>
		public void Clear(bool clearMapping)
		{
			if (clearMapping)
			{
				_mapping.Clear();
			}

			_once = false;
		}

		bool _once = false;
	}
}
