/*
 * Wraps a loose key-value record in a dictionary exposed as AlignedData. DictionaryName returns
 * that property's name as a string.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.ViewModel;

namespace SeltaVo.Model.Align
{
    public class AlignConnectedObject : TortenexObservableObject
    {
        private IDictionary<string, object> _alignedData = new ObservableDictionary<string, object>();
        public IDictionary<string, object> AlignedData
        {
            get { return _alignedData; }
            set { _alignedData = value; }
        }
        public static string DictionaryName { get { return "AlignedData"; } }

        /// <summary>
        /// Copies each entry from dic into the new dictionary. A null dic throws when the loop
        /// enumerates it.
        /// </summary>
        public AlignConnectedObject(Dictionary<String, Object> dic)
        {
            foreach (KeyValuePair<String, Object> entry in dic)
            {
                _alignedData.Add(entry.Key, entry.Value);
            }
        }
    }
}
