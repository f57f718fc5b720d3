/*
 * Encodes strings as UTF-8 and hashes those bytes through ByteArrayExtensions, so results match
 * hashing the same UTF-8 bytes directly.
 */
using System.Text;
using DormeVia.FileHashing.Utils;

namespace DormeVia.FileHashing.Extensions;

public static class StringHashExtensions
{
    public static string CalculateSha1(this string value) => Encoding.UTF8.GetBytes(value).CalculateSha(HashType.Sha1);
    
    public static string CalculateSha(this string value, HashType hashType) => Encoding.UTF8.GetBytes(value).CalculateSha(hashType);
}
