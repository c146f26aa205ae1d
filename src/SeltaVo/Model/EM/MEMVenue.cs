/*
 * Models a venue record with a formatted address and status that notify through SetProperty, plus
 * separate street, city, state and postal code parts. Names holds the object and field API names
 * as constants.
 */
using System;

namespace SeltaVo.Model.EM
{
    public class MEMVenue : MEMObject
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            public const string em_venue = "em_venue__v";
            public const string em_venue_status = "em_venue_status__v";
            public const string formatted_address = "formatted_address__v";
        }

        public MEMVenue()
        {
        }

        public string formatted_address__v
        {
            get { return _formatted_address__v; }
            set
            {
                SetProperty(ref _formatted_address__v, value, "formatted_address__v");
            }
        }

        /// <summary>
        /// The address parts are plain auto properties that default to empty strings and raise no
        /// change notification. formatted_address__v, by contrast, starts as null.
        /// </summary>
        public string address__v { get; set; } = String.Empty;

        public string address_line_2__v { get; set; } = String.Empty;

        public string city__v { get; set; } = String.Empty;

        public string state_province__v { get; set; } = String.Empty;

        public string postal_code__v { get; set; } = String.Empty;

        public string em_venue_status__v
        {
            get { return _em_venue_status__v; }
            set
            {
                SetProperty(ref _em_venue_status__v, value, "em_venue_status__v");
            }
        }

        private string _formatted_address__v;
        private string _em_venue_status__v;
    }
}
