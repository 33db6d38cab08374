/*
 * Checks that each of the four kinds of flag value (bool, int, float and string) comes back equal
 * after a JSON round trip and after a network write and read. It also checks that the unknown type
 * tag 9 is refused by both readers, each with its own exception type.
 */
using System;
using Mirror;
using Newtonsoft.Json;
using Xunit;

public class FlagValueTests
{
    [Fact]
    public void EveryFlagTypeSurvivesJsonAndNetworkAndUnknownTypeIsRefused()
    {
        foreach (var flag in new[] { new FlagValue(true), new FlagValue(42), new FlagValue(1.5f), new FlagValue("seen") })
        {
            Assert.Equal(flag, JsonConvert.DeserializeObject<FlagValue>(JsonConvert.SerializeObject(flag)));

            var writer = new NetworkWriter();
            flag.NetworkWrite(writer);
            Assert.Equal(flag, FlagValue.NetworkRead(new NetworkReader(writer.ToArray())));
        }

        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<FlagValue>("{\"type\": 9, \"value\": 1}"));
        var unknown = new NetworkWriter();
        // A single byte is enough to reach the refusal, so the network reader checks the type byte
        // before it reads any value.
        unknown.WriteByte(9);
        Assert.Throws<ArgumentOutOfRangeException>(() => FlagValue.NetworkRead(new NetworkReader(unknown.ToArray())));
    }
}
