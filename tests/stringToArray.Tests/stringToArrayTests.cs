/*
 * Checks the round trip between a string of >entry< segments and a ten-slot array, including empty
 * entries, null slots and overflow.
 */
using System;
using System.Linq;
using Xunit;
using static stringToArray.stringToArray;

namespace stringToArray.Tests
{
    public class stringToArrayTests
    {
        [Fact]
        public void String_converts_to_array_and_back()
        {
            string data = ">C:\\a<><>D:\\b<";

            Assert.Equal(data, ConvertTo1DString(ConvertTo2DArray(data)));
        }

        [Fact]
        public void Empty_entry_keeps_its_slot_and_unused_slots_stay_null()
        {
            string[] array = ConvertTo2DArray(">C:\\a<><>D:\\b<");

            Assert.Equal(10, array.Length);
            Assert.Equal(new[] { "C:\\a", "", "D:\\b", null }, array[..4]);
            // Null slots are skipped when joining, while an empty string still writes "><".
            Assert.Equal("><>x<", ConvertTo1DString(new[] { null, "", null, "x" }));
        }

        [Fact]
        public void Eleventh_entry_throws()
        {
            string data = string.Concat(Enumerable.Repeat(">a<", 11));

            // Eleven segments need one slot more than the ten available.
            Assert.Throws<IndexOutOfRangeException>(() => ConvertTo2DArray(data));
        }
    }
}
