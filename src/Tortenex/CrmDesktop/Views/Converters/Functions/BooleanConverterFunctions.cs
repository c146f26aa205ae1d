/*
 * Static predicates that turn a bool, a null check, string content or an int compared with a
 * threshold into a bool, each independent and free of state.
 */
using System.Runtime.CompilerServices;

namespace Tortenex.CrmDesktop.Views.Converters.Functions
{
    public static class BooleanConverterFunctions
    {
        public static bool Inverted(bool value)
        {
            return !value;
        }

        public static bool FalseWhenNull(
            object value)
        {
            return value != null;
        }

        public static bool TrueWhenNull(
            object value)
        {
            return value == null;
        }

        public static bool FalseWhenNullOrEmpty(
            string value)
        {
            // Whitespace-only strings count as empty, so "  " gives false.
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool TrueWhenNullOrEmpty(
            string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool FalseWhenBelow(
            int value,
            int threshold)
        {
            // A value equal to the threshold is not below it: FalseWhenBelow(5, 5) is true and
            // FalseWhenBelow(4, 5) is false.
            return value >= threshold;
        }

        public static bool TrueWhenBelow(
            int value,
            int threshold)
        {
            // TrueWhenBelow(5, 5) is false.
            return value < threshold;
        }
    }
}
