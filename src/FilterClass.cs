/*
 * Runs a chain of colour filters over a copy of an image's pixel bytes. startFilter locks the
 * image object, copies its BGR or BGRA bytes into rgbValues and unlocks it. It then applies, in a
 * fixed order, a bilateral noise filter followed by a light sharpen, a user sharpen, Gaussian
 * histogram matching, brightness and contrast, each only when its property asks for it. Every step
 * reads and rewrites the shared rgbValues buffer, so each one sees the output of the step before
 * it. StopFilter writes the buffer back to the image, so it must come after startFilter.
 */
using System;
using System.Linq;
using System.Drawing;
namespace Picture_Improve_Filter_5
{
    class FilterClass
    {
        /// <summary>
        /// Brightness amount; makeBrightness adds bright/200 of the full 0..255 range to each
        /// channel.
        /// </summary>
        public double bright { get; set; }
        /// <summary>
        /// Contrast amount; makeContrast turns it into a squared scale factor around mid-grey.
        /// </summary>
        public double cont { get; set; }
        public double gaus { get; set; }
        /// <summary>
        /// Side of the square sharpen window in pixels; 0 turns the user sharpen off.
        /// </summary>
        public int sharp { get; set; }
        /// <summary>
        /// Mean and spread of the target grey-level distribution used by makeGaussianFilter.
        /// </summary>
        public int mean { get; set; }
        public int sigma { get; set; }
        public bool usegauss { get; set; }
        /// <summary>
        /// Noise-filter level; 0 skips denoising, 3 to 6 choose preset kernel sizes and strengths,
        /// and any other non-zero value uses a default preset.
        /// </summary>
        public int noise { get; set; }
        /// <summary>
        /// Bits per pixel; Depth / 8 gives the byte step per pixel, and every loop writes alpha
        /// only when that step is 4.
        /// </summary>
        public int Depth { get; set; }
        /// <summary>
        /// Multiplier that customSharpen applies to its edge term before adding it to a pixel's
        /// gray.
        /// </summary>
        public double faktor { get; set; }
        const int colorsCount = 256;
        #region noisefilter
        /// <summary>
        /// Default bilateral-filter settings; InitNoiseFilter overwrites kernelSize, spatialFactor
        /// and colorFactor before every use, while the two powers keep these values.
        /// </summary>
        private int kernelSize = 9;
        private double spatialFactor = 10;
        private double spatialPower = 2;
        private double colorFactor = 50;
        private double colorPower = 0.5;
        #endregion

        Bitmap bmp = null;
        /// <summary>
        /// Working pixel buffer that every filter reads and rewrites; origPixel holds the caller's
        /// array itself rather than a copy.
        /// </summary>
        byte[] rgbValues;
        byte[] origPixel;
        /// <summary>
        /// Lookup tables for the bilateral filter: spatialFunc is indexed by kernel offset,
        /// colorFunc by two 0..255 intensities.
        /// </summary>
        private double[,] spatialFunc;
        private double[,] colorFunc;

