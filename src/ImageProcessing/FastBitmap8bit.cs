/*
 * Locks a Bitmap as 8-bit indexed data and reads or writes single palette-index bytes through a
 * raw pointer. The constructor locks the bits, SetPixel and GetPixel address that memory directly,
 * and ReleaseBmp unlocks it, after which scan0 no longer points at valid pixel data.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing
{
    class FastBitmap8bit
    {
        //pointer to the origin of the bitmap
        unsafe byte* scan0;
        int stride;
        Bitmap bmp;
        BitmapData bmpData;

        public unsafe void SetPixel(int y, int x, byte col)
        {
            // Rows are stride bytes apart, and stride can exceed the width because each row is
            // padded.
            byte* ptr = scan0 + (y * stride) + x;//beware of warping
            ptr[0] = col;
        }
        public unsafe byte GetPixel(int y, int x)
        {
            byte* ptr = scan0 + (y * stride) + x;//beware of warping
            return ptr[0];
        }
        public void ReleaseBmp()
        {
            bmp.UnlockBits(bmpData);
        }

        public unsafe FastBitmap8bit(Bitmap p_bmp)
        {
            bmp = p_bmp;
            bmpData = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            scan0 = (byte*)bmpData.Scan0.ToPointer();
            stride = bmpData.Stride;

        }

    }
}
