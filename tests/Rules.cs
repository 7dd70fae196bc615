/*
 * Runs in-process unit tests against the generated Mirror array serialization and against
 * OrderGame's order checks. The first test round-trips int arrays, including the extreme values,
 * an empty array and null, and then feeds the reader a header that promises more elements than
 * follow it.
 */
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

public class Rules
{
    static int[] RoundTrip(int[] value)
    {
        var writer = new NetworkWriter();
        GeneratedNetworkCode._WriteArrayInt32_None(writer, value);
        return GeneratedNetworkCode._ReadArrayInt32_None(new NetworkReader(writer.ToArray()));
    }

    [Fact]
    public void IntArraysCrossTheWireAndAnArrayLongerThanItsDataThrows()
    {
        int[] values = { 0, -1, 300, int.MaxValue, int.MinValue };
        Assert.Equal(values, RoundTrip(values));
        Assert.Empty(RoundTrip(new int[0]));
        Assert.Null(RoundTrip(null));

        var writer = new NetworkWriter();
        // The length written here claims more elements than the single value 7 that follows, so
        // reading runs past the end of the buffer.
        writer.WritePackedInt32(3);
        writer.WritePackedInt32(7);
        Assert.Throws<EndOfStreamException>(() => GeneratedNetworkCode._ReadArrayInt32_None(new NetworkReader(writer.ToArray())));
    }

    [Fact]
    public void AnOrderIsTakenWholeOrNotAtAllAndOnlyTheFirstOrderIsCorrect()
    {
        Program.BuildScene(0);
        var order = GameObject.Find("OrderGame").GetComponent<OrderGame>();
        var buffer = new SyncListInt();
        // SetupServer fills the buffer with the starting order, which is the only order
        // CheckCorrectness accepts.
        order.SetupServer(buffer);
        var first = buffer.ToArray();
        Assert.True(order.CheckCorrectness());

        var swapped = (int[])first.Clone();
        (swapped[0], swapped[1]) = (swapped[1], swapped[0]);
        order.SynchronizeCurrentSet(swapped);
        Assert.False(order.CheckCorrectness());

        // Taken in part, each of these would restore the first order; they are rejected whole, or ignored.
        order.SynchronizeCurrentSet(first.Take(8).Append(9).ToArray());
        order.SynchronizeCurrentSet(first.Append(0).ToArray());
        order.SynchronizeCurrentSet(null);
        // Tile indexes outside 0 to 8 must leave the order unchanged.
        order.ClickNode(9);
        order.ClickNode(-1);
        Assert.False(order.CheckCorrectness());

        // a shorter order sets the leading tiles
        order.SynchronizeCurrentSet(first.Take(2).ToArray());
        // The two leading values undo the swap of tiles 0 and 1, and tiles 2 to 8 already matched,
        // so the order is correct again.
        Assert.True(order.CheckCorrectness());
    }
}
