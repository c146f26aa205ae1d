/*
 * Builds the UI element for one cell of the accounts table from a row object and a column index
 * passed as the converter parameter. The index selects a HeaderColumn from
 * MyAccountValueConverter.HeaderData, and the cell text comes from that column's GetValueString.
 * The column type then chooses between a TextBlock, a HyperlinkButton wired to the column's
 * command, or a disabled CheckBox. AccountDetail and ChildAccountDetail rows are handled in
 * separate blocks that differ in which column types become links and how text wraps. Anything not
 * matched ends in an empty TextBlock.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyAccounts;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.ViewModel
{
	public class MyAccountContentConverter : IValueConverter
	{
	    /// <summary>
	    /// Same catalog entry as HeaderColumn's placeholder, so a cell can compare against it and
	    /// show blank instead.
	    /// </summary>
	    private static string _unavailableMsg = MessageManager.getMessageCatalogWithDefault(
	        MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE,
	        MessageCatalogConstants.MSG_CAT_TABLET,
	        "Not Available");
		public object Convert(object obj, Type targetType, object parameter, string language)
		{
			if (obj is AccountDetail)
			{
				AccountDetail detail = obj as AccountDetail;
				// The parameter must be integer text; a null or non-numeric parameter throws here.
				int columnIndex = int.Parse(parameter.ToString());
				HeaderColumn column = MyAccountValueConverter.HeaderData.GetHeaderColumnByIndex(columnIndex);
				if (column is not null && column.FieldInfo is not null)
				{
					string val = column.GetValueString(detail);
					// Any empty value renders as plain text before the type checks below. A Link
					// or CheckBox column with no value therefore shows an empty TextBlock, not a
					// link or an unchecked box.
					if (column.ColumnType == ColumnHeaderType.Text || string.IsNullOrEmpty(val) || column.ColumnType == ColumnHeaderType.Name)
					{
						// The placeholder is shown as blank, and a HYPERLINK formula result is
						// reduced by ExtractHtmlLinkValue.
						if (val == _unavailableMsg)
							val = String.Empty;
						else if (column.FieldInfo.FormulaField && column.FieldInfo.Formula is not null && column.FieldInfo.Formula.Contains("HYPERLINK"))
							val = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ExtractHtmlLinkValue(val);

						TextBlock tb = new TextBlock();
						tb.Text = val;
						return tb;
					}

					if (column.ColumnType == ColumnHeaderType.Link)
					{
						// look for the account id
						string objId = column.GetKeyId(detail);
						// A link is built only when the raw key is non-empty. If the label is the
						// placeholder, an empty TextBlock is shown instead.
						if (!string.IsNullOrEmpty(objId))
						{
							if (val == _unavailableMsg)
								return new TextBlock();

							HyperlinkButton hl = new HyperlinkButton();
							hl.Content = val;
							hl.VerticalAlignment = VerticalAlignment.Center;
							hl.Command = column.Command;
							hl.CommandParameter = objId;
							hl.Style = Application.Current.Resources["HyperlinkButtonStyle3"] as Style;
							return hl;
						}
						else if (val == _unavailableMsg)
							val = String.Empty;
					}

					if (column.ColumnType == ColumnHeaderType.CheckBox)
					{
						bool checkVal;
						// Only "true" or "false" parse, ignoring case and surrounding spaces.
						// Other text, such as "1", leaves the box unchecked.
						Boolean.TryParse(val, out checkVal);
						CheckBox cb = new CheckBox();
						cb.HorizontalAlignment = HorizontalAlignment.Left;
						cb.VerticalAlignment = VerticalAlignment.Top;
						cb.Style = Application.Current.Resources["TortenexCheckBox"] as Style;
						cb.IsEnabled = false;
						cb.Margin = new Thickness(15, 0, 0, 0);
						cb.IsChecked = checkVal;

						return cb;
					}
				}
			}
			if (obj is ChildAccountDetail)
			{
				ChildAccountDetail childDetail = obj as ChildAccountDetail;
				int columnIndex = int.Parse(parameter.ToString());
				HeaderColumn column = MyAccountValueConverter.HeaderData.GetHeaderColumnByIndex(columnIndex);
				if (column is not null && column.FieldInfo is not null)
				{
					string val = column.GetValueString(childDetail);
					// Name columns are left out of this branch for child rows, so they become
					// links below. Child text wraps to at most two lines and ends with an
					// ellipsis.
					if (column.ColumnType == ColumnHeaderType.Text || string.IsNullOrEmpty(val))
					{
						if (val == _unavailableMsg)
							val = String.Empty;
						else if (column.FieldInfo.FormulaField && column.FieldInfo.Formula is not null && column.FieldInfo.Formula.Contains("HYPERLINK"))
							val = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ExtractHtmlLinkValue(val);

						TextBlock tb = new TextBlock();
						tb.TextTrimming = TextTrimming.CharacterEllipsis;
						tb.TextWrapping = TextWrapping.Wrap;
						tb.MaxLines = 2;
						tb.Text = val;
						return tb;
					}

					if (column.ColumnType == ColumnHeaderType.Name)
					{
						string hyperlink = string.Empty;
						// The command parameter is chosen by the column's field path. For example,
						// "child_account__vr.Account.formatted_name__v" passes the child account's
						// id. Any other path leaves it empty, but the link is still built.
						if (column.Field == "child_account__v.parent_child_name__v"
								&& childDetail.child_account__v != null)
						{
							hyperlink = childDetail.child_account__v.id;
						}
						else if (column.Field == "child_account__vr.Account.formatted_name__v"
								&& childDetail.child_account__vr != null
								&& childDetail.child_account__vr.Account != null )
						{
								hyperlink = childDetail.child_account__vr.Account.id;
						}
						else if (column.Field == "parent_account__vr.Account.formatted_name__v"
								&& childDetail.parent_account__vr != null
								&& childDetail.parent_account__vr.Account != null)
						{
							hyperlink = childDetail.parent_account__vr.Account.id;
						}

						HyperlinkButton hl = new HyperlinkButton();
						hl.Content = val;
						hl.Margin = new Thickness(10, 0, 0, 0);
						hl.VerticalAlignment = VerticalAlignment.Center;
						hl.Command = column.Command;
						hl.CommandParameter = hyperlink;
						hl.Style = Application.Current.Resources["HyperlinkButtonStyle3"] as Style;

						return hl;
					}

					if (column.ColumnType == ColumnHeaderType.Link)
					{
						// look for the account id to make it a link
						string objId = column.GetKeyId(childDetail);
						if (!string.IsNullOrEmpty(objId))
						{
							if (val == _unavailableMsg)
								return new TextBlock();

							HyperlinkButton hl = new HyperlinkButton();
							hl.Content = val;
							hl.VerticalAlignment = VerticalAlignment.Center;
							hl.Command = column.Command;
							hl.CommandParameter = objId;
							hl.Style = Application.Current.Resources["HyperlinkButtonStyle3"] as Style;
							return hl;
						}
					}

					if (column.ColumnType == ColumnHeaderType.CheckBox)
					{
						bool checkVal;
						bool.TryParse(val, out checkVal);
						CheckBox cb = new CheckBox();
						cb.HorizontalAlignment = HorizontalAlignment.Left;
						cb.VerticalAlignment = VerticalAlignment.Top;
						cb.Style = Application.Current.Resources["TortenexCheckBox"] as Style;
						cb.IsEnabled = false;
						cb.Margin = new Thickness(15, 0, 0, 0);
						cb.IsChecked = checkVal;

						return cb;
					}
				}
			}
			
			// Reached for unknown row types, a missing column, or a column type not handled above.
			return new TextBlock();
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			return value;
		}
	}
}
