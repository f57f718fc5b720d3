/*
 * Selects which digest algorithm ByteArrayExtensions.CalculateSha computes.
 */
namespace DormeVia.FileHashing.Extensions;

public enum HashType
{
    Sha1,
    Sha256,
    Sha384,
    Sha512,
    Md5
}