        # region images
        /// <summary>
        /// Returns 0 without changing anything when LockBits does not return 1, otherwise 1. The
        /// image is unlocked right after the bytes are copied, so the filters work only on
        /// rgbValues and the image changes only when StopFilter is called.
        /// </summary>
        public int startFilter(ImageClass1 obj)
        {
            if (obj.LockBits() == 1)
            {
                Depth = obj.Depth;
                setBitmapData(obj.GetRGBData());
                obj.UnlockBits();

                #region noisefilter

                // After denoising, a fixed 3x3 sharpen with factor 0.80 restores some edge
                // contrast. The user's sharp and faktor are saved and restored around it so the
                // user sharpen below still uses its own settings, and when sharp is above 0 the
                // image is sharpened twice.
                if (noise != 0)
                {
                    InitNoiseFilter();
                    NoiseFilter(obj);
                    int savedSharp = this.sharp;
                    double savedFaktor = this.faktor;
                    this.sharp = 3; this.faktor = 0.80;
                    customSharpen(obj);
                    this.sharp = savedSharp;
                    this.faktor = savedFaktor;
                }
                #endregion
                if (this.sharp > 0)
                {
                    customSharpen(obj);

                }
                if (this.usegauss)
                {
                    makeGaussianFilter();
                }
                if (this.bright != 0)
                {
                    makeBrightness();

                }
                if (this.cont != 0)
                {
                    makeContrast();

                }
                return 1;
            }
            else
                return 0;
        }
        public void StopFilter(ImageClass1 obj)
        {
            obj.LockBits();
            // Copies the filtered buffer back into the locked image.
            obj.setRGBData(getBitmapData());
            obj.UnlockBits();
        }
        public void SetImage(Bitmap bmp)
        {
            this.bmp = bmp;
        }
        public Bitmap GetImage()
        {
            return this.bmp;
        }
        public void setBitmapData(byte[] rgbArray)
        {
            // Filters write into this copy, leaving the array the caller passed in unchanged.
            this.rgbValues = new byte[rgbArray.Length];
            Array.Copy(rgbArray, this.rgbValues, rgbArray.Length);
            origPixel = rgbArray;
            
        }
        public byte[] getBitmapData()
        {
            return this.rgbValues;

        }
        #endregion
        #region Contrast
        private void makeContrast()
        {
            double g, b, r;
            double factor = 0;
            int ByteCount = Depth / 8;
            // Worked example: cont 20 gives (110/100)^2 = 1.21, and a channel of 200 becomes
            // ((200/255 - 0.5) * 1.21 + 0.5) * 255 ≈ 215. cont -200 gives factor 0, so every
            // channel becomes 127.
            factor = (100.0 + this.cont / 2.0) / 100.0;
            factor *= factor;
            // Stopping at Length - 2 keeps line + 2 inside the buffer. All three channels get the
            // same factor, so their byte order does not matter here.
            for (int line = 0; line < this.rgbValues.Length - 2; line += ByteCount)
            {


                r = ((double)rgbValues[line] / 255);
                r -= 0.5;
                r *= factor;
                r += 0.5;
                r *= 255;
                if (r > 255)
                    r = 255;
                else if (r < 0)
                    r = 0;

                b = ((double)rgbValues[line + 1] / 255);
                b -= 0.5;
                b *= factor;
                b += 0.5;
                b *= 255;
                if (b > 255)
                    b = 255;
                else if (b < 0)
                    b = 0;

                g = ((double)rgbValues[line + 2] / 255);
                g -= 0.5;
                g *= factor;
                g += 0.5;
                g *= 255;
                if (g > 255)
                    g = 255;
                else if (g < 0)
                    g = 0;
                // The cast truncates, so a clamped value of 215.2 is stored as 215.
                rgbValues[line] = (byte)r;
                rgbValues[line + 1] = (byte)b;
                rgbValues[line + 2] = (byte)g;

                if (ByteCount == 4)
                    rgbValues[line + 3] = 255;

            }

        }

        #endregion

