/*
 * Turns bytes into lowercase hex, two characters per byte with the high nibble first.
 */
using System;
using System.Runtime.CompilerServices;

namespace DormeVia.FileHashing.Utils;

public static class HexUtils
{
    public static string ToHexString(Span<byte> bytes)
    {
        var length = bytes.Length * 2;
        // Up to 256 chars (128 bytes, enough for SHA-512) go on the stack; longer input uses the
        // heap.
        Span<char> hexChars = length <= 256 ? stackalloc char[length] : new char[length];

        for (var i = 0; i < bytes.Length; i++)
        {
            hexChars[i * 2] = GetHexValue(bytes[i] / 16);  // High nibble
            hexChars[i * 2 + 1] = GetHexValue(bytes[i] % 16);  // Low nibble
        }

        return new string(hexChars);
    }

    /// <summary>
    /// Maps 0-9 to '0'-'9' and 10-15 to 'a'-'f'; for 0xAF, 10 gives 'a' and 15 gives 'f'.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static char GetHexValue(int value) => 
        (char)(value < 10 ? value + '0' : value - 10 + 'a');
}
