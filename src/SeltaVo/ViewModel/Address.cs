using System;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Singular address objects that is used in a e list.
    /// </summary>
    public class Address : IComparable
    {
        private string _street;
        private string _city;
        private string _state;
        private string _zip;

        /// <summary>
        /// Street
        /// </summary>
        public string Street => _street;
        /// <summary>
        /// City
        /// </summary>        
        public string City => _city;
        /// <summary>
        /// State
        /// </summary>
        public string State => _state;
        /// <summary>
        /// Zip Code
        /// </summary>
        public string Zip => _zip;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="street">Street</param>
        /// <param name="city">City</param>
        /// <param name="state">State</param>
        /// <param name="zip">Zip</param>
        public Address(string street, string city, string state, string zip)
        {
            _street = street;
            _city = city;
            _state = state;
            _zip = zip;
        }

        /// <summary>
        /// Returns a formatted string of the address.
        /// </summary>
        /// <returns>The address string</returns>
        public override string ToString()
        {
            // Null parts concatenate as empty, so a missing street still yields a string like "
            // Springfield, IL 62701".
            return _street + " " + _city + ", " + _state + " " + _zip;
        }

        /// <summary>
        /// Compares the street name. ex. 30 Ch St
        /// </summary>
        /// <param name="obj">The other address object</param>
        /// <returns>The string comparison result.</returns>
        public int CompareTo(object obj)
        {
            // Comparing with a non-Address reports equality, which keeps sorting from throwing on
            // mixed items.
            if (!(obj is Address))
                return 0;

            // Only the street takes part in the order; two addresses on the same street compare
            // equal whatever their city or zip.
            return String.Compare(_street, ((Address)obj).Street, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
