/*
 * Wraps one home-page alert entry: a plain alert, a data change request with its lines, a
 * presentation content update, or an approved document. Each ToHPAlertItem overload builds an item
 * and sets the three kind flags, and an item with none of them set is a plain alert read from
 * Alert. The priority code drives the color and label getters. CompareTo picks a date for each
 * item according to its kind and orders newer dates first, so a list sorted with it puts recent
 * alerts at the top.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Microsoft.UI.Xaml.Media;
using MelneDor.Common.Applications.Models;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Settings;
using SeltaVo.View;
namespace SeltaVo.ViewModel.HomePage
{
    /// <summary>
    /// The debugger view shows the wrapped Alert, which is null for DCR, presentation and document
    /// items.
    /// </summary>
    [DebuggerDisplay("HPDataAlertItem: {Alert}")]
    public class HPDataAlertItem : TortenexObservableObject, IComparable<HPDataAlertItem>
    {
        private string _priority__v;
        private string _toggleText;
        /// <summary>
        /// The approved-document overload fills this, and the other overloads leave it null.
        /// </summary>
        public MApprovedDocument ApprovedDocContent;
        /// <summary>
        /// These labels are looked up in the message catalog on each read, with English text as the
        /// fallback.
        /// </summary>
        public string LabelPriorityUnassigned => MessageManager.getMessageCatalogWithDefault("Unassigned", MessageCatalogConstants.MSG_CAT_TABLET, "Unassigned");
        public string LabelPriorityNormal => MessageManager.getMessageCatalogWithDefault("PRIORITY_NORMAL", MessageCatalogConstants.MSG_CAT_COMMON, "Normal");
        public string LabelPriorityImportant => MessageManager.getMessageCatalogWithDefault("PRIORITY_IMPORTANT", MessageCatalogConstants.MSG_CAT_COMMON, "Important");
        public string LabelPriorityUrgent => MessageManager.getMessageCatalogWithDefault("PRIORITY_URGENT", MessageCatalogConstants.MSG_CAT_COMMON, "Urgent");
        private ObservableCollection<MDataChangeRequestLine> _dcrLines = new ObservableCollection<MDataChangeRequestLine>();

        /// <summary>
        /// Starts with an empty key-message list so that PresentationKeyMsgs is not null for items
        /// built by the non-presentation overloads.
        /// </summary>
        public HPDataAlertItem() => PresentationKeyMsgs = new List<string>();

        /// <summary>
        /// The factories set at most one of the three kind flags, and CompareTo treats an item with
        /// all three false as a plain MAlert.
        /// </summary>
        public bool IsDCRAlert { get; set; }

        public bool IsContentAlert { get; set; }

        public bool IsEmailContentAlert { get; set; }

        public string priority__v
        {
            get => _priority__v;
            set => SetProperty(ref _priority__v, value, nameof(priority__v));
        }

        /// <summary>
        /// Computed on each read from priority__v: important and urgent get their own brushes, and
        /// every other code falls back to the normal color.
        /// </summary>
        public Brush AlertColor
        {
            get
            {
                if (priority__v.Equals("important__v"))
                    return AlertColors.colorImportant;
                return priority__v.Equals("urgent__v") ? AlertColors.colorUrgent : AlertColors.colorNormal;
            }
        }

        /// <summary>
        /// The setter raises the change notification on every assignment, even when the text is
        /// unchanged.
        /// </summary>
        public string ToggleText
        {
            get => _toggleText;
            set
            {
                _toggleText = value;
                RaisePropertyChanged(nameof(ToggleText));
            }
        }

        /// <summary>
        /// Maps the three known priority codes to localized labels, and any other code gives an
        /// empty string.
        /// </summary>
        public string PriorityLabel
        {
            get
            {
                if (priority__v.Equals("important__v"))
                    return LabelPriorityImportant;
                if (priority__v.Equals("urgent__v"))
                    return LabelPriorityUrgent;
                return priority__v.Equals("normal__v") ? LabelPriorityNormal : string.Empty;
            }
        }

        public MAlert Alert { get; set; }

        public MDataChangeRequest DCR { get; set; }

        public ObservableCollection<MDataChangeRequestLine> DCRLines
        {
            get => _dcrLines;
            set => _dcrLines = value;
        }

        public LogicalPresentation PresentationContent { get; set; }

        public bool IsNewPresentationContent { get; set; }

        public List<string> PresentationKeyMsgs { get; set; }

        public DateTime? ContentDownloadedDateTime { get; set; }

        /// <summary>
        /// This is the only overload that takes the priority from the source object; the other
        /// overloads fix it at normal__v.
        /// </summary>
        public static HPDataAlertItem ToHPAlertItem(MAlert alertObject) => new HPDataAlertItem()
        {
            Alert = alertObject,
            IsDCRAlert = false,
            IsContentAlert = false,
            IsEmailContentAlert = false,
            priority__v = alertObject.priority__v
        };

        /// <summary>
        /// Copies dcrLines into a new collection, so later changes to the caller's sequence do not
        /// reach the item; the toggle text starts as the show-details label.
        /// </summary>
        public static HPDataAlertItem ToHPAlertItem(
          MDataChangeRequest dcr,
          IEnumerable<MDataChangeRequestLine> dcrLines)
        {
            return new HPDataAlertItem()
            {
                DCR = dcr,
                IsDCRAlert = true,
                IsContentAlert = false,
                IsEmailContentAlert = false,
                priority__v = "normal__v",
                DCRLines = new ObservableCollection<MDataChangeRequestLine>(dcrLines),
                ToggleText = MessageManager.getMessageCatalogWithDefault("DCR_SHOW_MORE", "Network", "Show Details")
            };
        }

        public static HPDataAlertItem ToHPAlertItem(
          LogicalPresentation presentation,
          List<string> keyMsgNames,
          bool isNew,
          DateTime? downloaded)
        {
            // Returns null instead of an item when there is no presentation, so callers must skip
            // null results.
            if (presentation == null)
                return null;
            HPDataAlertItem hpDataAlertItem = new HPDataAlertItem()
            {
                PresentationContent = presentation,
                IsNewPresentationContent = isNew,
                IsDCRAlert = false,
                IsContentAlert = true,
                IsEmailContentAlert = false,
                priority__v = "normal__v",
                ContentDownloadedDateTime = downloaded,
                PresentationKeyMsgs = new List<string>()
            };
            // A null key-message list becomes an empty one, so PresentationKeyMsgs is never null
            // for content items.
            hpDataAlertItem.PresentationKeyMsgs.AddRange(keyMsgNames ?? Enumerable.Empty<string>());
            hpDataAlertItem.ToggleText = MessageManager.getMessageCatalogWithDefault("CONTENT_UPDATE_SHOW_MORE", MessageCatalogConstants.MSG_CAT_CLM, "Show new and updated slides");
            return hpDataAlertItem;
        }

        public static HPDataAlertItem ToHPAlertItem(
          MApprovedDocument approvedDoc,
          DateTime? downloaded)
        {
            // Returns null for a null document. ContentDownloadedDateTime is set from the
            // document's created_date__v, which is the date CompareTo uses for this kind.
            return approvedDoc == null ? null : new HPDataAlertItem()
            {
                ApprovedDocContent = approvedDoc,
                IsDCRAlert = false,
                IsContentAlert = false,
                IsEmailContentAlert = true,
                priority__v = "normal__v",
                ContentDownloadedDateTime = new DateTime?(approvedDoc.created_date__v)
            };
        }

        /// <summary>
        /// The order is descending because x's date is compared with this item's date: if this item
        /// is dated later, the result is negative and this item comes first. A null x sorts after
        /// this item, and any exception during the comparison also returns -1.
        /// </summary>
        public int CompareTo(HPDataAlertItem x)
        {
            try
            {
                if (x == null)
                    return -1;
                // Each kind has its own date source: a plain alert uses activation_date__v, a DCR
                // uses modified_date__v, an approved document uses ContentDownloadedDateTime, and
                // presentation content uses GetCLMCompareToDate. A DCR item whose DCR is null, or
                // a plain item whose Alert is null, falls through to the last branch and ends up
                // undated.
                DateTime? nullable1;
                if (!x.IsContentAlert && !x.IsDCRAlert && !x.IsEmailContentAlert && x.Alert != null)
                    nullable1 = x.Alert.activation_date__v;
                else if (x.IsDCRAlert && x.DCR != null)
                    nullable1 = x.DCR.modified_date__v;
                else if (x.IsEmailContentAlert)
                    nullable1 = x.ContentDownloadedDateTime;
                else
                    nullable1 = x.IsContentAlert ? GetCLMCompareToDate(x) : new DateTime?();
                DateTime? nullable2;
                if (!IsContentAlert && !IsDCRAlert && !IsEmailContentAlert && Alert != null)
                    nullable2 = Alert.activation_date__v;
                else if (IsDCRAlert && DCR != null)
                    nullable2 = DCR.modified_date__v;
                else if (IsEmailContentAlert)
                    nullable2 = ContentDownloadedDateTime;
                else
                    nullable2 = IsContentAlert ? GetCLMCompareToDate(this) : new DateTime?();
                // When only this item has no date it sorts first; two undated items compare equal.
                if (!nullable2.HasValue)
                    return nullable1.HasValue ? -1 : 0;
                // When only x is undated, this item sorts after it, which keeps undated items at
                // the front.
                if (!nullable1.HasValue)
                    return 1;
                DateTime dateTime1 = nullable1.Value;
                DateTime dateTime2 = nullable2.Value;
                return dateTime1.CompareTo(dateTime2);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// New presentation content is dated by its backing object's creation date, or by null if
        /// either object is missing; existing content uses the download time passed to the factory.
        /// </summary>
        private DateTime? GetCLMCompareToDate(HPDataAlertItem x)
        {
            if (!x.IsNewPresentationContent)
                return x.ContentDownloadedDateTime;
            return x.PresentationContent != null ? x.PresentationContent.BackingObject?.created_date__v : new DateTime?();
        }
    }
}
