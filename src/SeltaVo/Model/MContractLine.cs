/*
 * Holds the values of one contract line as a bindable record. Each property keeps a private
 * backing field, and its setter calls RaisePropertyChanged, inherited from SObject, with the
 * property's own name so bound screens refresh. The setters differ only in when they notify.
 * contract__v notifies on every assignment. product__v first turns null into an empty string, and
 * the remaining setters compare the old and new value and notify only on a change. No setter
 * checks one value against another, so ranges, min/max pairs and totals are left to callers.
 * MContract reads product__v of each child line to build its cached ContractProductIds set.
 */
using System;

namespace SeltaVo.Model
{
    /// <summary>
    /// One product line of a contract. Holds inventory figures (im_), target amounts and quantities
    /// (om_), and service rates (em_), and raises change notifications for bound screens.
    /// </summary>
    public class MContractLine : SObject
    {
        // The object's API name, which nameof(...) of this member also gives.
        public const string contract_line__v = "contract_line__v";

        /// <summary>
        /// Starts as null because it has no initializer, unlike _product, which starts as an empty
        /// string, so readers of contract__v must allow for null until it is assigned.
        /// </summary>
        private string _contract;

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged; every
        /// other setter here raises only on a real change.
        /// </summary>
        public string contract__v
        {
            get
            {
                return _contract;
            }

            set
            {
                // No equality check guards this assignment, so writing the same value twice raises
                // PropertyChanged twice, and any listener reacting to it runs again each time.
                _contract = value;
                RaisePropertyChanged("contract__v");
            }
        }

        private string _deviceType;

        public string device_type__v
        {
            get
            {
                return _deviceType;
            }

            set
            {
                // String != compares text ordinally, so a different string instance with the same
                // characters raises nothing, while a change only in letter case, such as "A" to
                // "a", does raise a notification.
                if (_deviceType != value)
                {
                    _deviceType = value;
                    RaisePropertyChanged("device_type__v");
                }
            }
        }

        private string _externalId;

