/*
 * Orders SObject rows for a related-list view by a single field. RelatedListComparer reads each
 * row's value in one of three ways: from a direct reference name, from a dotted reference path, or
 * from a property. Picklist values are first turned into labels and rich text into plain text, and
 * then the two values are compared. Rows with missing or non-comparable values sort first when
 * ascending and last when descending. Any failure while reading values makes the pair compare
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public abstract class ListViewCustomComparer : IComparer<object>
    {
        /// <summary>
        /// Defaults to ascending; subclasses set it in their constructor and apply it in Compare.
        /// </summary>
        protected bool _ascending = true;

        public abstract int Compare(object x, object y);
    }

    /// <summary>
    /// Класс для сортировки связанного списка
    /// </summary>
    class RelatedListComparer : ListViewCustomComparer
    {
        /// <summary>
        /// Only checked for a References property, which decides whether the reference path can be
        /// used.
        /// </summary>
        private Type _type;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        string _property;

        string _reference;

        /// <summary>
        /// The reference takes priority over the property when it is set and the type has
        /// References.
        /// </summary>
        internal RelatedListComparer(Type type, string property, bool ascending, string reference)
        {
            _type = type;
            _property = property;
            _ascending = ascending;
            _reference = reference;
        }

        public override int Compare(object x, object y)
        {
            int result = 0;
            object xObj = null;
            object yObj = null;
            try
            {
                if (!string.IsNullOrEmpty(_reference) && _type.GetRuntimeProperty("References") != null)
                {
                    // A plain reference name compares the name__v of that reference on both rows.
                    if (!_reference.Contains('.'))
                    {
                        xObj = ((Model.SObject)x).References[_reference].name__v;
                        yObj = ((Model.SObject)y).References[_reference].name__v;
                    }
                    else
                    {
                        // A dotted path walks through references and reads the last segment as the
                        // compared field. "References[acc__v].name__v" steps into the acc__v
                        // reference and then reads name__v. RemoveEmptyEntries can leave a single
                        // segment, as with "a.", and then both values stay null and the rows
                        // compare equal.
                        string[] arr = _reference.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                        if (arr is { Length: > 1 })
                        {
                            xObj = x;
                            yObj = y;
                            for (int i = 0; i < arr.Length; i++)
                            {
                                if (i == arr.Length - 1) //Get comparing propery
                                {
                                    if (xObj != null)
                                        xObj = ((Model.SObject)xObj).GetSortableValue(arr[i]);
                                    if (yObj != null)
                                        yObj = ((Model.SObject)yObj).GetSortableValue(arr[i]);
                                }
                                else
                                {
                                    string reference = arr[i];
                                    if (!string.IsNullOrEmpty(reference) && reference.StartsWith("References[") && reference.EndsWith("]"))
                                    {
                                        // Strips the 11-character "References[" prefix and the
                                        // closing bracket: "References[x]" has length 13, so this
                                        // is Substring(11, 1), which gives "x".
                                        reference = reference.Substring(11, reference.Length - 12);
                                    }
                                    if (xObj != null && ((Model.SObject)xObj).References.ContainsKey(reference))
                                    {
                                        xObj = ((Model.SObject)xObj).References[reference];
                                    }
                                    else {
                                        // A missing link makes the value null, and a null stays
                                        // null for the remaining segments.
                                        xObj = null;
                                    }

                                    if (yObj != null && ((Model.SObject)yObj).References.ContainsKey(reference))
                                    {
                                        yObj = ((Model.SObject)yObj).References[reference];
                                    }
                                    else
                                    {
                                        yObj = null;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a usable reference, the value comes from the row's sortable value of
                    // _property, adjusted by the field definition for x's object type.
                    xObj = ((Model.SObject)x).GetSortableValue(_property);
                    yObj = ((Model.SObject)y).GetSortableValue(_property);
                    //Get field definition
                    global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetFieldDefn(((Model.SObject)x).SObjName, _property, true);
                    if (field != null)
                    {
                        // Picklists compare by the active value's label rather than its stored
                        // name; a name with no active match becomes an empty string. This is done
                        // only when both values are present.
                        if (field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Picklist &&
                            field.ActivePicklistValues != null && xObj != null && yObj != null)
                        {
                            xObj = field.ActivePicklistValues.FirstOrDefault(p => p.Name == xObj.ToString())?.Label ??
                                   string.Empty;
                            yObj = field.ActivePicklistValues.FirstOrDefault(p => p.Name == yObj.ToString())?.Label ??
                                   string.Empty;
                        }
                        else if (field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.RichText &&
                                 xObj is string xObjString && yObj is string and not null)
                        {
                            // Rich text compares by its text with the HTML formatting removed, and
                            // only when both values are strings.
                            xObj = StringUtils.StripHtmlFormatting(xObjString);
                            yObj = StringUtils.StripHtmlFormatting((string) yObj);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // return equal. we do not care
                return 0;
            }

            // Missing and non-comparable values are ranked with direction already applied. If both
            // are missing, the result is 0. When ascending, a missing x gives -1 and a missing y
            // gives 1, so such rows come first; descending flips both, so they come last.
            if ((xObj == null || xObj is IComparable == false) &&
                (yObj == null || yObj is IComparable == false))
            {
                result = 0;
            }
            else if (xObj == null || xObj is IComparable == false)
            {
                result = _ascending ? -1 : 1;
            }
            else if (yObj == null || yObj is IComparable == false)
            {
                result = -1 * (_ascending ? -1 : 1);
            }
            else
            {
                try
                {
                    // CompareTo can throw when the two values have different types; the fallback
                    // then compares their string forms.
                    result = (xObj as IComparable).CompareTo(yObj);
                }
                catch (Exception)
                {
                    result = xObj.ToString().CompareTo(yObj.ToString());
                }
                // Only comparisons of two real values are negated here, since the missing-value
                // branches already account for direction.
                if (!_ascending)
                    result *= -1;
            }

            return result;
        }
    }
}
