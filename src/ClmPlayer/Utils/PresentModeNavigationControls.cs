/*
 * Turns keyboard input and messages posted from page script into navigation Actions for a
 * presentation, and passes each one to an INavigationActionTarget. Host key events go through
 * ProcessNaviKey. Page events come from a script built by GetInjectableJS or
 * GetRemoteClmInjectableJS, which posts JSON strings with a command and a param;
 * ProcessNaviJSRequest parses and maps them. Both paths end in ProcessNaviAction on the same
 * target, and CleanUp drops that target.
 */
using System;
using System.Collections.Generic;
using ClmPlayer.ViewModel;
using Newtonsoft.Json;
using MelneDor.Common.Wrappers;
using Windows.System;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.DisplayFunctions;

namespace ClmPlayer.Utils
{
    public class PresentModeNavigationControls : IPresentModeNavigationControls
    {
        private ILogWrapper _logger;
        private INavigationActionTarget _actionTarget;

        /// <summary>
        /// These command strings are shared with the injected scripts, and each must match the
        /// literal the script posts. Only contextMenu, keyDown and mousemove are posted by the
        /// scripts built here; the others are accepted from any other sender that uses the same
        /// message format.
        /// </summary>
        private const string _actionContextMenu = "contextMenu";
        private const string _actionKeyDown = "keyDown";
        private const string _actionPrevSlide = "prevSlide";
        private const string _actionNextSlide = "nextSlide";
        private const string _actionLastSlide = "lastSlide";
        private const string _actionExitPresentMode = "exitPresentMode";
        private const string _actionMouseMove = "mousemove";

        private const VirtualKey _keyOemPlus = (VirtualKey)187;
        private const VirtualKey _keyOemMinus = (VirtualKey)189;
        
        /// <summary>
        /// The script hardcodes param as the key-code field name, while the command key is
        /// interpolated from COMMAND_NAME, so renaming COMMAND_PARAM_NAME also needs the script
        /// text changed.
        /// </summary>
        private string COMMAND_NAME = "command";
        private string COMMAND_PARAM_NAME = "param";

        public PresentModeNavigationControls(INavigationActionTarget actionTarget,
                                             ILogWrapper logger)
        {
            _actionTarget = actionTarget;
            _logger = logger;
        }

        public bool ProcessNaviKey(VirtualKey key,
                                   VirtualKeyModifiers modifierKeys,
                                   Actions[] allowedActions = null)
        {
            // Tests only the Control bit, so Ctrl+Shift+S still counts as Control held; any other
            // key with Control held maps to Actions.None.
            var ctrlDown = (modifierKeys & VirtualKeyModifiers.Control) == VirtualKeyModifiers.Control;
            var action = Actions.None;

            if (ctrlDown)
            {
                if (key == VirtualKey.S)
                {
                    action = Actions.SlideTray;
                }
            }
            else
            {
                switch (key)
                {
                    case VirtualKey.Enter:
                        action = Actions.FocusedSlide;
                        break;
                    case VirtualKey.Escape:
                        action = Actions.Exit;
                        break;
                    case VirtualKey.Left:
                    case VirtualKey.Up:
                        action = Actions.PreviousSlide;
                        break;
                    case VirtualKey.Right:
                    case VirtualKey.Down:
                        action = Actions.NextSlide;
                        break;
                    case VirtualKey.Application:
                        action = Actions.ContextMenu;
                        break;

                    default:
                        break;
                }
            }

            // The set of allowed actions was given and it does not include the derived action
            if (allowedActions?.Length > 0 && !allowedActions.ToHashSet().Contains(action))
            {
                // A null or empty allowedActions skips this filter. With a filter, an unmapped key
                // yields Actions.None and is rejected unless None itself is listed; for example,
                // Enter with allowedActions {NextSlide} returns false without reaching the target.
                return false;
            }

            // Without a filter, even Actions.None reaches the target, which decides what it means
            // and supplies the return value.
            return _actionTarget.ProcessNaviAction(action);
        }

        public void CleanUp()
        {
            // Drops the only reference to the target; a later ProcessNaviJSRequest call then fails
            // inside its try block, logs the error and returns false.
            _actionTarget = null;
        }