        public string external_id__v
        {
            get
            {
                return _externalId;
            }

            set
            {
                if (_externalId != value)
                {
                    _externalId = value;
                    // The literal passed here must match the property name exactly, because
                    // listeners match on that string; a mistyped name compiles fine but leaves
                    // bound screens stale.
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        /// <summary>
        /// The im_ figures are nullable, so an unset value stays apart from zero.
        /// </summary>
        private decimal? _imConsumerPrice;

        public decimal? im_consumer_price__v
        {
            get
            {
                return _imConsumerPrice;
            }

            set
            {
                // Decimal equality ignores trailing zeros, so with 1.0 stored, assigning 1.00
                // compares equal, raises nothing and keeps 1.0 with its original scale; null and 0
                // differ, so setting 0 over null does notify.
                if (_imConsumerPrice != value)
                {
                    _imConsumerPrice = value;
                    RaisePropertyChanged("im_consumer_price__v");
                }
            }
        }

        private long? _imFacingsSimple;

        public long? im_facings_simple__v
        {
            get
            {
                return _imFacingsSimple;
            }

            set
            {
                // Lifted long? comparison treats null and 0 as unequal, so the first assignment of
                // 0 to a new line notifies, while assigning null over null does not.
                if (_imFacingsSimple != value)
                {
                    _imFacingsSimple = value;
                    RaisePropertyChanged("im_facings_simple__v");
                }
            }
        }

        private long? _imFacingsHorizontal;

        public long? im_facings_horizontal__v
        {
            get
            {
                return _imFacingsHorizontal;
            }

            set
            {
                if (_imFacingsHorizontal != value)
                {
                    _imFacingsHorizontal = value;
                    RaisePropertyChanged("im_facings_horizontal__v");
                }
            }
        }

        private long? _imInventory;

        public long? im_inventory__v
        {
            get
            {
                return _imInventory;
            }

            set
            {
                if (_imInventory != value)
                {
                    _imInventory = value;
                    RaisePropertyChanged("im_inventory__v");
                }
            }
        }

        private string _imLayer;

        public string im_layer__v
        {
            get
            {
                return _imLayer;
            }

            set
            {
                if (_imLayer != value)
                {
                    _imLayer = value;
                    RaisePropertyChanged("im_layer__v");
                }
            }
        }

        private long? _imMovedGoods;

        public long? im_moved_goods__v
        {
            get
            {
                return _imMovedGoods;
            }

            set
            {
                if (_imMovedGoods != value)
                {
                    _imMovedGoods = value;
                    RaisePropertyChanged("im_moved_goods__v");
                }
            }
        }

        private string _imPosition;

        public string im_position__v
        {
            get
            {
                return _imPosition;
            }

            set
            {
                if (_imPosition != value)
                {
                    _imPosition = value;
                    RaisePropertyChanged("im_position__v");
                }
            }
        }

        private long? _imFacingsVertical;

        public long? im_facings_vertical__v
        {
            get
            {
                return _imFacingsVertical;
            }

            set
            {
                if (_imFacingsVertical != value)
                {
                    _imFacingsVertical = value;
                    RaisePropertyChanged("im_facings_vertical__v");
                }
            }
        }

        private bool _lock;

        public bool lock__v
        {
            get
            {
                return _lock;
            }

            set
            {
                // This flag belongs to the line alone; MContract.isLocked reads the contract's own
                // lock__v, so setting it here does not make the parent contract count as locked.
                if (_lock != value)
                {
                    _lock = value;
                    RaisePropertyChanged("lock__v");
                }
            }
        }

        private DateTime? _endDate;

        public DateTime? end_date__v
        {
            get
            {
                return _endDate;
            }

            set
            {
                // DateTime equality compares ticks only and ignores Kind, so assigning the same
                // ticks with a different Kind raises nothing and the stored Kind stays as it was.
                if (_endDate != value)
                {
                    _endDate = value;
                    RaisePropertyChanged("end_date__v");
                }
            }
        }

        private DateTime? _startDate;

        public DateTime? start_date__v
        {
            get
            {
                return _startDate;
            }

            set
            {
                // No check ties start to end, so a start later than the end date is stored as
                // given and notified like any other change.
                if (_startDate != value)
                {
                    _startDate = value;
                    RaisePropertyChanged("start_date__v");
                }
            }
        }

        /// <summary>
        /// The om_ target, achieved and remaining figures are not nullable and default to zero.
        /// Nothing here keeps remaining equal to target minus achieved; for example, a target of 10
        /// and achieved of 4 does not set remaining to 6. The caller must set each value.
        /// </summary>
        private decimal _omListAmountAchieved;

        public decimal om_list_amount_achieved__v
        {
            get
            {
                return _omListAmountAchieved;
            }

            set
            {
                // Because the field defaults to 0, assigning 0 to a fresh line raises no
                // notification, and listeners bound beforehand see nothing until a value other
                // than 0 is set.
                if (_omListAmountAchieved != value)
                {
                    _omListAmountAchieved = value;
                    RaisePropertyChanged("om_list_amount_achieved__v");
                }
            }
        }

        private decimal _omListAmountRemaining;

        public decimal om_list_amount_remaining__v
        {
            get
            {
                return _omListAmountRemaining;
            }

            set
            {
                if (_omListAmountRemaining != value)
                {
                    // Decimal accepts any sign, so a negative remaining amount, as when achieved
                    // already exceeds target, is stored and notified as given.
                    _omListAmountRemaining = value;
                    RaisePropertyChanged("om_list_amount_remaining__v");
                }
            }
        }

        private decimal _omListAmountTarget;

        public decimal om_list_amount_target__v
        {
            get
            {
                return _omListAmountTarget;
            }

            set
            {
                if (_omListAmountTarget != value)
                {
                    _omListAmountTarget = value;
                    RaisePropertyChanged("om_list_amount_target__v");
                }
            }
        }

        private decimal _omNetAmountAchieved;

        public decimal om_net_amount_achieved__v
        {
            get
            {
                return _omNetAmountAchieved;
            }

            set
            {
                if (_omNetAmountAchieved != value)
                {
                    _omNetAmountAchieved = value;
                    RaisePropertyChanged("om_net_amount_achieved__v");
                }
            }
        }

        private decimal _omNetAmountRemaining;

        public decimal om_net_amount_remaining__v
        {
            get
            {
                return _omNetAmountRemaining;
            }

            set
            {
                if (_omNetAmountRemaining != value)
                {
                    _omNetAmountRemaining = value;
                    RaisePropertyChanged("om_net_amount_remaining__v");
                }
            }
        }

        private decimal _omNetAmountTarget;

        public decimal om_net_amount_target__v
        {
            get
            {
                return _omNetAmountTarget;
            }

            set
            {
                if (_omNetAmountTarget != value)
                {
                    _omNetAmountTarget = value;
                    RaisePropertyChanged("om_net_amount_target__v");
                }
            }
        }

        /// <summary>
        /// Quantities are whole numbers (long), while amounts are decimal.
        /// </summary>
        private long _omQuantityAchieved;

        public long om_quantity_achieved__v
        {
            get
            {
                return _omQuantityAchieved;
            }

            set
            {
                // Follows the same default-to-zero rule as the amounts: assigning 0 to a new line
                // notifies nothing, and being a long, it cannot hold a fractional quantity.
                if (_omQuantityAchieved != value)
                {
                    _omQuantityAchieved = value;
                    RaisePropertyChanged("om_quantity_achieved__v");
                }
            }
        }

        private long _omQuantityRemaining;

        public long om_quantity_remaining__v
        {
            get
            {
                return _omQuantityRemaining;
            }

            set
            {
                if (_omQuantityRemaining != value)
                {
                    _omQuantityRemaining = value;
                    RaisePropertyChanged("om_quantity_remaining__v");
                }
            }
        }

        private long _omQuantityTarget;

        public long om_quantity_target__v
        {
            get
            {
                return _omQuantityTarget;
            }

            set
            {
                if (_omQuantityTarget != value)
                {
                    _omQuantityTarget = value;
                    RaisePropertyChanged("om_quantity_target__v");
                }
            }
        }

        private bool _overrideLock;

        public bool override_lock__v
        {
            get
            {
                return _overrideLock;
            }

            set
            {
                // Neither MContract.isLocked nor MContract.IsEditable reads this flag, so setting
                // it by itself changes nothing in the lock and edit rules of the contract.
                if (_overrideLock != value)
                {
                    _overrideLock = value;
                    RaisePropertyChanged("override_lock__v");
                }
            }
        }

        private string _product = string.Empty;

        /// <summary>
        /// A null assignment is stored as an empty string, so this value is never null.
        /// MContract.ContractProductIds reads this value, and since that set is cached, a change
        /// here is not reflected there.
        /// </summary>
        public string product__v
        {
            get
            {
                return _product;
            }

            set
            {
                // Normalizing before the comparison matters: with "" stored, assigning null
                // becomes "", compares equal and raises nothing; comparing first would treat null
                // and "" as different values.
                if (value == null)
                {
                    value = string.Empty;
                }

                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }

        private string _productIdentifier;

        public string product_identifier__v
        {
            get
            {
                return _productIdentifier;
            }

            set
            {
                if (_productIdentifier != value)
                {
                    // Kept apart from product__v: it has no null normalization, so it can hold
                    // null, and MContract.ContractProductIds does not read it.
                    _productIdentifier = value;
                    RaisePropertyChanged("product_identifier__v");
                }
            }
        }

        private decimal? _emRate;

        /// <summary>
        /// The em_ rate and service-quantity values each have a min and max, but the setters do not
        /// check value against min or max, nor that min is not above max.
        /// </summary>
        public decimal? em_rate__v
        {
            get
            {
                return _emRate;
            }

            set
            {
                // Nullable equality: null equals null, so clearing a value that is already null
                // raises nothing.
                if (_emRate == value)
                {
                    // The early return has the same effect as the nested if in the earlier
                    // setters: an unchanged value leaves both the field and the listeners
                    // untouched.
                    return;
                }

                _emRate = value;
                // nameof yields "em_rate__v" at compile time, so renaming the property keeps the
                // notified name in step, unlike the literal strings in the setters above.
                RaisePropertyChanged(nameof(em_rate__v));
            }
        }

        private decimal? _emRateMax;

        public decimal? em_rate_max__v
        {
            get
            {
                return _emRateMax;
            }

            set
            {
                if (_emRateMax == value)
                {
                    return;
                }

                _emRateMax = value;
                RaisePropertyChanged(nameof(em_rate_max__v));
            }
        }

        private decimal? _emRateMin;

        public decimal? em_rate_min__v
        {
            get
            {
                return _emRateMin;
            }

            set
            {
                if (_emRateMin == value)
                {
                    return;
                }

                _emRateMin = value;
                RaisePropertyChanged(nameof(em_rate_min__v));
            }
        }

        private string _emRateType;

        public string em_rate_type__v
        {
            get
            {
                return _emRateType;
            }

            set
            {
                // Ordinal string equality treats null and "" as different, so switching between
                // them stores the new value and notifies.
                if (_emRateType == value)
                {
                    return;
                }

                _emRateType = value;
                RaisePropertyChanged(nameof(em_rate_type__v));
            }
        }

        private string _service__v;

        public string service__v
        {
            get
            {
                return _service__v;
            }

            set
            {
                if (_service__v == value)
                {
                    return;
                }

                _service__v = value;
                RaisePropertyChanged(nameof(service__v));
            }
        }

        private string _serviceName;

        public string service_name__v
        {
            get
            {
                return _serviceName;
            }

            set
            {
                if (_serviceName == value)
                {
                    return;
                }

                // Stored independently of service__v; assigning a new service does not update or
                // clear this name, so callers must set both.
                _serviceName = value;
                RaisePropertyChanged(nameof(service_name__v));
            }
        }

        private decimal? _emServiceQuantity;

        public decimal? em_service_quantity__v
        {
            get
            {
                return _emServiceQuantity;
            }

            set
            {
                // Decimal equality ignores scale here too, so 2 and 2.0 count as the same
                // quantity, and whichever form was assigned first stays stored.
                if (_emServiceQuantity == value)
                {
                    return;
                }

                _emServiceQuantity = value;
                RaisePropertyChanged(nameof(em_service_quantity__v));
            }
        }

        private decimal? _emServiceQuantityMax;

        public decimal? em_service_quantity_max__v
        {
            get
            {
                return _emServiceQuantityMax;
            }

            set
            {
                if (_emServiceQuantityMax == value)
                {
                    return;
                }

                _emServiceQuantityMax = value;
                RaisePropertyChanged(nameof(em_service_quantity_max__v));
            }
        }

        private decimal? _emServiceQuantityMin;

        public decimal? em_service_quantity_min__v
        {
            get
            {
                return _emServiceQuantityMin;
            }

            set
            {
                if (_emServiceQuantityMin == value)
                {
                    return;
                }

                _emServiceQuantityMin = value;
                RaisePropertyChanged(nameof(em_service_quantity_min__v));
            }
        }

        private decimal? _emTotalPayment;

        public decimal? em_total_payment__v
        {
            get
            {
                return _emTotalPayment;
            }

            set
            {
                // Not derived from rate and quantity: with em_rate__v at 2 and
                // em_service_quantity__v at 5, this stays at its last assigned value, null on a
                // new line, rather than becoming 10.
                if (_emTotalPayment == value)
                {
                    return;
                }

                _emTotalPayment = value;
                RaisePropertyChanged(nameof(em_total_payment__v));
            }
        }

        /// <summary>
        /// Sets the object name used for this record type.
        /// </summary>
        public MContractLine()
        {
            // The constructor writes the literal rather than the contract_line__v constant, so the
            // two must be kept equal by hand; each new line gets this name before any of its
            // properties is set.
            SObjName = "contract_line__v";
        }
    }
}
