/*
 * Compares records by either their vault ID or their mobile ID. For example, a key built from an
 * SObject with the mobile ID "M" equals a key built from the string "M".
 */
using SeltaVo.Model;

namespace SeltaVo.ViewModel.EM
{
    class EquijoinKey
    {
        private readonly string _vaultID;
        private readonly string _mobileID;
        private readonly bool _cantEqualAnything;

        public EquijoinKey(SObject referencedObject)
        {
            _vaultID = referencedObject.id;
            _mobileID = referencedObject.mobile_id__v;
        }

        public EquijoinKey(string referenceID)
        {
            _vaultID = referenceID;
            _mobileID = referenceID;
            // A null or empty reference ID produces a key that equals nothing, not even itself.
            _cantEqualAnything = string.IsNullOrEmpty(referenceID);
        }

        public override bool Equals(object obj)
        {
            var key = obj as EquijoinKey;
            if (key == null)
                return false;
            else if (_cantEqualAnything || key._cantEqualAnything)
                return false;
            else if ((!string.IsNullOrEmpty(_vaultID) && _vaultID == key._vaultID)
                || (!string.IsNullOrEmpty(_mobileID) && _mobileID == key._mobileID))
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            // Two keys can be equal through either of two IDs, so any hash based on one ID could
            // disagree with Equals. A constant hash keeps the two consistent, and hash-based
            // collections then fall back to calling Equals on every entry.
            return 0;
        }
    }
}
