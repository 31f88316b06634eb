/*
 * Round-trips integers of four widths through WireFormat's MessagePack extension encoding.
 */
using System.Buffers;
using lanleRa.Gateway.Shared;
using MessagePack;

namespace BackEnd.Tests.Gateway;

public class WireFormatTests
{
    [Theory]
    [InlineData((byte)5)]
    [InlineData((short)-300)]
    [InlineData(70000)]
    [InlineData(9000000000L)]
    public void BulkIntegerComesBackInItsOwnWidth(object value)
    {
        var buffer = new ArrayBufferWriter<byte>();
        var writer = new MessagePackWriter(buffer);
        Assert.True(WireFormat.TryWriteBulkInteger(ref writer, value));
        writer.Flush();

        var reader = new MessagePackReader(buffer.WrittenMemory);
        // Assert.Equal on boxed values also compares types, so a byte decoded as an int would
        // fail.
        Assert.Equal(value, WireFormat.DecodeBulkInteger(reader.ReadExtensionFormat().Data.ToArray()));
    }
}
