/*
 * Hashes a stream's remaining contents with SHA-1 and returns lowercase hex.
 */
using System.IO;
using System.Security.Cryptography;
using EnsureThat;
using DormeVia.FileHashing.Utils;

namespace DormeVia.FileHashing.Extensions;

public static class StreamExtensions
{
    public static string CalculateSha1(this Stream stream)
    {
        Ensure.Any.IsNotNull(stream, nameof(stream));
        
        // Seekable streams are rewound so the whole content is hashed whatever the current
        // position; others hash from where they stand.
        if (stream.CanSeek)
            stream.Seek(0, SeekOrigin.Begin);

        using var sha1 = new SHA1Managed();
        return HexUtils.ToHexString(sha1.ComputeHash(stream));
    }
}
