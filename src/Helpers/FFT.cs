/*
 * Turns raw three-axis accelerometer counts into g values and analyses each axis. ConvertRawData
 * must run first; it fills times and the acceleration arrays. CalculateFFT then removes each
 * axis's mean, stores its RMS, runs an in-place radix-2 FFT, and records the largest amplitude per
 * axis and the frequency of the overall peak. Calibration relies on the rms values from that run.
 * Its scaled factor only takes effect at the next ConvertRawData call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Helpers
{
    public class FFT
    {
        /// <summary>
        /// Sixteen g spread over 32768 counts, so a raw value of 16384 becomes 8 g before
        /// calibration.
        /// </summary>
        private const double GPerCount = 16.0 / 32768.0;
        private double[][] acceleration = new double[3][];
        private double[] rms = new double[3];

        public List<Int16> rawData { get; set; } = new List<Int16>();
        public int dataLength { get; set; } = 256;
        public int dataLengthIndex { get; set; }
        public int samplingRate { get; set; } = 250;
        public int samplingRateIndex { get; set; }
        public float calibrationFactorX { get; set; } = 1f;
        public float calibrationFactorY { get; set; } = 1f;
        public float calibrationFactorZ { get; set; } = 1f;
        public float frequencyCorrectionBackup { get; set; } = 1f;
        public double[] times { get; set; }
        public double peakFrequency { get; set; }
        public double maxValueDX { get; set; }
        public double maxValueDY { get; set; }
        public double maxValueDZ { get; set; }
        public double rmsA { get; set; }

        private double SampleRate
        {
            // The nominal rate times a correction factor. Both the time axis and the bin
            // frequencies use it.
            get { return samplingRate * frequencyCorrectionBackup; }
        }

        public void ConvertRawData()
        {
            // Samples are interleaved X, Y, Z. A trailing partial triple is ignored: 770 values
            // give 256 samples.
            int n = rawData.Count / 3;
            float[] factors = { calibrationFactorX, calibrationFactorY, calibrationFactorZ };
            times = new double[n];
            for (int axis = 0; axis < 3; axis++)
                acceleration[axis] = new double[n];
            for (int i = 0; i < n; i++)
            {
                times[i] = i / SampleRate;
                for (int axis = 0; axis < 3; axis++)
                    acceleration[axis][i] = rawData[i * 3 + axis] * GPerCount * factors[axis];
            }
        }

        public FFT CalculateFFT()
        {
            // Transform needs n to be a power of two. With n = 0, Average throws
            // InvalidOperationException.
            int n = acceleration[0].Length;
            double[] maxValues = new double[3];
            double peakAmplitude = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                double mean = acceleration[axis].Average();
                double[] re = acceleration[axis].Select(x => x - mean).ToArray();
                double[] im = new double[n];
                rms[axis] = Math.Sqrt(re.Sum(x => x * x) / n);
                Transform(re, im);
                // Bins 1 to n/2-1 are scanned. This skips bin 0, which is near zero after removing
                // the mean, and the Nyquist bin.
                for (int k = 1; k < n / 2; k++)
                {
                    // Single-sided amplitude 2|X|/n. A 1 g sine centred on a bin has |X| = n/2, so
                    // it reports 1.
                    double amplitude = 2 * Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / n;
                    if (amplitude > maxValues[axis])
                        maxValues[axis] = amplitude;
                    if (amplitude > peakAmplitude)
                    {
                        peakAmplitude = amplitude;
                        // Bin k corresponds to k·fs/n. For example, k = 10 with fs = 250 and n =
                        // 256 gives about 9.77 Hz.
                        peakFrequency = k * SampleRate / n;
                    }
                }
            }
            maxValueDX = maxValues[0];
            maxValueDY = maxValues[1];
            maxValueDZ = maxValues[2];
            // Root-sum-square of the three axis RMS values.
            rmsA = Math.Sqrt(rms.Sum(x => x * x));
            return this;
        }

        public void Calibration(int p_ReferenceRms)
        {
            // Only the axis with the largest RMS is adjusted. The factor scales that axis so its
            // RMS would equal the reference; for example, an RMS of 0.5 against a reference of 1
            // doubles the factor.
            int axis = Array.IndexOf(rms, rms.Max());
            float factor = (float)(p_ReferenceRms / rms[axis]);
            if (axis == 0)
                calibrationFactorX *= factor;
            else if (axis == 1)
                calibrationFactorY *= factor;
            else
                calibrationFactorZ *= factor;
        }

        public FFT ShallowCopy()
        {
            // MemberwiseClone copies fields only, so the copy shares rawData, times and the
            // internal arrays with the original.
            return (FFT)this.MemberwiseClone();
        }

        private static void Transform(double[] re, double[] im)
        {
            int n = re.Length;
            // Bit-reversal reordering. For n = 8, index 1 (001) swaps with 4 (100) and index 3
            // (011) with 6 (110); the i < j test keeps each pair from being swapped twice.
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            // Butterfly stages with span 2, 4, and so on up to n, using twiddle angle -2π/length
            // for a forward transform. No scaling is applied here; CalculateFFT divides by n.
            for (int length = 2; length <= n; length <<= 1)
            {
                double angle = -2 * Math.PI / length;
                for (int start = 0; start < n; start += length)
                {
                    for (int k = 0; k < length / 2; k++)
                    {
                        double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                        int a = start + k, b = a + length / 2;
                        double tr = re[b] * wr - im[b] * wi;
                        double ti = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] += tr; im[a] += ti;
                    }
                }
            }
        }
    }
}
