using System;
using ScopeModule;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// The scope's statistics. ScopeModel itself holds its windows (statistics,
    /// help), which Mono cannot load: its decoding, enabled-channel and capture jobs are checked by
    /// reading.
    /// </summary>
    public class ScopeModuleTests
    {
        private static ScopeStatsCalculator Calculator(params int[] samples)
        {
            var calculator = new ScopeStatsCalculator();
            foreach (int sample in samples)
                calculator.AddNumber(sample);
            calculator.SortNumbers();
            return calculator;
        }

        /// <summary>
        /// The statistics window's figures, read in the order the statistics timer reads them
        /// (the calculator caches point count, min/max and mean/deviation for later getters).
        /// </summary>
        [Fact]
        public void StatisticsOfARunAreReadFromTheSamples()
        {
            var calculator = new ScopeStatsCalculator();
            foreach (int sample in new[] { 100, 2, 5, 1, 4, 2, 3 })
                calculator.AddNumber(sample);
            calculator.SortNumbers();

            Assert.Equal(7, calculator.GetAmountOfPoints());
            Assert.Equal(1, calculator.GetMin());
            Assert.Equal(100, calculator.GetMax());
            Assert.Equal(99, calculator.GetRange());
            Assert.Equal(16.71, Math.Round(calculator.GetMean(), 2));
            Assert.Equal(34.02, Math.Round(calculator.GetStandardDeviation(), 2));
            Assert.Equal(1157.633, calculator.GetVariance());
            Assert.Equal(2.04, calculator.GetSkewness());
            Assert.Equal(3, calculator.GetMedian());
            Assert.Equal("2 (x2)", calculator.GetMode());
            Assert.Equal(new double[] { 1, 2, 5, 100 },
                new[] { calculator.GetPercentile(10), calculator.GetPercentile(25), calculator.GetPercentile(75), calculator.GetPercentile(90) });
            Assert.Equal(3, calculator.GetIQR());
            Assert.Equal(1, calculator.CountOutliers());
        }

        /// <summary>
        /// Outliers lie strictly outside Q1 - 1.5 IQR and Q3 + 1.5 IQR; here Q1 10, Q3 20, so
        /// the upper fence is 35.
        /// </summary>
        [Theory]
        [InlineData(35, 0)]
        [InlineData(36, 1)]
        public void OutliersLieBeyondOneAndAHalfIQR(int top, int outliers)
        {
            Assert.Equal(outliers, Calculator(10, 10, 20, top).CountOutliers());
        }

        /// <summary>
        /// Until a sample arrives nothing can be computed: the getters throw, so the statistics
        /// timer skips an empty channel.
        /// </summary>
        [Fact]
        public void AnEmptyRunHasNoStatistics()
        {
            var calculator = new ScopeStatsCalculator();
            Assert.Throws<InvalidOperationException>(() => calculator.GetMean());
            Assert.Throws<InvalidOperationException>(() => calculator.GetMode());
            Assert.Throws<InvalidOperationException>(() => calculator.GetPercentile(50));
            Assert.Throws<InvalidOperationException>(() => calculator.GetStandardDeviation());
        }
    }
}