        public string GetInjectableJS()
        {
            // The script is wrapped in eval with double quotes, so the script text must use only
            // single quotes inside. It adds capture-phase listeners on window for contextmenu,
            // keydown and mousemove, and each posts a JSON string through
            // window.chrome.webview.postMessage; a right-arrow press, for example, posts
            // {"command":"keyDown","param":39} and stops further propagation. Doubled braces in
            // the interpolated parts emit single braces, and the trailing pair closes
            // OnWindowMouseMove.
            return "eval(\"" +
                "function SetupNaviTriggersCLM(){" +
                     "  var elem = document.body;" +
                     "  SetupEventCLM( window, 'contextmenu', true, OnNaviTriggersCLMContextMenu);" +
                     "  SetupEventCLM( window, 'keydown', true, OnNaviTriggersCLMKeyDown);" +
                     "  SetupEventCLM( window, 'mousemove', true, OnWindowMouseMove);" +
                     "}" +
                     "function SetupEventCLM( elem, event, useCapture, handler ){" +
                     "  elem.removeEventListener( event, handler, useCapture );" +
                     "  elem.addEventListener( event, handler, useCapture );" +
                     "}" +

                     "SetupNaviTriggersCLM();" +

                     "function OnNaviTriggersCLMContextMenu(){" +
                     $"  window.chrome.webview.postMessage( JSON.stringify({{ {COMMAND_NAME}: '{_actionContextMenu}' }}) );" +
                     "};" +

                     "function OnNaviTriggersCLMKeyDown( e ){" +
                     $"  window.chrome.webview.postMessage( JSON.stringify({{ {COMMAND_NAME}: '{_actionKeyDown}', param: e.keyCode }}) );" +
                     "  e.cancelBubble = true;" +
                     "};" +
                     "function OnWindowMouseMove(){" +
                     $"  window.chrome.webview.postMessage( JSON.stringify({{ {COMMAND_NAME}: '{_actionMouseMove}' }}) );}}" +
            "\")";
        }
        /// <summary>
        /// This is the same script except that ArrowLeft and ArrowRight presses are neither posted
        /// to the host nor stopped, so those keys stay with the page; Up, Down and other keys
        /// behave as in GetInjectableJS.
        /// </summary>
        public string GetRemoteClmInjectableJS()
        {
            return "eval(\"" +
                "function SetupNaviTriggersCLM(){" +
                     "  var elem = document.body;" +
                     "  SetupEventCLM( window, 'contextmenu', true, OnNaviTriggersCLMContextMenu);" +
                     "  SetupEventCLM( window, 'keydown', true, OnNaviTriggersCLMKeyDown);" +
                     "  SetupEventCLM( window, 'mousemove', true, OnWindowMouseMove);" +
                     "}" +
                     "function SetupEventCLM( elem, event, useCapture, handler ){" +
                     "  elem.removeEventListener( event, handler, useCapture );" +
                     "  elem.addEventListener( event, handler, useCapture );" +
                     "}" +

                     "SetupNaviTriggersCLM();" +

                     "function OnNaviTriggersCLMContextMenu(){" +
                     $"  window.chrome.webview.postMessage( JSON.stringify({{ {COMMAND_NAME}: '{_actionContextMenu}' }}) );" +
                     "};" +

                     "function OnNaviTriggersCLMKeyDown( e ){" +
                     "  if(e.key !== 'ArrowLeft' && e.key !== 'ArrowRight') {" +
                     $"  window.chrome.webview.postMessage( JSON.stringify({{ {COMMAND_NAME}: '{_actionKeyDown}', param: e.keyCode }}) );" +
                     "  e.cancelBubble = true;}" +
                     "};" +
                     "function OnWindowMouseMove(){" +
                     $"  window.chrome.webview.postMessage( JSON.stringify({{ {COMMAND_NAME}: '{_actionMouseMove}' }}) );" +
                     "}" +
            "\")";
        }