        #region Brightness
        private void makeBrightness()
        {
            double bright = 0;
            double g, b, r;
            int ByteCount = Depth / 8;
            // Example: bright 100 adds 127.5, so a channel of 10 becomes 137 after truncation;
            // bright -200 subtracts 255 and turns every pixel black.
            bright = (this.bright / 200) * 255;
            for (int line = 0; line < this.rgbValues.Length - 2; line += ByteCount)
            {

                r = rgbValues[line];
                r += bright;
                if (r > 255)
                    r = 255;
                else if (r < 0)
                    r = 0;
                b = rgbValues[line + 1];
                b += bright;
                if (b > 255)
                    b = 255;
                else if (b < 0)
                    b = 0;
                g = rgbValues[line + 2];
                g += bright;
                if (g > 255)
                    g = 255;
                else if (g < 0)
                    g = 0;
                rgbValues[line] = (byte)r;
                rgbValues[line + 1] = (byte)b;
                rgbValues[line + 2] = (byte)g;
                if (ByteCount == 4)
                    rgbValues[line + 3] = 255;

            }

        }
        #endregion
        #region Gauss
        /// <summary>
        /// Histogram-matches the image's gray levels to a Gaussian distribution, then rescales each
        /// pixel's three channels by the ratio of its new gray to its old gray.
        /// </summary>
        private void makeGaussianFilter()
        {
            int[] grayData = null;
            int ByteNumber = Depth / 8;
            // The gray buffer holds one entry per pixel and is sized from the bitmap given to
            // SetImage, so that bitmap must have the same dimensions as the pixel data.
            if (bmp != null)
                grayData = new int[this.bmp.Width * this.bmp.Height];     //Szürkeárnyalatos kép számításához
            int[] imHist = new int[colorsCount];                            //Saját hisztogram pixelszámlálás
            int[] matchedCDF = new int[colorsCount];                        //A hisztogramot illeszhetjük ehhez, gaus, vagy saját eloszlásból
            // Gray uses 0.299 R + 0.587 G + 0.114 B with R at offset 2 and B at offset 0, the BGR
            // byte order; its result lies in 0..255, so it can index the histogram.
            for (int i = 0; i <= rgbValues.Length - 2; i += ByteNumber)
            {
                //Szürke szám számítása a pixelekből
                grayData[i / ByteNumber] = (int)(0.299 * rgbValues[i + 2] + 0.587 * rgbValues[i + 1] + 0.114 * rgbValues[i]);
            }


            imHist = createHistogram(grayData);                                            //Hisztogram készítése
            int[] gaussHistogram = createGaussHistogram(this.mean, this.sigma);
            // matchedCDF is a 256-entry lookup table that maps an old gray level to the target
            // gray level.
            matchedCDF = matchHistogram(imHist, gaussHistogram);                              //Gauss hisztogrammal való illesztése

            for (int i = 0; i <= rgbValues.Length - 2; i += ByteNumber)
            {
                // The new gray level divided by the old one gives a scale factor for all three
                // channels. This changes brightness while keeping the ratio between channels.
                // Results are capped at 255. A pixel of gray 0 has no ratio and keeps its values.
                int temp = matchedCDF[grayData[i / ByteNumber]];
                int graytemp = grayData[i / ByteNumber];
                // Example: old gray 100 mapped to 120 gives ratio 1.2, so a channel of 90 becomes
                // 108. Ratios never go below 0, so only the upper cap is needed.
                double ratio = graytemp > 0 ? (double)temp / graytemp : 1;
                int neme = (int)(rgbValues[i] * ratio);
                if (neme > 255)
                    neme = 255;
                rgbValues[i] = (byte)(neme);

                neme = (int)(rgbValues[i + 1] * ratio);
                if (neme > 255)
                    neme = 255;
                rgbValues[i + 1] = (byte)(neme);
                neme = (int)(rgbValues[i + 2] * ratio);
                if (neme > 255)
                    neme = 255;
                rgbValues[i + 2] = (byte)(neme);

                if (ByteNumber == 4) rgbValues[i + 3] = 255;

            }



        }

        /// <summary>
        /// Fills 256 bins with a normal density around mean, scaled by 10000 and truncated.
        /// Example: mean 128, sigma 40 gives 250 at bin 128 and 151 at bin 168, where exp(-0.5) /
        /// 40 * 10000 ≈ 151.6.
        /// </summary>
        private int[] createGaussHistogram(int mean, int sigma) //Guassihangos histogram készítésének függvénye
        {
            double distance, density;
            int indx;
            double twiceVariance;
            int[] list = new int[colorsCount];
            // Computed in int arithmetic before it is stored as a double.
            twiceVariance = 2 * sigma * sigma;
            for (indx = 0; indx < colorsCount; indx++)
            {

                distance = mean - indx;
                density = Math.Exp(-(distance * distance) / twiceVariance) / sigma;
                list[indx] = (int)(density * 10000);
            }
            return list;
        }
        private int[] createHistogram(int[] value)  //Histogram készítése
        {
            int[] hist = new int[colorsCount];
            for (int i = 0; i < value.Length; i++)
            {
                // Each pixel adds 1 to the bin of its gray level.
                hist[value[i]]++;
            }
            return hist;
        }

