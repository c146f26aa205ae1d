/*
 * Pairs an email address with the object and field it came from, so two equal addresses from
 * different fields stay distinct in sets and dictionaries.
 */
using System;

namespace SeltaVo.Utils
{
	public class EmailInfo
	{
        public string Email { get; set; }
        public string Source { get; set; }


        /// <summary>
        /// With no source, Source is an empty string.
        /// </summary>
        public EmailInfo(string email) : this(email, string.Empty, string.Empty)
        {
        }

        public EmailInfo(string email, string objName, string fieldName)
		{
            Email = email;
            if(!string.IsNullOrEmpty(objName) && !string.IsNullOrEmpty(fieldName))
            {
                // For example, objName "account__v" and fieldName "email__v" give
                // "account__v.email__v". If either part is missing, Source is an empty string.
                Source = objName + "." + fieldName;
            }
            else
            {
                Source = string.Empty;
            }
		}

        /// <summary>
        /// Only the address is shown; Source is left out of the text.
        /// </summary>
        public override string ToString()
        {
            return Email;
        }

        /// <summary>
        /// Equal only when both Email and Source match.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is EmailInfo)
            {
                var other = (EmailInfo)obj;
                return other.Email == Email && other.Source == Source;
            }
            else
            {
                // Any other type falls back to reference equality, which can never be true for a
                // non-EmailInfo object.
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            // Combines the same two values that Equals compares, so equal instances hash alike.
            return HashCode.Combine(Email, Source);
        }
    }
}
