namespace SeltaVo.Auth
{
    public static partial class StringExtensions
    {
        /// <summary>
        /// Overwrites the characters of a plain-text copy (a password read out of a secure string) in place with zeros,
        /// so the text does not linger in managed memory once the caller is done with it. The string reads as zeros
        /// afterwards; it must be a copy nobody else uses.
        /// </summary>
        public static unsafe void DestroyStringData(string str)
        {
            if (string.IsNullOrEmpty(str))
                return;

            fixed (char* chars = str)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    chars[i] = '\0';
                }
            }
        }
    }
}