        public  bool ProcessNaviJSRequest(string request)
        {
            try
            {
                // A null dictionary covers blank input, prefixed API calls and unparsable JSON,
                // and none of these reach the target.
                var reqDict = parseRequest(request);
                if (reqDict == null)
                {
                    return false;
                }

                var naviAction = Actions.None;
                // Values come back as strings through ToString, so a JSON number 39 arrives here
                // as "39".
                var command = getValue(reqDict, COMMAND_NAME);
                var param = getValue(reqDict, COMMAND_PARAM_NAME);

                // An unrecognised or missing command returns false without calling the target.
                switch (command)
                {
                    case _actionContextMenu:
                        naviAction = Actions.ContextMenu;
                        break;

                    case _actionKeyDown:
                        // The browser keyCode is cast straight to VirtualKey, which works because
                        // both use the Windows key code numbers for these keys, such as 37 for the
                        // left arrow. A missing or non-numeric param leaves Actions.None.
                        if (param != null && int.TryParse(param, out int keyCode))
                        {
                            switch ((VirtualKey)keyCode)
                            {
                                case VirtualKey.Left:
                                case VirtualKey.Up:
                                    naviAction = Actions.PreviousSlide;
                                    break;
                                case VirtualKey.Right:
                                case VirtualKey.Down:
                                    naviAction = Actions.NextSlide;
                                    break;
                                case VirtualKey.S:
                                    // Unlike ProcessNaviKey, this compares the current modifier
                                    // state for exact equality, so Ctrl+S gives SlideTray but
                                    // Ctrl+Shift+S gives None.
                                    naviAction = Keyboard.GetModifierKeys() == VirtualKeyModifiers.Control ? Actions.SlideTray : Actions.None;
                                    break;
                                case VirtualKey.Escape:
                                    naviAction = Actions.Exit;
                                    break;
                                case VirtualKey.Add: // Numeric Keypad +
                                case _keyOemPlus: // +
                                    naviAction = Actions.ZoomIn;
                                    break;
                                case VirtualKey.Subtract: // Numeric Keypad -
                                case _keyOemMinus: // -
                                    naviAction = Actions.ZoomOut;
                                    break;
                                case VirtualKey.Number0: // Main keyboard 0 key
                                case VirtualKey.NumberPad0: // Numeric Keypad 0
                                    naviAction = Actions.ResetZoom;
                                    break;
                            }

                            // Focus is requested only for keys that map to an action, and before
                            // that action is processed.
                            if (naviAction != Actions.None)
                                _actionTarget.EnsureFocus();
                        }

                        break;
                    case _actionExitPresentMode:
                        naviAction = Actions.Exit;
                        break;
                    case _actionLastSlide:
                        naviAction = Actions.LastSlide;
                        break;
                    case _actionNextSlide:
                        naviAction = Actions.NextSlide;
                        break;
                    case _actionPrevSlide:
                        naviAction = Actions.PreviousSlide;
                        break;
                    case _actionMouseMove:
                        naviAction = Actions.MouseMove;
                        break;
                    default:
                        return false;
                }

                // An unmapped keyDown also ends here, passing Actions.None to the target, which
                // decides the result.
                return _actionTarget.ProcessNaviAction(naviAction);
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or from the target are logged and reported as unhandled.
                _logger.Error(ex);
                return false;
            }
            
        }

        private string getValue(Dictionary<string, object> reqDict, string key)
        {
            try
            {
                // Missing keys and JSON nulls both yield null.
                if (reqDict != null && reqDict.TryGetValue(key, out var valueObj) && valueObj != null)
                {
                    return valueObj.ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns null, not an exception, for blank input, for a request starting with one of
        /// VMTortenexApi.CallPrefixes followed by ':' (compared case-insensitively), and for invalid
        /// JSON.
        /// </summary>
        private Dictionary<string, object> parseRequest(string request)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(request))
                {
                    return null;
                }

                request = request.Trim();
                foreach ((var reqPrefix, _) in VMTortenexApi.CallPrefixes)
                {
                    if (request.StartsWithIgnoreCase($"{reqPrefix}:"))
                    {
                        return null;   // handled by CLM TortenexApi interceptor
                    }
                }

                // Escaped quotes are unescaped before parsing, so
                // {\"command\":\"keyDown\",\"param\":39} and {"command":"keyDown","param":39}
                // parse to the same dictionary.
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(request.Replace("\\\"", "\""));
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return null;
        }
    }
}
