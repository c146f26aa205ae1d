using System;

namespace SeltaVo.ViewModel
{
    public class MyKeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public MyKeyValue(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }

        public override bool Equals(object obj)
        {
            MyKeyValue kvp = obj as MyKeyValue;
            if (kvp == null)
            {
                return false;
            }

            // Both Key and Value must match, and a null Key or Value on the compared instance
            // matches only a null on this instance.
            return string.Equals(kvp.Key, Key) && string.Equals(kvp.Value, Value);
        }

        public override int GetHashCode()
        {
            // Hashes the concatenation, so "ab"+"c" and "a"+"bc" collide. That is harmless,
            // because Equals still tells them apart.
            return (Key + Value).GetHashCode();
        }
    }
}
