/*
 * Runs a command-line picture filter. It first reads the input and output paths and any name=value
 * settings into a FilterClass, then opens the picture, copying it to 32-bit ARGB when its depth is
 * not 24 or 32. The same Bitmap goes to both ImageClass1 and FilterClass, and startFilter must
 * return 1 before StopFilter runs and the result is saved. The exit code is 0 on success, and 1
 * for bad arguments or when startFilter does not return 1.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
namespace Picture_Improve_Filter_5
{
    /// <summary>
    /// The start: opens a picture, sets the filters from name=value arguments, runs them and
    /// saves the result.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Written to standard error when there are fewer than two arguments or a setting is not
        /// recognised.
        /// </summary>
        const string usage = "usage: <input picture> <output picture> [name=value ...] with names noise, sharp, faktor, usegauss, mean, sigma, bright, cont";

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine(usage);
                return 1;
            }
            FilterClass filter = new FilterClass();
            CultureInfo inv = CultureInfo.InvariantCulture;
            // Settings start after the two paths. The invariant culture means "faktor=0.8" parses
            // the same in any locale.
            for (int i = 2; i < args.Length; i++)
            {
                string[] pair = args[i].Split('=');
                string value = pair.Length == 2 ? pair[1] : "";
                // A setting without exactly one '=', such as "noise" or "a=b=c", gets an empty
                // name and lands in default.
                switch (pair.Length == 2 ? pair[0] : "")
                {
                    case "noise": filter.noise = int.Parse(value, inv); break;
                    case "sharp": filter.sharp = int.Parse(value, inv); break;
                    case "faktor": filter.faktor = double.Parse(value, inv); break;
                    // bool.Parse ignores case, so "true" and "True" both work.
                    case "usegauss": filter.usegauss = bool.Parse(value); break;
                    case "mean": filter.mean = int.Parse(value, inv); break;
                    case "sigma": filter.sigma = int.Parse(value, inv); break;
                    case "bright": filter.bright = double.Parse(value, inv); break;
                    case "cont": filter.cont = double.Parse(value, inv); break;
                    default:
                        Console.Error.WriteLine(usage);
                        return 1;
                }
            }
            Bitmap bmp = new Bitmap(args[0]);
            // The filters read 24- and 32-bit pixels, so a paletted, 16- or 48-bit picture is
            // copied into 32-bit ARGB first.
            int depth = Image.GetPixelFormatSize(bmp.PixelFormat);
            if (depth != 24 && depth != 32)
            {
                Bitmap opened = bmp;
                // The Bitmap(Image) constructor gives a 32-bit ARGB copy. The bitmap read from the
                // file is disposed here because only the copy is used from now on.
                bmp = new Bitmap(opened);
                opened.Dispose();
            }
            // Disposes whichever bitmap bmp ends up holding, whether it is the one opened from the
            // file or the converted copy.
            using (bmp)
            {
                ImageClass1 image = new ImageClass1();
                image.setImage(bmp);
                // Both objects get the same Bitmap, so pixels changed through ImageClass1 are the
                // ones that get saved.
                filter.SetImage(bmp);
                // Any result other than 1 returns before StopFilter and Save, so no output file is
                // written.
                if (filter.startFilter(image) != 1)
                {
                    Console.Error.WriteLine("the picture's pixels could not be locked; nothing was saved");
                    return 1;
                }
                filter.StopFilter(image);
                // Saved in the format that the output's extension names, else in the input's own.
                string extension = "*" + Path.GetExtension(args[1]).ToUpperInvariant();
                // An encoder's FilenameExtension looks like "*.JPG;*.JPEG;*.JPE;*.JFIF", so
                // "out.jpg" becomes "*.JPG" and matches. A missing or unknown extension finds no
                // encoder.
                ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FilenameExtension.Split(';').Contains(extension));
                if (codec != null)
                    bmp.Save(args[1], codec, null);
                else
                    bmp.Save(args[1]);
            }
            return 0;
        }
    }
}
