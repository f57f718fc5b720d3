/*
 * Turns SandboxParameters into a compact text string and back. Going out, the object is serialized
 * to JSON with Newtonsoft, encoded as UTF-8, gzipped and Base64-encoded. Coming back, the steps
 * run in reverse, and the final JSON is deserialized through the supplied ICustomConverter. The
 * two directions therefore use different JSON handlers, which must agree on the shape of
 * SandboxParameters.
 */
using System.IO.Compression;
using System.Text;
using Peldera.SourceResolver.Infrastructure.Json;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.SandboxManagement;

public static class ParametersConverter
{
    public static string ToSandboxParameter(this SandboxParameters sandboxParameters)
    {
        var json = JsonConvert.SerializeObject(sandboxParameters);
        return CompressString(json);
    }

    public static async Task<SandboxParameters> FromSandboxParameter(this string parameters,
        ICustomConverter customConverter)
    {
        var decompressedString = DecompressString(parameters);
        return await customConverter.DeserializeFromString<SandboxParameters>(decompressedString);
    }

    private static string CompressString(string input)
    {
        var inputBytes = Encoding.UTF8.GetBytes(input);

        using var outputStream = new MemoryStream();
        // leaveOpen true keeps outputStream usable after the gzip stream is disposed. Disposing it
        // at the end of this block flushes the gzip trailer before ToArray reads the bytes.
        using (var gzipStream = new GZipStream(outputStream, CompressionLevel.Optimal, true))
        {
            gzipStream.Write(inputBytes, 0, inputBytes.Length);
        }

        return Convert.ToBase64String(outputStream.ToArray());
    }

    private static string DecompressString(string compressedString)
    {
        // Input that is not Base64 throws a FormatException here; bytes that are not valid gzip
        // fail during CopyTo below.
        var base64Bytes = Convert.FromBase64String(compressedString);

        using var inputStream = new MemoryStream(base64Bytes);
        using var outputStream = new MemoryStream();
        using (var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress))
        {
            var bufferSize = 81920;
            gzipStream.CopyTo(outputStream, bufferSize);
        }

        var outputBytes = outputStream.ToArray();
        return Encoding.UTF8.GetString(outputBytes);
    }
}
