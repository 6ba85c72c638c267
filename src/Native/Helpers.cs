/*
 * Finds the length of a NUL-terminated string in a byte buffer by stopping at the first zero byte
 * or at the buffer's end.
 */
namespace WebServices.Native
{
    internal static class Helpers
    {
        public static int Strlen(byte[] bytes)
        {
            var length = 0;
            while (length < bytes.Length && bytes[length] != '\0')
            {
                length++;
            }

            return length;
        }

        /// <summary>
        /// maxLength caps the scan because a raw pointer carries no length.
        /// </summary>
        public static unsafe int Strlen(byte* bytes, int maxLength)
        {
            var length = 0;
            while (length < maxLength && bytes[length] != '\0')
            {
                length++;
            }

            return length;
        }
    }
}
