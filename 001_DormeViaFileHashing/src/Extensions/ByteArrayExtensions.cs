/*
 * Extension methods that hash byte collections with SHA-1, SHA-256, SHA-384, SHA-512 or MD5 and
 * return the digest as lowercase hex via HexUtils.ToHexString. CalculateSha checks for null and
 * then picks a private per-algorithm helper by HashType. Each call creates and disposes its own
 * hash object, so no state is shared between calls. A separate SHA-1 variant drops spacing bytes
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DormeVia.FileHashing.Utils;
using EnsureThat;

namespace DormeVia.FileHashing.Extensions;

public static class ByteArrayExtensions
{
    /// <summary>
    /// Decodes the bytes with the platform's default encoding.
    /// </summary>
    public static string ToString(this IReadOnlyCollection<byte> bytes) 
        => Encoding.Default.GetString(bytes.ToArray());
    
    public static string CalculateSha(this IReadOnlyCollection<byte> input, HashType hashType)
    {
        Ensure.Any.IsNotNull(input, nameof(input));

        // An undefined enum value, such as (HashType)99, reaches the discard arm and throws
        // ArgumentException.
        return hashType switch
        {
            HashType.Sha1 => CalculateSha1(input),
            HashType.Sha256 => CalculateSha256(input),
            HashType.Sha384 => CalculateSha384(input),
            HashType.Sha512 => CalculateSha512(input),
            HashType.Md5 => CalculateMd5(input),
            _ => throw new ArgumentException($"Invalid hash type: {hashType}")
        };
    }

    public static string CalculateSha1(this IReadOnlyCollection<byte> input)
    {
        Ensure.Any.IsNotNull(input, nameof(input));
        
        using var sha1 = new SHA1Managed();
        return HexUtils.ToHexString(sha1.ComputeHash(input.ToArray()));
    }

    public static string CalculateSpacelessSha1(this IReadOnlyCollection<byte> input)
    {
        Ensure.Any.IsNotNull(input, nameof(input));

        // Only space, CR and LF bytes are dropped, so "a b\r\n" and "ab" hash the same while tabs
        // still count.
        var byteArrayWithoutSpaces = input.Where(b => b != (byte) ' ' && b != (byte) '\r' && b != (byte) '\n').ToArray();
        using var sha1 = new SHA1Managed();
        return HexUtils.ToHexString(sha1.ComputeHash(byteArrayWithoutSpaces));
    }

    /// <summary>
    /// These helpers have no null check; CalculateSha is their only caller and checks first.
    /// </summary>
    private static string CalculateSha256(this IReadOnlyCollection<byte> input)
    {
        using var sha256 = new SHA256Managed();
        return HexUtils.ToHexString(sha256.ComputeHash(input.ToArray()));
    }

    private static string CalculateSha384(this IReadOnlyCollection<byte> input)
    {
        using var sha384 = new SHA384Managed();
        return HexUtils.ToHexString(sha384.ComputeHash(input.ToArray()));
    }

    private static string CalculateSha512(this IReadOnlyCollection<byte> input)
    {
        using var sha512 = new SHA512Managed();
        return HexUtils.ToHexString(sha512.ComputeHash(input.ToArray()));
    }

    private static string CalculateMd5(this IReadOnlyCollection<byte> input)
    {
        using var md5 = MD5.Create();
        return HexUtils.ToHexString(md5.ComputeHash(input.ToArray()));
    }

}
