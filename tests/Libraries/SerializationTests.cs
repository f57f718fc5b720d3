using Peldera.Distributed.Serialization;
using Peldera.Distributed.Serialization.NewtonSoft;
using Xunit;

namespace ScaResolver.Tests.Libraries;

public class SerializationTests
{
    public record Message(string Name, int Count, string? Note);

    /// <summary>
    /// Both serializers run the same cases and must agree.
    /// </summary>
    public static TheoryData<IDistributedSerializer> Serializers =>
        new() { new DefaultSerializer(), new DistributedNewtonsoftSerializer() };

    [Theory]
    [MemberData(nameof(Serializers))]
    public void RecordRoundTrips(IDistributedSerializer serializer)
    {
        var message = new Message("pkg", 3, null);

        var json = serializer.Serialize(message);

        // A null property is left out of the JSON rather than written as null.
        Assert.DoesNotContain("Note", json);
        // Record equality compares values, so this checks every property survived the round trip.
        Assert.Equal(message, serializer.Deserialize<Message>(json));
    }
}