        /// <summary>
        /// Returns the running share of the total count up to each bin. Example: [1, 2, 1] sums to
        /// 4 and gives [0.25, 0.75, 1.0], so the last entry is exactly 1 whenever the sum is
        /// non-zero.
        /// </summary>
        private Double[] CDF(int[] aArray)
        {
            Double[] cdfArray = new Double[aArray.Length];
            int size = aArray.Length;


            int sum = 0;
            int temp = 0;
            for (int i = 0; i < size; i++)
            {
                sum += aArray[i];
            }
            temp = aArray[0];

            if (0 != sum)
            {
                cdfArray[0] = (Double)temp / sum;
            }

            for (int i = 1; i < size; i++)
            {
                temp += aArray[i];
                cdfArray[i] = (Double)temp / sum;
            }
            return cdfArray;
        }
        /// <summary>
        /// For each source level i, the inner loop walks down from 255 while the target CDF is
        /// still at least hACDF[i]. Because a CDF never decreases, AR[i] ends as the lowest level j
        /// with hRCDF[j] &gt;= hACDF[i]. Example: hACDF[i] = 0.5 with hRCDF[127] = 0.49 and
        /// hRCDF[128] = 0.52 gives AR[i] = 128.
        /// </summary>
        private int[] matchHistogram(int[] hA, int[] hR)
        {
            Double[] hACDF = CDF(hA);  //A hisztogram 0..1 tartományba kerülő CDF-je
            Double[] hRCDF = CDF(hR);  //A célhisztogram 0..1 tartományba kerülő CDF-je



            int HistogramSize = hA.Length;
            int[] AR = new int[hA.Length];
            int j = 0;
            for (int i = 0; i < HistogramSize; i++)
            {
                // Each source level restarts the search from the top bin.
                j = HistogramSize - 1;
                while (0 <= j && hACDF[i] <= hRCDF[j])
                {
                    AR[i] = j;				  // Ha megfelelő a célhisztogram CDF-je, kiválasztjuk
                    j--;
                }
            }
            return AR;  //A létrehozott LUT visszatérési értéke
        }
        #endregion

        #region noises
        private void TestFilter()
        {
            int ByteCount = Depth / 8;
            int value;
            for (int line = 0; line < this.rgbValues.Length; line += ByteCount)
            {
                value = rgbValues[line];
                value += 25;
                if (value > 255)
                    value = 255;
                rgbValues[line] = (byte)value;
                value = rgbValues[line + 1];
                value += 25;
                if (value > 255)
                    value = 255;
                rgbValues[line + 1] = (byte)value;
                value = rgbValues[line + 2];
                value += 25;
                if (value > 255)
                    value = 255;
                rgbValues[line + 2] = (byte)value;


            }
        }
        #endregion

        #region Morausi szures
        /// <summary>
        /// Hue comes from Color.GetHue in degrees, saturation is 1 - min/max (0 for black), and
        /// value is max/255. Example: (255, 128, 0) gives saturation 1 and value 1.
        /// </summary>
        public static void ColorToHSV(Color color, out double hue, out double saturation, out double value)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            hue = color.GetHue();
            saturation = (max == 0) ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }

        /// <summary>
        /// Inverse of ColorToHSV: hi picks one of six 60-degree hue sectors, f is the position
        /// inside that sector, and p, q and t are the falling and rising channel values. Example:
        /// hue 30, s 1, v 1 gives hi 0, f 0.5, v 255, p 0 and t 128 (Convert.ToInt32 rounds 127.5
        /// to the even 128), which returns (255, 128, 0).
        /// </summary>
        public static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // The % 6 folds a hue of 360 back into sector 0.
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

