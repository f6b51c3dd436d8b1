/*
 * Checks two string helpers by their results. Sanitize turns null into an empty string and spaces
 * and tabs into underscores, and it drops '=', '|' and control characters. TryParseInteger reads
 * 0x-prefixed hex and rejects bad digits.
 */
using Xunit;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client.Tests
{
    public class StringHelperTests
    {
        [Fact]
        public void SanitizeKeepsOneTokenPerValue()
        {
            Assert.Equal("", ((string)null).Sanitize());
            Assert.Equal("My_AG_2", StringHelper.Sanitize("My AG\t2"));
            Assert.Equal("ab", "a=|\u0001b".Sanitize());
        }

        [Fact]
        public void TryParseIntegerReadsHexHandles()
        {
            Assert.True(StringHelper.TryParseInteger("0x03000001", out uint value));
            Assert.Equal(0x03000001u, value);
            Assert.False(StringHelper.TryParseInteger("0xZZ", out _));
        }
    }
}
