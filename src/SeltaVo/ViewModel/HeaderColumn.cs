/*
 * Describes one column of an account table (header text, bound property path, width, enabled flag,
 * sort arrow state and click command) and turns a row object into the text shown in that column.
 * The constructor builds a HeaderPropertyReflection from the base type and dotted property name.
 * GetValue walks that path on a row, then swaps a relationship value for the related record's
 * label, or a picklist code for its label. GetValueString adds culture-based date formatting and
 * formula conversion, and GetValueStringUpper and GetZoomValue upper-case that text. Setters of
 * bound properties raise change notifications for the view.
 */
using Microsoft.UI.Xaml;
using System;
using System.Reflection;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyAccounts;
using Tortenex.CrmDesktop.ValroNor.Models;
using Field = Metadata.SeltaVo.Metadata.VaultObject.Field;
using SeltaVo.View.Converter;

namespace SeltaVo.ViewModel
{
    public class HeaderColumn : TortenexObservableObject
	{
	    /// <summary>
	    /// Localized placeholder that GetValue returns when a relationship lookup yields no label.
	    /// MyAccountContentConverter reads the same catalog entry so it can recognize this text and
	    /// blank it.
	    /// </summary>
	    private static string _unavailableMsg = MessageManager.getMessageCatalogWithDefault(
	        MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE,
	        MessageCatalogConstants.MSG_CAT_TABLET,
	        "Not Available");
		public HeaderPropertyReflection FieldMetadata { get; set; }
		private static bool _useAlternateNameSort = false;
		ICommand _command;
		private ColumnHeaderType _columnType = ColumnHeaderType.Text;
		public ICommand Command { get { return _command; } set { _command = value; } }
		/// <summary>
		/// Static, so one value is shared by every column, unlike the per-instance
		/// AlternateNameSort.
		/// </summary>
		public static bool UseAlternateNameSort { get { return _useAlternateNameSort; } set { _useAlternateNameSort = value; } }
		public ColumnHeaderType ColumnType { get { return _columnType; } set { _columnType = value; } }
		public bool IsMetadataValid
		{
			// Reads through FieldMetadata, which the constructor sets. It is true once the path
			// resolved at least one property or was kept as a product-metrics path.
			get { return FieldMetadata.IsValid; }
		}

		private bool _alternateNameSort;
		public bool AlternateNameSort { get { return _alternateNameSort; } set { _alternateNameSort = value; } }

		private string _textOriginal;
		public string TextOriginal { get { return _textOriginal; } set { _textOriginal = value; } }

		private string _textParentOrChild;
		public string TextParentOrChild
		{
			get => _textParentOrChild;
			set
			{
				_textParentOrChild = value;
				RaisePropertyChanged("TextParentOrChild");
			}
		}
		
		private string _text;
		public string Text
		{
			get => _text;
			set
			{
				_text = value;
				RaisePropertyChanged("Text");
			}
		}

		/// <summary>
		/// Null means unsorted, true shows the up arrow and false shows the down arrow.
		/// </summary>
		private bool? _sortIndicator;
		public bool? SortIndicator
		{
			get => _sortIndicator;
			set
			{
				// The two arrow flags are derived from this field, so their notifications are
				// raised here to keep both arrows in step.
				_sortIndicator = value;
				RaisePropertyChanged("SortIndicator");
				RaisePropertyChanged("ShowSortDown");
				RaisePropertyChanged("ShowSortUp");
			}
		}

		/// <summary>
		/// A null indicator fails both this test and ShowSortUp, so an unsorted column shows no
		/// arrow.
		/// </summary>
		public bool ShowSortDown => _sortIndicator != null && _sortIndicator == false;

		public bool ShowSortUp => _sortIndicator != null && _sortIndicator == true;

		private string _field;
		public string Field
		{
			get => _field;
			set
			{
				_field = value;
				RaisePropertyChanged("Field");
			}
		}

		private GridLength _width;
		public GridLength Width
		{
			get => _width;
			set
			{
				_width = value;
				RaisePropertyChanged("Width");
			}
		}

		private bool _enabled;
		public bool Enabled
		{
			get => _enabled;
			set
			{
				_enabled = value;
				RaisePropertyChanged("Enabled");
			}
		}

		private Field _fieldInfo;
		public Field FieldInfo { get { return _fieldInfo; } set { _fieldInfo = value; } }

