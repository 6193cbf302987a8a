/*
 * Tests the whole program through Program.Main. Helpers draw pictures pixel by pixel, save them as
 * PNG in a fresh temporary folder, run Main on that file and read the output file back. Most
 * pictures are gray, so reading only the green channel stands for all three. Values collects those
 * greens over a rectangle, and Spread gives their population standard deviation, which the noise
 * test compares before and after filtering.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
namespace Picture_Improve_Filter_5
{
    /// <summary>
    /// Each picture is drawn here, saved as PNG and run through Program.Main, the program's own
    /// join of Bitmap, ImageClass1 and FilterClass.
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// SetPixel on a 24-bit format keeps only R, G and B of each colour, so any alpha is
        /// dropped.
        /// </summary>
        static Bitmap Draw(int width, int height, PixelFormat format, Func<int, int, Color> color)
        {
            Bitmap bmp = new Bitmap(width, height, format);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bmp.SetPixel(x, y, color(x, y));
            return bmp;
        }
        static Bitmap Gray(int width, int height, Func<int, int, int> value)
        {
            return Draw(width, height, PixelFormat.Format24bppRgb, (x, y) =>
            {
                int v = value(x, y);
                return Color.FromArgb(v, v, v);
            });
        }
        static Bitmap Filter(Bitmap input, params string[] settings)
        {
            // A new folder for each call keeps the tests' files from clashing.
            string dir = Directory.CreateTempSubdirectory().FullName;
            string inPath = Path.Combine(dir, "in.png"), outPath = Path.Combine(dir, "out.png");
            input.Save(inPath, ImageFormat.Png);
            Assert.Equal(0, Program.Main(new[] { inPath, outPath }.Concat(settings).ToArray()));
            Bitmap output = new Bitmap(outPath);
            // The filter must not change the pixel format: 24-bit input must come back as 24-bit,
            // and 32-bit as 32-bit.
            Assert.Equal(input.PixelFormat, output.PixelFormat);
            return output;
        }
        static double[] Values(Bitmap bmp, Rectangle area)
        {
            // Index i maps to x = i % width and y = i / width. For example, with area (2, 2, 14,
            // 26), i = 15 reads pixel (3, 3).
            return Enumerable.Range(0, area.Width * area.Height).Select(i => (double)bmp.GetPixel(area.X + i % area.Width, area.Y + i / area.Width).G).ToArray();
        }
        static double Spread(double[] values)
        {
            double mean = values.Average();
            // Divides by the count, not by count − 1.
            return Math.Sqrt(values.Select(v => (v - mean) * (v - mean)).Average());
        }

        [Fact]
        public void NoiseReductionLowersSpreadAndKeepsEdge()
        {
            // Seed 1 makes the noise the same on every run.
            Random random = new Random(1);
            // Left half is gray 70 and right half is gray 180, each with ±20 noise, and the step
            // lies between x = 19 and x = 20.
            Bitmap input = Gray(40, 30, (x, y) => (x < 20 ? 70 : 180) + random.Next(-20, 21));
            Bitmap output = Filter(input, "noise=4");
            // Both areas stay clear of the border and of columns 16 to 23 around the step.
            Rectangle left = new Rectangle(2, 2, 14, 26), right = new Rectangle(24, 2, 14, 26);
            Assert.True(Spread(Values(output, left)) < Spread(Values(input, left)) * 0.75);
            Assert.True(Spread(Values(output, right)) < Spread(Values(input, right)) * 0.75);
            // The columns right beside the step must keep their own side's level, so the smoothing
            // must not blur across the edge.
            Assert.True(Values(output, new Rectangle(19, 2, 1, 26)).Average() < 100);
            Assert.True(Values(output, new Rectangle(20, 2, 1, 26)).Average() > 150);
        }

        [Fact]
        public void SharpenSteepensEdgeAndKeepsFlatPartsToTheLastPixel()
        {
            // The step lies between rows 9 and 10. Sharpening must overshoot on both sides, while
            // pixels far from the edge, including the last corner (30, 20), stay exactly as they
            // were.
            Bitmap output = Filter(Gray(31, 21, (x, y) => y < 10 ? 80 : 160), "sharp=3", "faktor=0.8");
            Assert.True(output.GetPixel(15, 9).G < 80);
            Assert.True(output.GetPixel(15, 10).G > 160);
            Assert.Equal(Color.FromArgb(80, 80, 80), output.GetPixel(15, 2));
            Assert.Equal(Color.FromArgb(160, 160, 160), output.GetPixel(15, 18));
            Assert.Equal(Color.FromArgb(160, 160, 160), output.GetPixel(30, 20));
        }

        [Fact]
        public void TonalMatchingMovesDarkPictureTowardMean()
        {
            // Grays run from 20 to 60 across x, except pixel (0, 1), which is 1.
            Bitmap input = Gray(41, 5, (x, y) => x == 0 && y == 1 ? 1 : 20 + x);
            Bitmap output = Filter(input, "usegauss=true", "mean=128", "sigma=40");
            double before = Values(input, new Rectangle(0, 0, 41, 5)).Average();
            double after = Values(output, new Rectangle(0, 0, 41, 5)).Average();
            // Before, the average is about 39.9, about 88 below 128, so afterwards it must lie
            // within about 44 of 128.
            Assert.True(Math.Abs(after - 128) < Math.Abs(before - 128) / 2);
            // Darker pixels must stay darker than brighter ones.
            Assert.True(output.GetPixel(0, 0).G < output.GetPixel(40, 0).G);
            // Each pixel counts once in the histogram, so the middle gray level lands on the mean.
            Assert.InRange(output.GetPixel(20, 0).G, 124, 132);
            // Gray 1,1,1 weighs in at gray 0, which has no ratio to scale by: it stays dark.
            Assert.True(output.GetPixel(0, 1).G < output.GetPixel(0, 0).G);
        }

        [Fact]
        public void BrightnessAddsAndClamps()
        {
            // Exact values: gray 10 must become 137, and gray 200 must stop at 255.
            Bitmap output = Filter(Gray(3, 3, (x, y) => x == 0 ? 10 : 200), "bright=100");
            Assert.Equal(Color.FromArgb(137, 137, 137), output.GetPixel(0, 1));
            Assert.Equal(Color.FromArgb(255, 255, 255), output.GetPixel(2, 1));
        }

        [Fact]
        public void ContrastStretchesAroundMidGray()
        {
            // Both grays must move away from the middle: 50 down to 15, and 200 up to 231.
            Bitmap output = Filter(Gray(3, 3, (x, y) => x == 0 ? 50 : 200), "cont=40");
            Assert.Equal(Color.FromArgb(15, 15, 15), output.GetPixel(0, 1));
            Assert.Equal(Color.FromArgb(231, 231, 231), output.GetPixel(2, 1));
        }

        [Fact]
        public void AllStagesGiveTheSameColoursAt24And32BitAndOpaqueAlpha()
        {
            // Alpha 120 survives only in the 32-bit picture. The test then requires alpha 255 in
            // the output and colours that match the 24-bit run exactly.
            Func<int, int, Color> color = (x, y) => Color.FromArgb(120, (x * 7 + y * 3) % 256, (x * y) % 200, 40 + (x + y) % 150);
            // All eight settings are set, so every stage runs in one pass.
            string[] settings = { "noise=3", "sharp=5", "faktor=0.8", "usegauss=true", "mean=128", "sigma=40", "bright=20", "cont=10" };
            Bitmap deep = Filter(Draw(33, 21, PixelFormat.Format32bppArgb, color), settings);
            Bitmap flat = Filter(Draw(33, 21, PixelFormat.Format24bppRgb, color), settings);
            for (int y = 0; y < 21; y++)
                for (int x = 0; x < 33; x++)
                {
                    Assert.Equal(255, deep.GetPixel(x, y).A);
                    Assert.Equal(flat.GetPixel(x, y), deep.GetPixel(x, y));
                }
        }

        [Fact]
        public void ColourHelpers()
        {
            foreach (Color color in new[] { Color.FromArgb(200, 30, 90), Color.FromArgb(10, 250, 128), Color.FromArgb(64, 64, 64) })
            {
                // The HSV round trip must give back the exact colour, including the gray, whose
                // saturation is 0.
                FilterClass.ColorToHSV(color, out double hue, out double saturation, out double value);
                Assert.Equal(color, FilterClass.ColorFromHSV(hue, saturation, value));
            }
            // Euclidean distance: √(3² + 4²) = 5.
            Assert.Equal(5, FilterClass.ColorDistance(Color.FromArgb(0, 0, 0), Color.FromArgb(3, 4, 0)));
            // Three colours lie near red and two near blue. For example, the distance from (202,
            // 0, 1) to (200, 0, 0) is √5 ≈ 2.24.
            Color[] colors = { Color.FromArgb(0, 0, 200), Color.FromArgb(200, 0, 0), Color.FromArgb(0, 0, 201), Color.FromArgb(201, 1, 0), Color.FromArgb(202, 0, 1) };
            Color most = new FilterClass().MostUsedColor(colors);
            Assert.True(FilterClass.ColorDistance(most, Color.FromArgb(200, 0, 0)) <= 5);
            // With one of each colour, the first one in the array is expected.
            Assert.Equal(colors[0], new FilterClass().MostUsedColor(new[] { colors[0], colors[1] }));
        }

        [Fact]
        public void PalettedPictureIsFilteredIn32Bit()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string inPath = Path.Combine(dir, "in.gif"), outPath = Path.Combine(dir, "out.png");
            // GIF stores the picture with a palette, so Main takes the 32-bit conversion path.
            Gray(3, 3, (x, y) => 0).Save(inPath, ImageFormat.Gif);
            Assert.Equal(0, Program.Main(new[] { inPath, outPath, "bright=100" }));
            Assert.Equal(Color.FromArgb(127, 127, 127), new Bitmap(outPath).GetPixel(1, 1));
        }

        [Fact]
        public void StartErrorsExitWithOneAndWriteNothing()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string inPath = Path.Combine(dir, "in.png"), outPath = Path.Combine(dir, "out.png");
            Gray(3, 3, (x, y) => 100).Save(inPath, ImageFormat.Png);
            // Too few arguments, or the unknown name "gaus", must each give exit code 1. The
            // settings are checked before the picture is read, so no output file appears.
            Assert.Equal(1, Program.Main(new[] { inPath }));
            Assert.Equal(1, Program.Main(new[] { inPath, outPath, "noise=3", "gaus=2" }));
            Assert.False(File.Exists(outPath));
        }
    }
}
