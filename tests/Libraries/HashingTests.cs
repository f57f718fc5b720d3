using System.Text;
using DormeVia.FileHashing.Extensions;
using DormeVia.FileHashing.Utils;
using Xunit;

namespace ScaResolver.Tests.Libraries;

public class HashingTests
{
    /// <summary>
    /// SHA-1 and SHA-256 digests of the three bytes "abc", in lowercase hex.
    /// </summary>
    private const string AbcSha1 = "a9993e364706816aba3e25717850c26c9cd0d89d";
    private const string AbcSha256 = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

    [Fact]
    public void StringDigestsMatchKnownValues()
    {
        Assert.Equal(AbcSha1, "abc".CalculateSha1());
        Assert.Equal(AbcSha256, "abc".CalculateSha(HashType.Sha256));
    }

    [Fact]
    public void StreamSha1MatchesKnownValue()
    {
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes("abc"));
        // The stream is left at position 2, yet the digest of all of "abc" is expected, so hashing
        // starts from the beginning.
        stream.Position = 2;
        Assert.Equal(AbcSha1, stream.CalculateSha1());
    }

    [Fact]
    public void HashUtilsAcceptsRealDigestsAndRejectsBadOnes()
    {
        Assert.True(HashUtils.IsSha1(AbcSha1));
        Assert.True(HashUtils.IsSha256(AbcSha256));
        // A 64-character digest has the wrong length for SHA-1.
        Assert.False(HashUtils.IsSha1(AbcSha256));
        // Keeps the 40-character length but ends in a non-hex character, so only the character
        // check can reject it.
        Assert.False(HashUtils.IsSha1(AbcSha1[..39] + "g"));
    }
}
