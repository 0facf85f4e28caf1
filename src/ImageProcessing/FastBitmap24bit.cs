using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing
{
    /// <summary>
    /// Locks the bitmap on construction; ReleaseBmp must be called before the Bitmap is used again.
    /// </summary>
    class FastBitmap24bit
    {
        //pointer to the origin of the bitmap
        //PIXEL ORDER IS: BLUE, GREEN, RED
        unsafe byte* scan0;
        int stride;
        Bitmap bmp;
        BitmapData bmpData;
        public static byte[,] rgb2Gray;
        static FastBitmap24bit()
        {
            rgb2Gray = new byte[256, 3];
            for (int i = 0; i < 256; ++i)
            {
                // Adding 0.5 before the byte cast rounds to nearest, e.g. 255*0.299+0.5 = 76.745
                // gives 76.
                rgb2Gray[i, 0]=(byte) (i * 0.299+0.5);
                rgb2Gray[i, 1] = (byte)(i * 0.587+0.5);
                rgb2Gray[i, 2] = (byte)(i * 0.114+0.5);
            }
        }
        public unsafe void SetPixel(int y, int x, Color col)
        {
            // No bounds check: x must be below Width and y below Height, or the write lands
            // outside the locked buffer.
            byte* ptr = scan0 + (y * stride) + (x * 3);//beware of warping
            ptr[2]=col.R;
            ptr[1]=col.G;
            ptr[0]=col.B;
        }
        public unsafe Color GetPixel(int y, int x)
        {
            byte* ptr = scan0 + (y * stride) + (x * 3);//beware of warping
            return Color.FromArgb(ptr[2], ptr[1], ptr[0]);
        }
        public unsafe Byte[,] Grayscale()
        {
            byte[,] res = new Byte[bmp.Height, bmp.Width];
            byte* ptr;//because we are not using the setPixel procedure we do not need to keep the indices (x,y) 
            //use rgb2Gray matrix for fast processing
            for (int y = 0; y < bmp.Height; ++y)
            {
                // Each row restarts from scan0 plus stride, because stride can exceed Width*3 due
                // to row padding.
                ptr = scan0+(y*stride);
                for (int x = 0; x < bmp.Width; ++x)
                {
                    // Each table entry is already rounded, so the sum stays within 0..255, e.g.
                    // 76+150+29 = 255 for white.
                    res[y, x] = (byte)(rgb2Gray[ptr[2], 0] + rgb2Gray[ptr[1], 1] + rgb2Gray[ptr[0], 2]+0.5);
                    ptr += 3;
                }
            }
            return res;
        }
        public void ReleaseBmp()
        {
            bmp.UnlockBits(bmpData);
        }

        public unsafe FastBitmap24bit(Bitmap p_bmp)
        {
            bmp = p_bmp;
            
            // The 24bpp format makes every pixel exactly three bytes regardless of the source
            // format.
            bmpData = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format24bppRgb);

            scan0 = (byte*)bmpData.Scan0.ToPointer();
            stride = bmpData.Stride;

        }
    }
}