		public HeaderColumn(Field fldInfo, ColumnHeaderType colType, ICommand command, Type baseType, string headerText, string propertyName, GridLength width, bool enabled, bool alternateNameSort)
		{
			FieldInfo = fldInfo;
			// The property path is resolved once here, and every GetValue call reuses the result.
			FieldMetadata = new HeaderPropertyReflection(baseType, propertyName);
			TextOriginal = headerText;
			// Text and TextOriginal start equal. Text notifies the view and can be changed later,
			// while TextOriginal keeps the constructor value.
			Text = headerText;
			Field = propertyName;
			Width = width;
			Enabled = enabled;
			ColumnType = colType;
			Command = command;
			AlternateNameSort = alternateNameSort;
			// Setting this through the property also raises the notifications for both arrow
			// flags.
			SortIndicator = null;
		}

		/// <summary>
		/// Mirrors Enabled but raises no change notification of its own.
		/// </summary>
		public bool ColumnVisible
		{
			get { return _enabled; }
		}

		public Object GetValue(Object data)
		{
			// Resolves relationship fields to their labels by default.
			return GetValue(data, true);
		}

		public Object GetValue(Object data, bool getReference)
		{
			if (FieldMetadata == null)
				return null;

			// A null raw value skips all label handling and stays null, so GetValueString turns it
			// into an empty string.
			object result = FieldMetadata.GetPropertyValue(data);

			if (result != null)
			{
				// For a field with an outbound relationship, a non-null raw value (such as a
				// stored id) is replaced by the related record's label. If no label is found, it
				// becomes the placeholder message.
				if (getReference && !string.IsNullOrEmpty(FieldInfo.RelationshipOutboundName))
				{
					var ret = FieldMetadata.GetReferenceValue(data, FieldInfo);
					if (!string.IsNullOrEmpty(ret))
						result = ret;
					else
						result = _unavailableMsg;
				}
				else if (FieldInfo.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Picklist)
				{
					// The raw value is passed on as a string; a value of any other type reaches
					// the formatter as null.
					if (FieldInfo.Multivalue)
					{
						result = ValueFormatter.MultiPicklistSelectedStringToLabel(result as string, FieldInfo);
					}
					else
					{
						result = ValueFormatter.ValueToPicklistLabel(result as string, FieldInfo);
					}
				}
			}

			return result;
		}

		public string GetKeyId(Object data)
		{
			// Passing false skips the relationship lookup, so a link column gets the raw stored
			// value (such as a record id) instead of its display label.
			Object val = GetValue(data, false);
			return val == null ? "" : val.ToString();
		}

		public string GetValueString(Object data)
		{
			Object val = GetValue(data);
			if (val == null)
				return "";

			string valString = val.ToString();
			// Date fields use the culture's short date pattern, and DateTime fields join short
			// date and short time with a space. Values of any other runtime type keep their
			// ToString text.
			switch (FieldInfo.Type)
			{
				case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date:
					if (val is DateTime?)
						valString = LocalizationUtils.DateToString(((DateTime?)val).Value, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern);
					else if (val is DateTime dt)
						valString = LocalizationUtils.DateToString(dt, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern);
					break;
				case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime:
					if (val is DateTime?)
						valString = LocalizationUtils.DateToString(((DateTime?)val).Value, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern) + " " + LocalizationUtils.DateToString(((DateTime?)val).Value, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
					else if (val is DateTime dt3)
						valString = LocalizationUtils.DateToString(dt3, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern) + " " + LocalizationUtils.DateToString(dt3, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
					break;
				// The Date and DateTime cases are matched first, so formula conversion applies
				// only to formula fields of other types.
				case var _ when FieldInfo.FormulaField:     //formula field
					valString = VMSourceToViewTarget.ConvertForView(valString, FieldInfo, LocalizationUtils.Culture, null, null) as string;  // use extended converter for view
					break;
				default:
					break;
			}
			return valString;
		}

		public string GetValueStringUpper(Object data)
		{
			string valueString = GetValueString(data);
			// ToUpper without an argument upper-cases using the current culture.
			return valueString.ToString().ToUpper();
		}

		public string GetZoomValue(object data)
		{
			return GetValueStringUpper(data);
		}

	}
}
