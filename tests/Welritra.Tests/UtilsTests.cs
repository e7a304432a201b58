/*
 * Checks Welritra's bit and hex helpers. Bit positions count from 1 at the lowest bit, and hex
 * output is upper case.
 */
namespace Welritra.Tests;

public class UtilsTests
{
    [Fact]
    public void BitsSetClearAndTest()
    {
        // Each position from 1 to 32, and 1 to 64 for ulong, sets only its own bit. Clearing it
        // from all ones leaves the complement.
        for (int bit = 1; bit <= 32; bit++)
        {
            uint set = BitUtils.BitSet(0u, bit);
            Assert.Equal(1u << (bit - 1), set);
            Assert.True(BitUtils.IsBitSet(set, bit));
            Assert.False(BitUtils.IsBitSet(set, bit == 1 ? 2 : 1));
            Assert.Equal(~set, BitUtils.BitClear(uint.MaxValue, bit));
        }

        for (int bit = 1; bit <= 64; bit++)
        {
            ulong set = BitUtils.BitSet(0ul, bit);
            Assert.Equal(1ul << (bit - 1), set);
            Assert.True(BitUtils.IsBitSet(set, bit));
            Assert.False(BitUtils.IsBitSet(set, bit == 1 ? 2 : 1));
            Assert.Equal(~set, BitUtils.BitClear(ulong.MaxValue, bit));
        }
    }

    [Fact]
    public void HexBothWays()
    {
        byte[] bytes = { 0x01, 0xAB, 0xFF };
        Assert.Equal("01ABFF", StringUtils.ToHexString(bytes));
        // The length argument limits how many bytes are converted. Parsing accepts spaces and
        // lower case, and null gives "".
        Assert.Equal("01AB", StringUtils.ToHexString(bytes, 2));
        Assert.Equal(bytes, StringUtils.HexStringToBytes("01 ab FF"));
        Assert.Equal("", StringUtils.ToHexString(null));
    }
}
