// Stand-in for the Community.Archives.Rpm package (not served by any registry here): the reader
// RpmFileExtractor calls. It reads the RPM for real: lead, signature header, header, then the
// gzip, xz or zstd compressed cpio "newc" payload, and yields its regular files.
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using SharpCompress.Compressors.Xz;
using SharpCompress.Compressors.ZStandard;

namespace Community.Archives.Rpm;

public sealed record ArchiveEntry(string Name, Stream Content);

public sealed class RpmArchiveReader
{
    /// <summary>
    /// Yields the regular files whose names match one of the patterns. Each entry's Content must be
    /// read before moving to the next, as it streams from the payload. The stream must be seekable.
    /// </summary>
    public async IAsyncEnumerable<ArchiveEntry> GetFileEntriesAsync(Stream stream, string[] regexMatcher, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await SkipAsync(stream, 96); // the lead
        var signatureSize = await ReadHeaderSizeAsync(stream);
        await SkipAsync(stream, signatureSize + (8 - signatureSize % 8) % 8); // the signature is padded to 8 bytes
        await SkipAsync(stream, await ReadHeaderSizeAsync(stream));

        await using var payload = await OpenPayloadAsync(stream);
        var header = new byte[110];
        while (true)
        {
            await payload.ReadExactlyAsync(header, cancellationToken);
            var magic = Encoding.ASCII.GetString(header, 0, 6);
            if (magic != "070701" && magic != "070702")
                throw new InvalidDataException("The RPM payload is not a cpio newc archive.");

            long Field(int index) => Convert.ToInt64(Encoding.ASCII.GetString(header, 6 + index * 8, 8), 16);
            var (mode, fileSize, nameSize) = (Field(1), Field(6), Field(11));
            var name = new byte[nameSize + Pad(110 + nameSize)];
            await payload.ReadExactlyAsync(name, cancellationToken);
            var entryName = Encoding.UTF8.GetString(name, 0, (int)nameSize - 1);
            if (entryName == "TRAILER!!!")
                yield break;

            var content = new LimitedStream(payload, fileSize);
            if ((mode & 0xF000) == 0x8000 && regexMatcher.Any(pattern => Regex.IsMatch(entryName, pattern)))
                yield return new ArchiveEntry(entryName, content);
            await SkipAsync(content, long.MaxValue); // whatever the caller left unread
            await SkipAsync(payload, Pad(fileSize));
        }
    }

    private static long Pad(long size) => (4 - size % 4) % 4;

    // A header is 16 bytes of magic, version, reserved, entry count and data size, then 16 bytes
    // per index entry and the data; returns what follows the first 16 bytes.
    private static async Task<long> ReadHeaderSizeAsync(Stream stream)
    {
        var intro = new byte[16];
        await stream.ReadExactlyAsync(intro);
        if (intro[0] != 0x8E || intro[1] != 0xAD || intro[2] != 0xE8)
            throw new InvalidDataException("Not an RPM header.");
        return 16L * ReadInt32BigEndian(intro, 8) + ReadInt32BigEndian(intro, 12);
    }

    private static long ReadInt32BigEndian(byte[] bytes, int offset) =>
        (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);

    private static async Task<Stream> OpenPayloadAsync(Stream stream)
    {
        var magic = new byte[6];
        var read = await stream.ReadAtLeastAsync(magic, magic.Length, false);
        stream.Seek(-read, SeekOrigin.Current);
        if (magic[0] == 0x1F && magic[1] == 0x8B)
            return new GZipStream(stream, CompressionMode.Decompress, true);
        if (magic.AsSpan().SequenceEqual(new byte[] { 0xFD, 0x37, 0x7A, 0x58, 0x5A, 0x00 }))
            return new XZStream(stream);
        if (magic[0] == 0x28 && magic[1] == 0xB5 && magic[2] == 0x2F && magic[3] == 0xFD)
            return new DecompressionStream(stream, leaveOpen: true);
        if (Encoding.ASCII.GetString(magic, 0, 5) == "07070")
            return stream;
        throw new NotSupportedException("The RPM payload compression is not supported (gzip, xz and zstd are).");
    }

    private static async Task SkipAsync(Stream stream, long count)
    {
        var buffer = new byte[81920];
        int read;
        while (count > 0 && (read = await stream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, count)))) > 0)
            count -= read;
    }

    /// <summary>Reads at most the given number of bytes from the stream it wraps.</summary>
    private sealed class LimitedStream(Stream inner, long length) : Stream
    {
        private long _remaining = length;

        public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

        public override int Read(Span<byte> buffer)
        {
            var read = _remaining <= 0 ? 0 : inner.Read(buffer[..(int)Math.Min(buffer.Length, _remaining)]);
            _remaining -= read;
            return read;
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            var read = _remaining <= 0 ? 0 : await inner.ReadAsync(buffer[..(int)Math.Min(buffer.Length, _remaining)], cancellationToken);
            _remaining -= read;
            return read;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => length;
        public override long Position { get => length - _remaining; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
