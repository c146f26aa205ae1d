/*
 * Holds one change to the dictionary as a pair: the kind of CollectionChange that happened and the
 * key it touched.
 */
using Windows.Foundation.Collections;

namespace Tortenex.CrmDesktop.Universal;

public partial class ObservableDictionary<K, V>
{
    private partial class ObservableDictionaryChangedEventArgs
    {
        public ObservableDictionaryChangedEventArgs(
            CollectionChange change,
            K key)
        {
            CollectionChange = change;
            Key = key;
        }
    }
}
