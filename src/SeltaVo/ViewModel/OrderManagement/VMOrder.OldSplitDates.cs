/*
 * Validates and applies an editable list of split delivery entries against the order's delivery
 * window and minimum-spacing rules. OldSplitDatesSave checks every entry, writes per-entry error
 * text and stops on any error. Otherwise it sorts the entries, copies them into DeliveryDates and
 * moves each order line's quantities to the entries' new positions, and then OldSplitDatesFinished
 * empties the list, hides the control and reruns the split rules. GetErrorsForDate recomputes one
 * entry's errors and warnings from the same rules without saving. AddOldSplitDate and the
 * collection-changed handler keep the list's defaults and labels current.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Reactive;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml.XPath;
using Arts.Shared.Service.Base;
using AutoMapper.Internal;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.DataAccess;
using SeltaVo.Service;
using SeltaVo.Service.Report.VqlToQuery;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVoBase.ChangeDetection;
using VqlTranslation;
using MyNamespace;
using OrderManagementPlugins;
using SeltaVo.Common.Json.Converters.SpecificConverters.Log;
using SeltaVo.Data;
using SeltaVo.FormTag.Helper;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Model.ReferenceData;
using SeltaVo.Service.Excel;
using SeltaVo.Service.Log;
using SeltaVo.Settings;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.PayerAddress;
using ServiceLocator = CommonServiceLocator.ServiceLocator;

namespace SeltaVo.ViewModel.OrderManagement {
    public partial class VMOrder : VMBase, IEmailReceiptVM {
        private static readonly List<OrderReport> _staticReports = new List<OrderReport>();

        private static readonly string[] FieldsOnOrderLineView = {
            "local_currency__sys", "order_total_quantity__v", "order_list_amount__v", "order_net_amount__v", "order_total_discount__v", "order_total_profit__v"
        };

        /// <summary>
        /// Public static set, so one instance is shared by every VMOrder.
        /// </summary>
        public static ISet<string> DeliveryOrderReadOnlyFields = new HashSet<string> {
            "order_discount__v", "order_campaign__v", "payment__v", "local_currency__sys", "object_type__v", "wholesaler__v", "order_date__v", "contract__v"
        };

        /// <summary>
        /// Whenever any entry gets an error, this returns without touching DeliveryDates or
        /// order-line quantities, and the messages stay on the entries for display. A save with no
        /// errors commits the split and empties the editing list.
        /// </summary>
        private void OldSplitDatesSave() {
            bool hasErrors = false;
            var erroneousDeliveries = new List<DeliveryDate>();
            // Both error fields are reset first so that messages from an earlier save attempt do
            // not linger on an entry that is now valid.
            foreach (DeliveryDate dt in _oldSplitDeliveryDates) {
                dt.ErrorDate = string.Empty;
                dt.ErrorAddress = string.Empty;
                // A missing date is a required-field error. A date before the order date is an
                // error only when the order has a date.
                if (dt.Date == null) {
                    dt.ErrorDate = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
                    hasErrors = true;
                } else if (Order.order_date__v.HasValue && dt.Date.Value.CompareTo(Order.order_date__v.Value) < 0) {
                    dt.ErrorDate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_EARLY_DELIVERY_DATE, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Date can not be earlier than the order date.");
                    hasErrors = true;
                }

                // The window and minimum-spacing checks below run only when at least one window
                // rule or a minimum-window rule is loaded.
                if (_orderDeliveryWindowRule.Count > 0 || _orderDeliveryMinWindowRule != null) {
                    // Window checks run only when the rule engine's conflict check returns false.
                    // When it returns true, no entry is collected here.
                    if (_orderDeliveryWindowRule.Count > 0 && !RuleEngine.CheckDateConflictDeliveryRules(_orderDeliveryWindowRule)) {
                        // Only bound rules take part. hasError is set when
                        // IsDeliveryWindowSatified returns true for a bound rule that has a start
                        // or end date. An entry is therefore collected when none of those rules
                        // accepts its date, which includes a null date or no bound rule with
                        // window dates.
                        var boundRules = _orderDeliveryWindowRule.Where(x => x.limit_bound__v).ToList();
                        bool hasError = false;
                        foreach (OrderRule boundRule in boundRules) {
                            if (boundRule != null) {
                                if (boundRule.delivery_start_date__v != null || boundRule.delivery_end_date__v != null) {
                                    if (dt.Date != null) {
                                        if (boundRule.IsDeliveryWindowSatified(dt.Date.Value)) {
                                            hasError = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Collected entries get the combined window message after the loop, unless
                        // they already carry another date error by then.
                        if (!hasError) {
                            erroneousDeliveries.Add(dt);
                        }
                    }

                    // Spacing is checked only when there are fewer than two minimum-window
                    // conflict rules and the entry has no date error yet. The entry is compared
                    // with every other dated entry, and the first one closer than
                    // min_delivery_time_frame__v days marks it.
                    if (Rules.GetMinimumWindowConflictRules().Count < 2 && String.IsNullOrEmpty(dt.ErrorDate)) {
                        if (_orderDeliveryMinWindowRule != null && _orderDeliveryMinWindowRule.limit_bound__v) {
                            for (int i = 0; i < _oldSplitDeliveryDates.Count; i++) {
                                if (_oldSplitDeliveryDates[i] != dt && _oldSplitDeliveryDates[i].Date != null && dt.Date != null) {
                                    // Example: with a minimum of 3, entries on the 10th and 12th
                                    // are 2 days apart, so each is flagged on its own turn unless
                                    // it already had a date error. The 10th and 13th are exactly 3
                                    // apart and pass. TotalDays includes any time-of-day fraction.
                                    if ((Math.Abs(((DateTime)dt.Date - (DateTime)_oldSplitDeliveryDates[i].Date).TotalDays) < _orderDeliveryMinWindowRule.min_delivery_time_frame__v)) {
                                        var warningMessage = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_MIN_DELIVERY_TIME_FRAME_WARNING, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "{0} is not valid. Minimum of {1} days is required between deliveries."), ((DateTime)dt.Date).ToString("d", LocalizationUtils.Culture), _orderDeliveryMinWindowRule.min_delivery_time_frame__v);
                                        dt.ErrorDate = warningMessage;
                                        hasErrors = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // An address is required only when _labelShipTo is set. AddressNone counts as
                // missing, just like null.
                if (_labelShipTo != null) {
                    if (dt.Address == MAddress.AddressNone || dt.Address == null) {
                        dt.ErrorAddress = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
                        hasErrors = true;
                    }
                }
            }

            // Runs once, after all entries are checked. Bound rule messages are joined with line
            // breaks and no trailing break. With no bound rules the message stays empty and
            // hasErrors is not set here.
            if (!RuleEngine.CheckDateConflictDeliveryRules(_orderDeliveryWindowRule)) {
                string errorMessage = string.Empty;
                var errorBuilder = new StringBuilder();
                if (erroneousDeliveries.Count > 0) {
                    var boundRules = _orderDeliveryWindowRule.Where(x => x.limit_bound__v).ToList();
                    for (int index = 0; index < boundRules.Count; index++) {
                        if (index < boundRules.Count - 1) {
                            errorBuilder.AppendLine(boundRules[index].GetDeliveryWindowErrorMessage());
                        } else {
                            errorBuilder.Append(boundRules[index].GetDeliveryWindowErrorMessage());
                        }
                        hasErrors = true;
                    }

                    errorMessage = errorBuilder.ToString();
                    // Entries that already show a required, early-date or spacing error keep that
                    // message instead.
                    foreach (DeliveryDate dt in erroneousDeliveries) {
                        if (String.IsNullOrEmpty(dt.ErrorDate)) {
                            dt.ErrorDate = errorMessage;
                        }
                    }
                }
            }

            // Nothing has been modified before this point, so returning leaves the order as it was
            // before the save.
            if (hasErrors) {
                return;
            }

            // OrderBy with an identity key sorts by DeliveryDate's default comparer. The query is
            // deferred, so Count() and ElementAt re-evaluate the sort on each loop pass.
            var orderedListOfDeliveries = OldSplitDeliveryDates.OrderBy(x => x);
            var orderedOrderLines = new Dictionary<int, long[]>();
            DeliveryDates.Clear();
            for (var index = 0; index < orderedListOfDeliveries.Count(); index++) {
                var deliveryDate = orderedListOfDeliveries.ElementAt(index);
                // Entries with a negative OriginalIndex carry no earlier quantities. For the
                // others, each order line's quantity at the entry's old slot is stored under the
                // entry's sorted position. For example, an entry that was slot 2 and now sorts
                // first stores every line's slot-2 quantity under key 0.
                if (deliveryDate.OriginalIndex >= 0) {
                    var deliveryQuanityList = new List<long>();
                    for (int innerIndex = 0; innerIndex < OrderLines.Count; innerIndex++) {
                        deliveryQuanityList.Add(OrderLines[innerIndex][deliveryDate.OriginalIndex]);
                    }

                    orderedOrderLines[index] = deliveryQuanityList.ToArray();
                }

                // A new DeliveryDate is built per entry, so only date, address, payer, lock state
                // and wholesaler carry over. Error text, warnings and OriginalIndex stay on the
                // editing copy.
                var dt = new DeliveryDate {
                    Date = deliveryDate.Date,
                    Address = deliveryDate.Address,
                    Payer = deliveryDate.Payer,
                    Locked = deliveryDate.Locked,
                    WholeSaler = deliveryDate.WholeSaler
                };

                DeliveryDates.Add(dt);
            }

            // The quantities were captured above, before this clearing would erase them.
            foreach (VMOrderLine line in SafeOrderLines) {
                line.ClearSplitQuantity();
            }

            // Values are assigned by position. SafeOrderLines must list lines in the same order
            // and number as OrderLines did when the quantities were captured; otherwise each array
            // index is misaligned or out of range.
            if (orderedOrderLines.Count > 0) {
                foreach (KeyValuePair<int, long[]> splitQuantity in orderedOrderLines) {
                    int lineIndex = 0;
                    foreach (VMOrderLine line in SafeOrderLines) {
                        // DeliveryChangeFromCalc is on only around the single indexer write for
                        // each line.
                        line.DeliveryChangeFromCalc = true;
                        line[splitQuantity.Key] = splitQuantity.Value[lineIndex++];
                        line.DeliveryChangeFromCalc = false;
                    }
                }
            } else {
                // With no carried-over quantities, every line's first delivery slot is set to
                // zero.
                foreach (VMOrderLine line in SafeOrderLines) {
                    line.DeliveryChangeFromCalc = true;
                    line[0] = 0;
                    line.DeliveryChangeFromCalc = false;
                }
            }

            // The editing list is emptied and the split rules rerun only after DeliveryDates and
            // the quantities are final.
            OldSplitDatesFinished();
        }

        /// <summary>
        /// Removing items one at a time from the end raises a separate remove notification for each
        /// entry. The collection-changed handler therefore renumbers labels after every step.
        /// </summary>
        private void ClearOldSplitDates() {
            for (int i = _oldSplitDeliveryDates.Count - 1; i >= 0; i--) {
                _oldSplitDeliveryDates.RemoveAt(i);
            }
        }

        /// <summary>
        /// Order matters: the list is emptied and the control hidden before the rule engine reruns
        /// the split delivery rules.
        /// </summary>
        private void OldSplitDatesFinished() {
            ClearOldSplitDates();
            ShowSplitDatesControl = false;

            RuleEngine.RunOldSplitDeliveryRules();
        }

        /// <summary>
        /// A new entry defaults to the order's ship address, the payer, and the wholesaler whose id
        /// matches the order's wholesaler (null if none matches). Its date stays empty, so saving
        /// before a date is picked reports a required-field error.
        /// </summary>
        private void AddOldSplitDate() {
            _oldSplitDeliveryDates.Add(new DeliveryDate {
                Address = ShipAddress,
                Payer = AccountPartnerPayer,
                WholeSaler = WholeSalers.FirstOrDefault(x => x.id == Order.wholesaler__v)
            });
        }


        /// <summary>
        /// Labels are rebuilt from scratch on every change so they stay consecutive after removals.
        /// For example, removing the second of three entries relabels the third as " 2". The
        /// leading space is part of the label text.
        /// </summary>
        private void OldSplitDeliveryDates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            for (int i = 0; i < _oldSplitDeliveryDates.Count; i++) {
                _oldSplitDeliveryDates[i].LabelIndex = " " + (i + 1);
            }

            // Raised so that bindings re-read OldSplitAddDateEnabled after each add or remove.
            RaisePropertyChanged("OldSplitAddDateEnabled");
        }


        public ObservableCollection<DeliveryDate> OldSplitDeliveryDates {
            get { return _oldSplitDeliveryDates; }
        }

        /// <summary>
        /// Rebuilds one entry's error and warning state without saving. For the single ErrorDate
        /// text, the early-date message overrides a spacing error, which overrides the combined
        /// window message. Price-book conflict text goes only into the message lists. The editing
        /// list must be non-empty, because the final step compares the entry with the list's first
        /// entry.
        /// </summary>
        private void GetErrorsForDate(DeliveryDate dt) {
            var errorDateString = string.Empty;
            var hasDateErrors = false;
            var datesWarningString = string.Empty;

            // Clearing all Error/Warning Information
            dt.ErrorDate = string.Empty;
            dt.WarningDate = string.Empty;
            dt.WarningMessages.Clear();
            dt.ErrorMessages.Clear();
            // Collects text that is later joined into WarningDate. The entry's WarningMessages and
            // ErrorMessages receive their text as each check runs.
            var warningMessages = new List<string>();

            // Checking if there are any Date Conflicts
            if (!RuleEngine.CheckDateConflictDeliveryRules(_orderDeliveryWindowRule)) {
                // Stays true unless some rule with a start or end date returns true from
                // IsDeliveryWindowSatified for the entry's date. The loop does not stop early, but
                // the outcome is the same.
                var satisfiesRule = true;

                // Finding bound rules
                var boundRules = _orderDeliveryWindowRule;
                // If any rule is bound, only the bound rules are checked. If none is bound, all
                // window rules are checked, and their failures become warnings instead of errors.
                if (_orderDeliveryWindowRule.Any(x => x.limit_bound__v)) {
                    boundRules = _orderDeliveryWindowRule.Where(x => x.limit_bound__v).ToList();
                }

                foreach (OrderRule boundRule in boundRules) {
                    if (boundRule.delivery_start_date__v != null || boundRule.delivery_end_date__v != null) {
                        if (dt.Date != null) {
                            if (boundRule.IsDeliveryWindowSatified(dt.Date.Value)) {
                                satisfiesRule = false;
                            }
                        }
                    }
                }

                //getting delivery error/warning message
                var warningDateErrorBuilder = new List<string>();
                // When the date passes no rule, including a null date or no rule with window
                // dates, each checked rule's message is recorded: as errors when the checked rules
                // are bound, and as warnings otherwise.
                if (satisfiesRule) {
                    if (boundRules.Any(x => x.limit_bound__v)) {
                        foreach (OrderRule orderRule in boundRules) {
                            warningDateErrorBuilder.Add(orderRule.GetDeliveryWindowErrorMessage());
                            dt.ErrorMessages.Add(orderRule.GetDeliveryWindowErrorMessage());
                            hasDateErrors = true;
                        }
                    } else {
                        foreach (OrderRule orderRule in boundRules) {
                            warningMessages.Add(orderRule.GetDeliveryWindowErrorMessage());
                            dt.WarningMessages.Add(orderRule.GetDeliveryWindowErrorMessage());
                        }
                    }
                }

                var err = new StringBuilder();

                // Joined with line breaks between messages and none after the last.
                for (int i = 0; i < warningDateErrorBuilder.Count; i++) {
                    if (i < warningDateErrorBuilder.Count - 1) {
                        err.AppendLine(warningDateErrorBuilder[i]);
                    } else {
                        err.Append(warningDateErrorBuilder[i]);
                    }
                }

                errorDateString = err.ToString();
            } else {
                // Builds a message from the order name and the distinct non-empty price books of
                // the window rules, joined with ";;". For example, price books A, B, A give
                // "A;;B". The text goes into both lists, but neither hasDateErrors nor
                // errorDateString is set.
                string errorMessageWithDefault = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_OM_PRICE_BOOK_DELIVERY_ERROR,
                    MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT,
                    "Delivery Rule for ({0}) could not be verified due to a configuration conflict between ({1})"
                );

                var multiplePriceBooks = new StringBuilder();
                var errorString = 
                    (from e in new HashSet<string>(Enumerable.ToList(
                        _orderDeliveryWindowRule.Where(x => !String.IsNullOrEmpty(x.price_book__v))).Select(x => x.price_book__v)
                    ) select e).ToList();
                
                for (var i = 0; i < errorString.Count; i++) {
                    multiplePriceBooks.Append(errorString[i]);
                    if (i != errorString.Count - 1) {
                        multiplePriceBooks.Append(";;");
                    }
                }

                string errorMessageFormatted = string.Format(errorMessageWithDefault, Order.name__v, multiplePriceBooks);

                dt.WarningMessages.Add(errorMessageFormatted);
                dt.ErrorMessages.Add(errorMessageFormatted);
            }

            // Dates are outside minimum window
            var orderRules = Rules.GetMinimumWindowConflictRules();
            // Spacing is checked only when there are fewer than two minimum-window conflict rules.
            // With two or more, the same price-book conflict message is built from those rules
            // instead.
            if (orderRules.Count < 2) {
                if (_orderDeliveryMinWindowRule != null) {
                    for (int i = 0; i < _oldSplitDeliveryDates.Count; i++) {
                        if (dt.Date != null && _oldSplitDeliveryDates[i].Date != null && dt != _oldSplitDeliveryDates[i]) {
                            // Only the first other entry closer than min_delivery_time_frame__v
                            // days counts. A bound minimum rule makes it an error that replaces
                            // any window text in errorDateString; an unbound rule makes it a
                            // warning.
                            if (Math.Abs(((DateTime) dt.Date - _oldSplitDeliveryDates[i].Date.Value).TotalDays) < _orderDeliveryMinWindowRule.min_delivery_time_frame__v) {
                                string warningMessage = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_MIN_DELIVERY_TIME_FRAME_WARNING, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "{0} is not valid. Minimum of {1} days is required between deliveries."), ((DateTime)dt.Date).ToString("d", LocalizationUtils.Culture), _orderDeliveryMinWindowRule.min_delivery_time_frame__v);
                                if (_orderDeliveryMinWindowRule.limit_bound__v) {
                                    hasDateErrors = true;
                                    errorDateString = warningMessage;
                                    dt.ErrorMessages.Add(warningMessage);
                                    break;
                                } else {
                                    warningMessages.Add(warningMessage);
                                    dt.WarningMessages.Add(warningMessage);
                                    break;
                                }
                            }
                        }
                    }
                }
            } else {
                string errorMessageWithDefault = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_OM_PRICE_BOOK_DELIVERY_ERROR,
                    MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT,
                    "Delivery Rule for ({0}) could not be verified due to a configuration conflict between ({1})"
                );

                var multiplePriceBooks = new StringBuilder();
                var errorString = 
                    (from e in new HashSet<string>(Enumerable.ToList(
                        orderRules.Where(x => !String.IsNullOrEmpty(x.price_book__v))).Select(x => x.price_book__v)
                    ) select e).ToList();
                
                for (var i = 0; i < errorString.Count; i++) {
                    multiplePriceBooks.Append(errorString[i]);
                    if (i != errorString.Count - 1) {
                        multiplePriceBooks.Append(";;");
                    }
                }

                string errorMessageFormatted = string.Format(errorMessageWithDefault, Order.name__v, multiplePriceBooks);
                dt.WarningMessages.Add(errorMessageFormatted);
                dt.ErrorMessages.Add(errorMessageFormatted);
            }

            var datesWarning = new StringBuilder();
            for (int i = 0; i < warningMessages.Count; i++) {
                if (i < warningMessages.Count - 1) {
                    datesWarning.AppendLine(warningMessages[i]);
                } else {
                    datesWarning.Append(warningMessages[i]);
                }
            }

            datesWarningString = datesWarning.ToString();

            // Always reassigned, so WarningDate is empty when no warnings were collected.
            dt.WarningDate = datesWarningString;

            // The early-date message replaces any earlier error text. A null date counts as an
            // error without adding a message.
            if (dt.Date != null) {
                if (Order.order_date__v.HasValue && ((DateTime)dt.Date).CompareTo(Order.order_date__v.Value) < 0) {
                    errorDateString = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_EARLY_DELIVERY_DATE, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Date can not be earlier than the order date.");
                    dt.ErrorMessages.Add(errorDateString);
                    hasDateErrors = true;
                }
            } else {
                hasDateErrors = true;
            }                

            //Setting the data to be displayed
            if (dt != _oldSplitDeliveryDates[0] && hasDateErrors && _orderDeliveryWindowRule.Any(x => x.limit_bound__v)) {
                // For any entry except the first, a date error under a bound window rule clears
                // the date itself and leaves ErrorDate empty. The first entry, and every case
                // without a bound rule, shows errorDateString instead.
                dt.Date = null; //this is intentionally set this way to throw an visual error
            } else {
                dt.ErrorDate = !string.IsNullOrEmpty(errorDateString) ? errorDateString : string.Empty;
            }
        }
    }
}
