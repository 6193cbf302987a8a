using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
namespace Picture_Improve_Filter_5
{
    /// <summary>
    /// Locks a Bitmap's pixels and hands them over as bytes: B, G, R (and A) as GDI+ stores
    /// them, with rows packed and no stride padding, Width · Height · Depth/8 bytes in all.
    /// </summary>
    class ImageClass1
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Depth { get; set; }

        Bitmap bmp = null;
        BitmapData bmpData = null;

        public void setImage(Bitmap bmp)
        {
            this.bmp = bmp;
        }
        /// <summary>
        /// Returns 1 when the pixels are locked, and 0 when there is no bitmap or the lock fails.
        /// </summary>
        public int LockBits()
        {
            if (bmp == null)
                return 0;
            try
            {
                bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            }
            catch (Exception)
            {
                bmpData = null;
                return 0;
            }
            Width = bmp.Width;
            Height = bmp.Height;
            Depth = Image.GetPixelFormatSize(bmp.PixelFormat);
            return 1;
        }
        public void UnlockBits()
        {
            if (bmpData != null)
                bmp.UnlockBits(bmpData);
            bmpData = null;
        }
        public byte[] GetRGBData()
        {
            int rowBytes = Width * Depth / 8;
            byte[] rgbValues = new byte[rowBytes * Height];
            // Row by row, so the stride's padding at the end of each row is left out.
            for (int y = 0; y < Height; y++)
                Marshal.Copy(bmpData.Scan0 + y * bmpData.Stride, rgbValues, y * rowBytes, rowBytes);
            return rgbValues;
        }
        public void setRGBData(byte[] rgbValues)
        {
            int rowBytes = Width * Depth / 8;
            for (int y = 0; y < Height; y++)
                Marshal.Copy(rgbValues, y * rowBytes, bmpData.Scan0 + y * bmpData.Stride, rowBytes);
        }
    }
}
