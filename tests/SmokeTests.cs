using Xunit;

namespace Velneto.RISr2.DocumentDistribution.Tests
{
    public class SmokeTests : ServerTest
    {
        [Fact]
        public void PicksCorrespondence()
        {
            Assert.NotNull(LetterDistributerFactory.getDistributer(1, Order(100)));
        }
    }
}
