using System;

namespace MD5lib
{
    public static class MD5Helper
    {
        /// <summary>
        /// Reverses the byte order of a 32-bit value, so that an MD5 chaining
        /// value prints low byte first, as MD5 writes its digest.
        /// </summary>
        /// <param name="uintValue">Value whose four bytes are reversed.</param>
        /// <returns>The value with its bytes in reverse order.</returns>
        public static UInt32 ReverseByte(UInt32 uintValue)
        {
            return (uintValue << 24) | ((uintValue & 0x0000FF00) << 8) | ((uintValue & 0x00FF0000) >> 8) | (uintValue >> 24);
        }
    }
}
