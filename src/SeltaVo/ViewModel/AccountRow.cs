/*
 * Holds one account's data as text. AccountRow keeps the account id, its own field values and
 * three keyed groups of SubRow for product metrics, tsf__v and addresses; each SubRow keeps its
 * own field values and a display flag. The dictionaries are created with the object and have no
 * setters, so callers fill them in place.
 */
using System.Collections.Generic;
using SeltaVo.Sync;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    public class AccountRow
    {
        public AccountRow()
        {
        }

        string id;
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        Dictionary<string, string> fields = new Dictionary<string, string>();
        public Dictionary<string, string> Fields
        {
            get
            {
                return fields;
            }
        }

        /// <summary>
        /// Add with a key that is already present throws ArgumentException, while the indexer
        /// replaces the entry.
        /// </summary>
        Dictionary<string, SubRow> productMetrics = new Dictionary<string, SubRow>();
        public Dictionary<string, SubRow> ProductMetrics
        {
            get
            {
                return productMetrics;
            }
        }

        Dictionary<string, SubRow> tsf = new Dictionary<string, SubRow>();
        public Dictionary<string, SubRow> TSF
        {
            get
            {
                return tsf;
            }
        }

        Dictionary<string, SubRow> addresses = new Dictionary<string, SubRow>();
        public Dictionary<string, SubRow> Addresses
        {
            get
            {
                return addresses;
            }
        }
    }

    public class SubRow
    {
        /// <summary>
        /// Stays false unless a caller sets it.
        /// </summary>
        bool display = false;
        public bool Display
        {
            get
            {
                return display;
            }
            set
            {
                display = value;
            }
        }

        Dictionary<string, string> fields = new Dictionary<string, string>();
        public Dictionary<string, string> Fields
        {
            get
            {
                return fields;
            }
        }
    }
}
