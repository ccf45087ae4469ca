/*
 * Builds three-axis accelerometer samples, runs them through FFT, and checks that shaker
 * calibration rescales only the axis carrying the shaker signal.
 */
using System;
using Ixviro.Common;
using Ixviro.Helpers;
using Xunit;

namespace Ixviro.Tests
{
    public class FFTTests
    {
        /// <summary>
        /// 2048 counts per g.
        /// </summary>
        private const double CountsPerG = 32768.0 / 16.0;

        /// <summary>
        /// Samples each axis at t = i / samplingRate for dataLength samples and stores them
        /// interleaved x, y, z as rounded counts, then converts and computes.
        /// </summary>
        private static FFT Measure(FFT fft, Func<double, double> x, Func<double, double> y, Func<double, double> z)
        {
            fft.rawData.Clear();
            for (int i = 0; i < fft.dataLength; i++)
            {
                double t = (double)i / fft.samplingRate;
                fft.rawData.Add((short)Math.Round(x(t) * CountsPerG));
                fft.rawData.Add((short)Math.Round(y(t) * CountsPerG));
                fft.rawData.Add((short)Math.Round(z(t) * CountsPerG));
            }
            fft.ConvertRawData();
            return fft.CalculateFFT();
        }

        [Fact]
        public void ShakerCalibrationCorrectsTheAlignedAxisToOneGRms()
        {
            // Y starts with a calibration factor of 0.5, so a 1 g rms sine on Y (amplitude √2 at
            // 159 Hz) measures about 0.5 before calibration; Z holds a constant 1 g, and X
            // nothing.
            var fft = new FFT { samplingRate = 4000, dataLength = 2048, calibrationFactorY = 0.5f };
            Func<double, double> shaker = t => Math.Sqrt(2) * Math.Sin(2 * Math.PI * 159 * t);

            Measure(fft, t => 0, shaker, t => 1.0);
            Assert.InRange(fft.rmsA, 0.49, 0.51);
            // Calibration must bring Y's factor to about 1 and leave X and Z at 1; a new
            // measurement must then read 1.0 g rms.
            fft.Calibration((int)VibeSense2CalibrationFactorEnum.SHAKER);

            Assert.Equal(1f, fft.calibrationFactorX);
            Assert.InRange(fft.calibrationFactorY, 0.98f, 1.02f);
            Assert.Equal(1f, fft.calibrationFactorZ);
            Assert.Equal(1.0, Measure(fft, t => 0, shaker, t => 1.0).rmsA, 3);
        }
    }
}