            if (hi == 0)
                return Color.FromArgb(255, v, t, p);
            else if (hi == 1)
                return Color.FromArgb(255, q, v, p);
            else if (hi == 2)
                return Color.FromArgb(255, p, v, t);
            else if (hi == 3)
                return Color.FromArgb(255, p, q, v);
            else if (hi == 4)
                return Color.FromArgb(255, t, p, v);
            else
                return Color.FromArgb(255, v, p, q);
        }
        
        #endregion

        #region Sharpen
        /// <summary>
        /// Sharpens by comparing each pixel's gray with a weighted sum of its neighbours' grays.
        /// All reads come from rgbValues and all writes go to gg, so every pixel sees unsharpened
        /// neighbours, and gg is copied back only at the end.
        /// </summary>
        private void customSharpen(ImageClass1 obj)
        {
            int height = obj.Height;
            int width = obj.Width;
            int ByteCount = Depth / 8;
            // Rows are taken as tightly packed, width * ByteCount bytes each.
            int stride = width * ByteCount;
            int index = 0;
            int newR, newG, newB;
            int j, k;
            int r = 0, g = 0, b = 0, gray = 0;
            double tar, gtar;
            byte[] gg = new byte[this.rgbValues.Length];
            // A 7x7 weight grid stored row by row: 1.0 around the centre and falling to 0.2 at the
            // corners. A 3x3 window uses 1.0 on its four edge cells and 0.8 on its four corners.
            double[] klist = new double[49] 
            { 0.200000, 0.300000, 0.400000, 0.600000, 0.400000, 0.300000, 0.200000, 0.300000, 0.400000, 0.600000, 0.800000, 0.600000, 0.400000, 0.300000, 0.400000, 0.600000, 0.800000, 1.000000, 0.800000, 0.600000, 0.400000, 0.600000, 0.800000, 1.000000, 1.000000, 1.000000, 0.800000, 0.600000, 0.400000, 0.600000, 0.800000, 1.000000, 0.800000, 0.600000, 0.400000, 0.300000, 0.400000, 0.600000, 0.800000, 0.600000, 0.400000, 0.300000, 0.200000, 0.300000, 0.400000, 0.600000, 0.400000, 0.300000, 0.200000 
            };
            // Index of the grid centre, row 3 and column 3, so klistcenter + y * 7 + x addresses
            // offsets from -3 to 3, which covers sharp values up to 7.
            int klistcenter = 24;

            for (int line = 0, line2 = width * height; line < line2; line++)
            {
                int imgx = line % width;
                int imgy = line / width;

                int lastPixel = height * stride - ByteCount;
                index = line * ByteCount;
                if (index <= lastPixel)
                {
                    b = rgbValues[index + 0];
                    g = rgbValues[index + 1];
                    r = rgbValues[index + 2];
                    gray = (int)(0.299 * rgbValues[index + 2] + 0.587 * rgbValues[index + 1] + 0.114 * rgbValues[index + 0]);
                    tar = 0;
                    int cellCount = sharp * sharp;
                    for (j = 0; j < cellCount; j++)
                    {
                        // Window offsets centred on the pixel; for sharp 3 both x and y run from
                        // -1 to 1.
                        int x = j % sharp - sharp / 2;
                        int y = j / sharp - sharp / 2;
                        index = (y + imgy) * stride + (x + imgx) * ByteCount;
                        // Neighbours above the image or past its end are skipped. The row-start
                        // and row-end comparisons also skip neighbours left of column 0 and right
                        // of the last column.
                        if (index >= 0 && index >= (y + imgy) * stride && index < (y + imgy + 1) * stride && index <= lastPixel)
                        {
                            double neighbourGray = 0.299 * rgbValues[index + 2] + 0.587 * rgbValues[index + 1] + 0.114 * rgbValues[index + 0];
                            k = klistcenter + y * 7 + x;
                            // The centre cell adds nothing because its gray difference is 0.
                            tar += (gray - neighbourGray) * klist[k];
                        }

                    }
                    // Averaged over the cellCount - 1 cells other than the centre. Example: sharp
                    // 3, gray 100 with all eight neighbours at 80 gives 20 * 7.2 / 8 = 18; with
                    // faktor 0.8 the new gray is 114.4 and the ratio 1.144 turns a channel of 150
                    // into 171.
                    tar /= cellCount - 1;
                    gtar = gray + tar * faktor;
                    // index was overwritten in the neighbour loop, so it is rebuilt for the centre
                    // pixel.
                    index = imgy * stride + imgx * ByteCount;
                    double ratio = 0.0;
                    if (gray > 0)
                        ratio = gtar / gray;

                    // A black pixel, or a target gray at or below zero, keeps its original
                    // channels instead of being scaled.
                    if (ratio > 0)
                    {
                        newR = (int)(r * ratio);
                        newG = (int)(g * ratio);
                        newB = (int)(b * ratio);
                    }
                    else
                    {
                        newR = r;
                        newG = g;
                        newB = b;
                    }
                    if (newR > 255) newR = 255;
                    else if (newR < 0) newR = 0;
                    if (newG > 255) newG = 255;
                    else if (newG < 0) newG = 0;
                    if (newB > 255) newB = 255;
                    else if (newB < 0) newB = 0;


                    gg[index] = (byte)newB;
                    gg[index + 1] = (byte)newG;
                    gg[index + 2] = (byte)newR;
                    if (ByteCount == 4)
                        gg[index + 3] = 255;


                }
            }
            Array.Copy(gg, this.rgbValues, gg.Length);
        }
        #endregion


        #region Paralell Filter

        private void FrameTest(ImageClass1 obj)
        {
            int height = obj.Height;
            int width = obj.Width;
            int xtavol = height / 10;
            int ytavol = width / 10;
            if (noise == 3)
            {
                return;
            }
            else if (noise == 4)
            {
                return;
            }
            else if (noise == 5)
            {
                return;
            }
            else
            {
                return;
            }

        }

        #endregion



        private void customNoiseFilter(ImageClass1 obj)
        {
            int height = obj.Height;
            int width = obj.Width;
            int xtavol = height / 10;
            int ytavol = width / 10;

            obj.setImage(bmp);
        }

        /// <summary>
        /// Bilateral filter: each channel becomes a weighted mean over a kernelSize x kernelSize
        /// window. Each weight is a distance factor times an intensity-similarity factor, so smooth
        /// areas blur while strong edges are kept. It reads the tables InitNoiseFilter builds, so
        /// that call must come first.
        /// </summary>
        private void NoiseFilter(ImageClass1 obj)
        {
            int height = obj.Height;
            int width = obj.Width;
            byte[] buffer = new byte[this.rgbValues.Length];
            int ByteCount = Depth / 8;
            int stride = width * ByteCount;
            int index = 0;
            int index2 = 0;
            Rectangle raj = new Rectangle(0, 0, width, height);
            // Half-width of the window; kernel 9 gives offsets from -4 to +4 around the pixel.
            int kSrad = kernelSize / 2;
            int lastPixel = height * stride - ByteCount;
            int xa, xp, xx, xxa, xxb, ya, yk, xtarget, ytarget, xxtarget;
            for (int y = raj.Top; y < raj.Bottom; y++)
            {
                yk = y - kSrad;
                for (int x = raj.Left; x < raj.Right; x++)
                {
                    index = y * stride + x * ByteCount;
                    double vax = 0, vag = 0, vab = 0;
                    double x1t = 0, x2t = 0, x3t = 0;
                    double Pacumwax = 0, Pacumwag = 0, Pacumwab = 0;
                    if (index <= lastPixel)
                    {
                        //Origo
                        xtarget = rgbValues[index + 2];
                        ytarget = rgbValues[index + 1];
                        xxtarget = rgbValues[index];
                        xp = x - kSrad;

                        //végigmegyünk a kernel steppelés
                        for (xx = kernelSize; xx != 0; )
                        {
                            xx--;
                            for (xxa = kernelSize; xxa != 0; )
                            {
                                xxa--;
                                // Window cells that fall outside the image are skipped, so border
                                // pixels average over fewer cells.
                                if ((yk + xx >= raj.Top) && (yk + xx < raj.Bottom) && (xp + xxa >= raj.Left) && (xp + xxa < raj.Right))
                                {
                                    index2 = (yk + xx) * stride + (xp + xxa) * ByteCount;
                                    //ne számítsunk hanyagságból
                                    if (index2 <= lastPixel)
                                    {
                                        xa = rgbValues[index2 + 2];
                                        ya = rgbValues[index2 + 1];
                                        xxb = rgbValues[index2];
                                        // spatialFunc is symmetric in its two indices, so the
                                        // [column, row] order here gives the same weight. Each
                                        // channel is weighted by how close its own neighbour value
                                        // is to the centre's value in that channel.
                                        vax = spatialFunc[xxa, xx] * colorFunc[xa, xtarget];
                                        vag = spatialFunc[xxa, xx] * colorFunc[ya, ytarget];
                                        vab = spatialFunc[xxa, xx] * colorFunc[xxb, xxtarget];
                                        Pacumwax += vax;
                                        Pacumwag += vag;
                                        Pacumwab += vab;

                                        x1t += vax * xa;
                                        x2t += vag * ya;
                                        x3t += vab * xxb;

                                    }
                                }
                            }
                        }
                        // The centre cell always adds weight 1 * 1, since both tables give 1 at
                        // zero distance, so the divisors are at least 1.
                        buffer[index + 2] = (byte)(x1t / Pacumwax);
                        buffer[index + 1] = (byte)(x2t / Pacumwag);
                        buffer[index] = (byte)(x3t / Pacumwab);
                        if (ByteCount == 4) buffer[index + 3] = 255;

                    }

                }
            }

            // Results are built in a separate buffer so that later pixels still average unfiltered
            // values.
            Array.Copy(buffer, this.rgbValues, buffer.Length);
        }
        /// <summary>
        /// Finds the colour with the most later array entries within a noise-dependent distance tol
        /// and returns the median, by packed ARGB value, of that colour's group.
        /// </summary>
        public System.Drawing.Color MostUsedColor(System.Drawing.Color[] ColorArray)
        {
            Color MostUsedColor = Color.Empty;
            Color Colorj = Color.Empty;
            Color Colori = Color.Empty;
            int ColoriCount = 0;
            int MostUsedColorCount = 0;
            int tol = 0;

            // Lower noise levels use a wider tolerance: 30 for level 3 down to 10 for level 6, and
            // 5 otherwise.
            if (noise == 3)
            {
                tol = 30;
            }
            else if (noise == 4)
            {
                tol = 20;
            }
            else if (noise == 5)
            {
                tol = 12;
            }
            else if (noise == 6)
            {
                tol = 10;
            }
            else
            { tol = 5; }
            for (int i = 0; i < ColorArray.Length; i++)
            {
                ColoriCount = 0;
                Colori = ColorArray[i];

                // Only entries after i are compared, so a colour's count excludes itself and
                // earlier matches. Ties keep the first colour that reached the count.
                for (int j = i + 1; j < ColorArray.Length; j++)
                {
                    Colorj = ColorArray[j];
                    if (ColorDistance(Colori, Colorj) <= tol)
                    {
                        ColoriCount++;
                        if (ColoriCount > MostUsedColorCount)
                        {
                            MostUsedColorCount = ColoriCount;
                            MostUsedColor = Colori;
                        }
                    }
                }



            }
            // If no pair of colours lies within tol, every colour is a group of its own and the
            // first one is returned; an empty array gives Color.Empty.
            if (MostUsedColorCount == 0)
                return ColorArray.Length > 0 ? ColorArray[0] : Color.Empty;
            // At most MostUsedColorCount group members are collected, starting with the earliest
            // within tol of the winner, itself included.
            int[] MostUsedAt = new int[MostUsedColorCount];
            int AtCount = 0;

            for (int i = 0; i < ColorArray.Length; i++)
            {
                if (ColorDistance(MostUsedColor, ColorArray[i]) <= tol)
                {
                    if (AtCount < MostUsedColorCount)
                    {
                        MostUsedAt[AtCount] = ColorArray[i].ToArgb();
                        AtCount++;
                    }

                }

            }
            // Sorting the ToArgb integers orders colours of equal alpha by R, then G, then B; the
            // middle entry is returned.
            Array.Sort(MostUsedAt);
            return Color.FromArgb(MostUsedAt[MostUsedAt.Length / 2]);
        }
        /// <summary>
        /// Euclidean RGB distance truncated to an int, ignoring alpha; example (0,0,0) to (3,4,0)
        /// gives 5.
        /// </summary>
        public static int ColorDistance(System.Drawing.Color color1, System.Drawing.Color color2)
        {
            int diff = (int)Math.Sqrt((color1.R - color2.R) * (color1.R - color2.R) +
                    (color1.G - color2.G) * (color1.G - color2.G) +
                    (color1.B - color2.B) * (color1.B - color2.B));

            return diff;
        }
        private void InitSpatialFunc()
        {
            // The table is reallocated only when the kernel size has changed.
            if ((this.spatialFunc == null) || (this.spatialFunc.Length != kernelSize * kernelSize))
            {
                this.spatialFunc = new double[kernelSize, kernelSize];
            }

            int k2 = (kernelSize >> 1);

            double distX, distY;
            double distXy;

            for (int y = 0; y < kernelSize; ++y)
            {
                distY = y - k2;
                distY *= distY;

                for (int x = 0; x < kernelSize; ++x)
                {
                    distX = x - k2;
                    distX *= distX;


                    // With spatialPower 2 this is exp(-d^2 / (2 * spatialFactor)), a Gaussian in
                    // pixel distance. Example: kernel 7, spatialFactor 3 gives exp(-3) ≈ 0.05 at a
                    // corner, where d^2 = 18.
                    distXy = Math.Sqrt((distX + distY) / spatialFactor);
                    spatialFunc[y, x] = Math.Exp(-0.5 * Math.Pow(distXy, spatialPower));
                }
            }
        }

        private void InitColorFunc()
        {
            if (colorFunc == null)
            {
                colorFunc = new double[colorsCount, colorsCount];
            }

            for (int i = 0; i < colorsCount; ++i)
            {
                for (int j = 0; j < colorsCount; ++j)
                {
                    // Weight falls with the intensity difference: colorFactor 2 and a difference
                    // of 8 give exp(-0.5 * 4^0.5) = exp(-1) ≈ 0.37, and equal intensities give 1.
                    // All 65536 entries are recomputed on every call.
                    colorFunc[i, j] = Math.Exp(-0.5 * Math.Pow(Math.Abs(i - j) / colorFactor, colorPower));
                }
            }
        }

        /// <summary>
        /// Larger noise levels use wider windows and wider intensity and distance ranges, so they
        /// smooth more. Both tables are rebuilt at the end, so they always match the chosen
        /// kernelSize and factors.
        /// </summary>
        private void InitNoiseFilter()
        {
            if (noise == 3)
            {
                kernelSize = 7;
                colorFactor = 1;
                spatialFactor = 3;
            }
            else if (noise == 4)
            {

                kernelSize = 9;
                colorFactor = 2;
                spatialFactor = 8;
            }
            else if (noise == 5)
            {
                kernelSize = 13;
                colorFactor = 4;
                spatialFactor = 20;
            }
            else if (noise == 6)
            {
                kernelSize = 15;
                colorFactor = 10;
                spatialFactor = 70;

            }
            else
            {
                kernelSize = 9;
                colorFactor = 2;
                spatialFactor = 4;
            }
            //inicializálja a x,y bazist
            InitSpatialFunc();
            //inicializálja a R,G,B szitnen SZÍN bazist (INTENZITÁS!!)
            InitColorFunc();

        }

    }

}
