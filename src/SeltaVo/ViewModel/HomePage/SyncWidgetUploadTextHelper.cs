/*
 * Builds an upload progress text that fits a given width. It measures candidate strings with a
 * TextBlock that is never displayed and steps down from the full wording to the short wording,
 * then to abbreviated numbers. The helper class turns large counts into K, M or B forms, with
 * suffixes from the message catalog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.HomePage
{
	public static class SyncWidgetUploadTextHelper
	{
		public static string LabelUpload
		{
			get {
				return MessageManager.getMessageCatalogWithDefault("SYNC_WIDGET_UPLOAD", MessageCatalogConstants.MSG_CAT_COMMON, "Uploading {0} of {1}", new string[0]);
			}
		}

		public static string LabelOf
		{
			get {
				return MessageManager.getMessageCatalogWithDefault("OF", MessageCatalogConstants.MSG_CAT_COMMON, "{0} of {1}", new string[0]);
			}
		}

		/// <summary>
		/// Example: 1500 and 25000 in a narrow space: "Uploading 1500 of 25000" is too wide, then
		/// "1500 of 25000" is too wide, so the result is "1K of 25K". The abbreviated text is not
		/// measured, so it is returned even when it still does not fit.
		/// </summary>
		public static string GetUploadLabel(int val1, int val2, double availableWidth)
		{
			string text = string.Format(LabelUpload, val1, val2);
			Windows.Foundation.Size desiredTextSize = GetDesiredTextSize(text);
			bool flag = desiredTextSize.Width > availableWidth;
			bool flag2 = flag;
			if (flag2)
			{
				text = string.Format(LabelOf, val1, val2);
				desiredTextSize = GetDesiredTextSize(text);
			}
			bool flag3 = desiredTextSize.Width > availableWidth;
			bool flag4 = flag3;
			if (flag4)
			{
				string arg = AbbrevationUtility.AbbreviateNumber(val1);
				string arg2 = AbbrevationUtility.AbbreviateNumber(val2);
				text = string.Format(LabelOf, arg, arg2);
			}
			return text;
		}

		private static Windows.Foundation.Size GetDesiredTextSize(string text)
		{
			TextBlock textBlock = new TextBlock
			{
				Text = text
			};
			// An infinite constraint gives the text's natural width on one line. Measurement uses
			// a new TextBlock's default text settings.
			textBlock.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
			return textBlock.DesiredSize;
		}
	}
	public static class AbbrevationUtility
	{
		public static string LabelAbbreviationForThousand
		{
			get {
				return MessageManager.getMessageCatalogWithDefault("K", MessageCatalogConstants.MSG_CAT_COMMON, "K", new string[0]);
			}
		}

		public static string LabelAbbreviationForMillion
		{
			get {
				return MessageManager.getMessageCatalogWithDefault("M", MessageCatalogConstants.MSG_CAT_COMMON, "M", new string[0]);
			}
		}

		public static string LabelAbbreviationForBillion
		{
			get {
				return MessageManager.getMessageCatalogWithDefault("B", MessageCatalogConstants.MSG_CAT_COMMON, "B", new string[0]);
			}
		}

		/// <summary>
		/// The dictionary enumerates in ascending key order, so the loop walks backward to try the
		/// largest threshold first. Example: 2,500,000 gives 2.5 and then 2 after Floor, so "2M".
		/// Values under 1000 come back as plain numbers. Because of Math.Abs, -1500 gives
		/// Floor(-1.5) = -2, so "-2K".
		/// </summary>
		public static string AbbreviateNumber(float number)
		{
			for (int num = AbbrevationUtility.abbrevations.Count - 1; num >= 0; num--)
			{
				KeyValuePair<int, string> item = AbbrevationUtility.abbrevations.ElementAt(num);
				bool flag = Math.Abs(number) >= item.Key;
				if (flag)
				{
					return Math.Floor((double)(number / item.Key)).ToString() + item.Value;
				}
			}
			return number.ToString();
		}

		/// <summary>
		/// The suffix strings are read from the message catalog once, when the type is first used,
		/// and do not change after that.
		/// </summary>
		private static readonly SortedDictionary<int, string> abbrevations = new SortedDictionary<int, string>
		{
			{ 1000, LabelAbbreviationForThousand },
			{ 1000000, LabelAbbreviationForMillion },
			{ 1000000000, LabelAbbreviationForBillion }
		};
	}
}
