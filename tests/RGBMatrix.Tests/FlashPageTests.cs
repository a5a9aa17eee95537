/*
 * Checks that FlashPage equality rests on the page bytes alone: the first argument may differ (3
 * against 7), but a changed or extra byte breaks it.
 */
using RGBMatrix;
using Xunit;

namespace RGBMatrix.Tests
{
    public class FlashPageTests
    {
        [Fact]
        public void EqualsComparesTheBytes()
        {
            FlashPage page = new FlashPage(3, new byte[] { 1, 2, 3 });

            Assert.True(page.Equals(new FlashPage(7, new byte[] { 1, 2, 3 })));
            Assert.False(page.Equals(new FlashPage(3, new byte[] { 1, 2, 4 })));
            Assert.False(page.Equals(new FlashPage(3, new byte[] { 0xFF, 1, 2, 3 })));
        }
    }
}
