/*
 * Two helpers for the email editor. AEDateFormatHelper converts a user-written date or time
 * pattern into a .NET custom format string and returns null for anything it cannot map.
 * EmailSaveNotificationCoordinator takes the results of saving sent emails, either reporting each
 * one at once or collecting them between BeginBatchSave and EndBatchSave. Failed results become
 * error blocks shown through an error pill and popup, and successful ones become a single user
 * notification.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.Email
{
	public static class AEDateFormatHelper
	{
		/// <summary>
		/// 'e' selects weekday names and 'a' selects the AM/PM marker.
		/// </summary>
		private static readonly HashSet<char> _dateChars = ['d', 'y', 'M', 'e'];
		private static readonly HashSet<char> _timeChars = ['h', 'H', 'm', 'a'];
		/// <summary>
		/// Separators are copied into the output unchanged, except '/', ':' and '\', which .NET
		/// treats specially and which are escaped.
		/// </summary>
		private static readonly HashSet<char> _specialChars = ['`', '^', '_', '-', ':', '?', '.', '+', '=', '@', '*', '/', '\\', '&', '~', '$', ',', ';'];

		/// <summary>
		/// A single-letter .NET specifier gets a '%' prefix, because a lone "d" would be read as
		/// the short-date standard format. Only the listed run lengths are accepted; "yy" or "mmm"
		/// fails the lookup, and the whole conversion then returns null.
		/// </summary>
		private static readonly Dictionary<string, string> _dateConversionDict = new Dictionary<string, string>()
		{
			{ "yyyy", "yyyy" },
			{ "M", "%M" },
			{ "MM", "MM" },
			{ "MMM", "MMM" },
			{ "MMMM", "MMMM" },
			{ "d", "%d" },
			{ "dd", "dd" },
			{ "eee", "ddd" },
			{ "eeee", "dddd" },
			// Don't support 'ee' or 'E'
			{ "h", "%h" },
			{ "hh", "hh" },
			{ "H", "%H" },
			{ "HH", "HH" },
			{ "mm", "mm" },
			{ "a", "tt" },
		};

		/// <summary>
		/// A run of the same letter is buffered, and it is flushed by whitespace, by a separator,
		/// by a different letter, or by the end of input. Returns null for an unknown character, a
		/// disallowed letter, an unmapped run, a letter used twice, or a pattern with no letters.
		/// Example: "h:mm a" with isTime gives "%h\:mm tt".
		/// </summary>
		public static string GenerateValidFormatString(string origFmt, bool isDate, bool isTime)
		{
			// "&nbsp;" becomes a tab, so spaces encoded by the editor count as whitespace.
			var fmt = origFmt
				.Replace("&nbsp;", "\t")
				.Replace("&amp;", "&");
			if (string.IsNullOrEmpty(fmt))
			{
				return null;
			}
            char[] chars = fmt.ToCharArray();
            StringBuilder cleanup = new StringBuilder();
			List<char> buffer = new List<char>();
			char? lastChar = null;
			bool foundParamChar = false;
			HashSet<char> usedParamChars = [];
			foreach (var c in chars)
			{
				// Only the first of several consecutive whitespace characters is kept, so "d  M"
				// becomes "%d %M".
				if (char.IsWhiteSpace(c))
				{
					if (lastChar.HasValue)
					{
						if (char.IsWhiteSpace(lastChar.Value))
						{
							// Continue buffering whitespace
							continue;
						}
						else if (!HandleHoldOver(buffer, cleanup, usedParamChars))
						{
							return null;
						}
					}
					lastChar = c;
					cleanup.Append(c);
					continue;
				}
				if (_specialChars.Contains(c))
				{
					// Flush the buffer
					if (!HandleHoldOver(buffer, cleanup, usedParamChars))
					{
						return null;
					}
					else
					{
						if (
							c == '/' ||
							c == ':' ||
							c == '\\'
						)
						{
							// Escape these
							cleanup.Append('\\');
						}
						cleanup.Append(c);
						lastChar = c;
					}
					continue;
				}
				// && binds tighter than ||, so date letters are accepted only with isDate and time
				// letters only with isTime.
				if (_dateChars.Contains(c) && isDate ||
					_timeChars.Contains(c) && isTime)
				{
					if (lastChar.HasValue)
					{
						// New param character
						if (lastChar != c)
						{
							if (!HandleHoldOver(buffer, cleanup, usedParamChars))
							{
								return null;
							}
						}
					}
					foundParamChar = true;
					buffer.Add(c);
					lastChar = c;
					continue;
				}

				// Discard
				return null;
			}
			if (!foundParamChar)
			{
				// Must have a date or time representation
				return null;
			}
			if (!HandleHoldOver(buffer, cleanup, usedParamChars))
			{
				return null;
			}
			return cleanup.ToString();
        }

		/// <summary>
		/// An empty buffer succeeds. Each letter may form only one run, so "yyyy-MM-yyyy" fails on
		/// the second "yyyy". 'h' and 'H' are different letters, however.
		/// </summary>
		private static bool HandleHoldOver(List<char> buffer, StringBuilder builder, HashSet<char> usedParamChars)
		{
			if (buffer.Count > 0)
			{
				if (usedParamChars.Contains(buffer[0]))
				{
					return false;
				}
				var key = new string(buffer.ToArray());
				if (_dateConversionDict.TryGetValue(key, out var value))
				{
					usedParamChars.Add(buffer[0]);
					builder.Append(value);
					buffer.Clear();
					return true;
				}
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Coordinates showing errors when trying to save a sent email as commitment or request.
	/// </summary>
	public class EmailSaveNotificationCoordinator
	{
		public VMEmailValidationErrors VMEmailValidationErrors { get; } = new VMEmailValidationErrors();
		public EmailSaveResultMessageBuilder MessageBuilder { get; } = new EmailSaveResultMessageBuilder();

		/// <summary>
		/// While this is true, HandleSaveResult stores results instead of reporting them.
		/// </summary>
		bool _isBatchSave = false;
		SeltaVo.View.Controls.Email.EmailValidationErrorPopup _validationErrorPopup = null;
		readonly List<SeltaVo.Model.SaveSentEmailResult> _batchResults = new();

		/// <summary>
		/// Clears the error blocks shown earlier, so a batch reports only its own errors.
		/// </summary>
		public void BeginBatchSave()
		{
			_batchResults.Clear();
			VMEmailValidationErrors.ErrorBlocks.Clear();
			_isBatchSave = true;
		}

		public void HandleSaveResult(SeltaVo.Model.SaveSentEmailResult result)
		{
			if (_isBatchSave)
			{
				_batchResults.Add(result);
			}
			else
			{
				NotifySingle(result);
			}
		}

		/// <summary>
		/// When the batch collected no results, no notification is shown.
		/// </summary>
		public void EndBatchSave()
		{
			_isBatchSave = false;
			if (_batchResults.Count > 0)
			{
				NotifyBatch(_batchResults);
				_batchResults.Clear();
			}
		}

		/// <summary>
		/// Replaces any earlier error blocks. A result with null or empty Errors counts as a
		/// success.
		/// </summary>
		void NotifySingle(SeltaVo.Model.SaveSentEmailResult result)
		{
			VMEmailValidationErrors.ErrorBlocks.Clear();
			if (result.Errors?.Any() == true)
			{
				EnsureValidationErrorPopup();
				AddErrorBlock(result);
				VMEmailValidationErrors.ShowErrorPill();
			}
			else
			{
				ShowSuccess([result]);
			}
		}

		/// <summary>
		/// The popup is created once, bound to the shared error view model, and reused afterwards.
		/// </summary>
		void EnsureValidationErrorPopup()
		{
			_validationErrorPopup ??= new View.Controls.Email.EmailValidationErrorPopup(VMEmailValidationErrors);
		}

		/// <summary>
		/// Each result lands in exactly one list, so a single batch can show both the error pill
		/// and a success notification.
		/// </summary>
		void NotifyBatch(IEnumerable<SeltaVo.Model.SaveSentEmailResult> results)
		{
			var all = results.ToList();
			var errorsList = all.Where(r => r.Errors?.Any() == true).ToList();
			var successList = all.Where(r => r.Errors == null || !r.Errors.Any()).ToList();

			// Clear existing errors first (for batch mode)
			VMEmailValidationErrors.ErrorBlocks.Clear();

			foreach (var res in errorsList)
			{
				AddErrorBlock(res);
			}

			if (errorsList.Any())
			{
				EnsureValidationErrorPopup();
				VMEmailValidationErrors.ShowErrorPill();
			}

			if (successList.Any())
			{
				ShowSuccess(successList);
			}
		}

		/// <summary>
		/// Changes the result's own ErrorBlock. Errors must be non-null, which holds because this
		/// runs only for results that have errors.
		/// </summary>
		void AddErrorBlock(SeltaVo.Model.SaveSentEmailResult result)
		{
			var block = result.ErrorBlock;
			block.Title = MessageBuilder.BuildErrorTitle(result);
			block.PillTitle = MessageBuilder.BuildErrorPillTitle(result.Errors.Count);
			VMEmailValidationErrors.ErrorBlocks.Add(block);
		}

		void ShowSuccess(IEnumerable<SeltaVo.Model.SaveSentEmailResult> results)
		{
			if (results == null || !results.Any()) return;
			var title = MessageBuilder.BuildSuccessNotificationTitle(results);
			var message = MessageBuilder.BuildSuccessNotificationMessage(results);
			SeltaVo.Utils.ApprovedEmailUtils.NotifyUser(message, title);
		}
	}
}
