/*
 * Turns a kilometre value into a DistanceInfo in the unit of the user's region: miles for region
 * codes US and GB, kilometres elsewhere. DistanceInfo then formats the value, and switches to
 * metres or feet below 0.5 of the main unit. Interpolated strings use the current culture, so the
 * decimal separator follows it.
 */
using System.Linq;
using SeltaVo.Localization;

namespace SeltaVo.Utils
{
    public static class DistanceUtills
    {
        private static string[] _milesCountries = new string[] { "US", "GB" };

        /// <summary>
        /// A null input gives a DistanceInfo whose DisplayDistance is an empty string.
        /// </summary>
        public static DistanceInfo ConvertKilometerToCurrentRegionDistanceUnit(double? kilometerDistance)
        {
            if (!kilometerDistance.HasValue)
            {
                return new DistanceInfo(null);
            }
            else if (!_milesCountries.Contains(LocalizationUtils.UserRegionInfo.TwoLetterISORegionName))
            {
                return new DistanceInfo(kilometerDistance);
            }

            // For miles regions the value is converted and marked non-metric; for example 10 km
            // becomes 6.21371192, shown as "6.2 mi".
            return new DistanceInfo(ConvertKilometersToMiles(kilometerDistance.Value), false);
        }

        public static double ConvertMilesToKilometers(double miles)
        {
            //1 mile = 1.609344 km
            return miles * 1.609344;
        }

        /// <summary>
        /// 0.621371192 is 1 / 1.609344 rounded to nine digits, so the two conversions round-trip
        /// only approximately.
        /// </summary>
        public static double ConvertKilometersToMiles(double kilometers)
        {
            //1 mile = 1.609344 km
            return kilometers * 0.621371192;
        }

        /// <summary>
        /// With hasDigits the value keeps one decimal, so 2.46 gives "2.5 km"; without it, the
        /// value is rounded to a whole number.
        /// </summary>
        public static string FormatDistance(this double distance, string unitString, bool hasDigits = true)
        {
            if (hasDigits)
            {
                return $"{distance:0.0} {unitString}";
            }
            else
            {
                return $"{distance:0} {unitString}";
            }
        }

        public static double ConvertKilometersToMeters(double kilometers)
        {
            return kilometers * 1000;
        }

        public static double ConvertMilesToFeet(double miles)
        {
            return miles * 5280;
        }
    }

    public class DistanceInfo
    {
        public double? Distance { get; private set; }

        public bool IsMetric { get; private set; }

        public string DisplayDistance
        {
            get
            {
                if (!Distance.HasValue)
                {
                    return string.Empty;
                }
                else if (Distance < 0.5)
                {
                    // The 0.5 threshold is in the stored unit: 0.3 km shows as "300 m" and 0.25 mi
                    // as "1320 ft", both with no decimals.
                    return IsMetric 
                        ? DistanceUtills.ConvertKilometersToMeters(Distance.Value).FormatDistance("m", false)
                        : DistanceUtills.ConvertMilesToFeet(Distance.Value).FormatDistance("ft", false);
                }

                // At 0.5 or above, one decimal is kept: 1.24 mi shows as "1.2 mi".
                return Distance.Value.FormatDistance(IsMetric ? "km" : "mi");
            }
        }

        public DistanceInfo(double? distance, bool isMetric = true)
        {
            IsMetric = isMetric;
            Distance = distance;
        }

        public override string ToString()
        {
            return DisplayDistance;
        }
    }
}
