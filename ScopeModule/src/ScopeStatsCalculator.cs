/*
 * Accumulates integer samples and derives summary statistics from them. SortNumbers must run
 * before the percentile-based methods, because they index the list by position. Several methods
 * read fields cached by earlier calls. GetRange needs GetMax and GetMin first. GetVariance and
 * GetSkewness need the mean, and skewness also needs GetAmountOfPoints and GetStandardDeviation to
 * have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonModule;

namespace ScopeModule
{
    public class ScopeStatsCalculator
    {
        public List<int> sortedNumbers;
        private Dictionary<int, int> frequencyMap;
        private int Max;
        private int Min;
        private double Mean;
        private double StdDev;
        private int NumberofPoints;
        public ScopeStatsCalculator()
        {
            frequencyMap = new Dictionary<int, int>();
            sortedNumbers = new List<int>();
        }


        /// <summary>
        /// Duplicates stay in the list and also raise the value's count in frequencyMap, which
        /// GetMode reads.
        /// </summary>
        public void AddNumber(int num)
        {
            if (frequencyMap.ContainsKey(num))
            {
                frequencyMap[num]++;
            }
            else
            {
                frequencyMap[num] = 1;
            }

            sortedNumbers.Add(num);
        }

        public void SortNumbers()
        {
            sortedNumbers.Sort();
        }

        // 1. Mean
        public double GetMean()
        {
            if (sortedNumbers.Count == 0)
            {
                throw new InvalidOperationException("No numbers available to calculate mean.");
            }


            Mean = sortedNumbers.Average();
            return Mean;
        }

        public string GetMode()
        {
            if (sortedNumbers.Count == 0)
            {
                throw new InvalidOperationException("No numbers available to calculate mode.");
            }

            // Picks the highest count, and a tie goes to whichever key the dictionary enumerates
            // first. The value 7 seen three times yields "7 (x3)".
            var mode = frequencyMap.OrderByDescending(x => x.Value).First();
            return mode.Key + " (x" + mode.Value + ")";
        }
        public double GetMedian()
        {
            return GetPercentile(50);
        }

        public double GetPercentile(double percentile)
        {
            if (sortedNumbers.Count == 0)
            {
                throw new InvalidOperationException("No numbers available to calculate percentile.");
            }

            // Nearest-rank index. With 10 samples, the 25th percentile gives ceil(2.5) - 1 = 2,
            // the third smallest value, and the 50th gives ceil(5) - 1 = 4.
            int index = (int)Math.Ceiling(percentile / 100 * sortedNumbers.Count) - 1;
            return sortedNumbers[index];
        }
        public double GetStandardDeviation()
        {
            if (sortedNumbers.Count == 0)
            {
                throw new InvalidOperationException("No numbers available to calculate standard deviation.");
            }

            double mean = GetMean();
            // Divides by the count, giving the population deviation: samples 2, 4, 4, 4, 5, 5, 7,
            // 9 give mean 5, variance 4 and deviation 2.
            double variance = sortedNumbers.Sum(x => Math.Pow(x - mean, 2)) / sortedNumbers.Count;
            StdDev = Math.Sqrt(variance);
            return StdDev;
        }

        public int GetAmountOfPoints()
        {
            NumberofPoints = sortedNumbers.Count;
            return NumberofPoints;
        }

        public int GetMax()
        {
            // LINQ Max and Min throw InvalidOperationException on an empty list; the result is
            // cached for GetRange.
            Max = sortedNumbers.Max();
            return Max;
        }

        public int GetMin()
        {
            Min = sortedNumbers.Min();
            return Min;
        }

        public int GetRange()
        {
            return Max - Min;
        }

        public double GetVariance()
        {
            double sumOfSquaredDifferences = 0.0;

            foreach (var number in sortedNumbers)
            {
                // Uses the cached Mean instead of recomputing it, and the result is rounded to
                // three decimals.
                sumOfSquaredDifferences += Math.Pow(number - Mean, 2);
            }

            return Math.Round(sumOfSquaredDifferences / sortedNumbers.Count,3);
        }


        public double GetIQR()
        {
            double Q1 = GetPercentile(25);
            double Q3 = GetPercentile(75);

            return Q3 - Q1;
        }

        public double GetSkewness()
        {
            // The third central moment over NumberofPoints, divided by StdDev cubed and rounded to
            // two decimals.
            return Math.Round(sortedNumbers.Sum(x => Math.Pow(x - Mean, 3)) / NumberofPoints / Math.Pow(StdDev, 3),2);
        }

        public int CountOutliers()
        {
            double Q1 = GetPercentile(25);
            double Q3 = GetPercentile(75);

            double IQR = Q3 - Q1;
            // Tukey fences: with Q1 10 and Q3 20, values below -5 or above 35 count as outliers.
            double lowerBound = Q1 - 1.5 * IQR;
            double upperBound = Q3 + 1.5 * IQR;

            return sortedNumbers.Count(x => x < lowerBound || x > upperBound);
        }
    }
}
