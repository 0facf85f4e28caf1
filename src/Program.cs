using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using NeuronNetworks;

namespace ImageProcessing
{
	/// <summary>
	/// Reads the postal index written in the index stencil on an envelope image
	/// </summary>
	internal class Program
	{
		/// <summary>
		/// The six points of the stencil: corners and middles of the sides of two stacked squares
		/// </summary>
		private const int TL = 0, TR = 1, ML = 2, MR = 3, BL = 4, BR = 5;
		/// <summary>
		/// Segments of the digits 0 to 9, pairs of stencil points
		/// </summary>
		private static readonly int[][] stencil =
		{
			new int[] { TL,TR, TL,ML, ML,BL, BL,BR, BR,MR, MR,TR },
			new int[] { ML,TR, TR,MR, MR,BR },
			new int[] { TL,TR, TR,MR, MR,BL, BL,BR },
			new int[] { TL,TR, TR,ML, ML,MR, MR,BR, BR,BL },
			new int[] { TL,ML, ML,MR, TR,MR, MR,BR },
			new int[] { TL,TR, TL,ML, ML,MR, MR,BR, BR,BL },
			new int[] { ML,TR, ML,BL, BL,BR, BR,MR, MR,ML },
			new int[] { TL,TR, TR,ML, ML,BL },
			new int[] { TL,TR, TL,ML, ML,BL, BL,BR, BR,MR, MR,TR, ML,MR },
			new int[] { TL,TR, TL,ML, TR,MR, ML,MR, MR,BL }
		};

		/// <summary>
		/// Draws a stencil digit so that its strokes fill the rectangle
		/// </summary>
		/// <param name="gr">Where to draw</param>
		/// <param name="pen">Pen of the strokes</param>
		/// <param name="digit">Digit 0 to 9</param>
		/// <param name="rect">Rectangle that the digit fills</param>
		public static void DrawDigit(Graphics gr, Pen pen, int digit, RectangleF rect)
		{
			pen.StartCap = pen.EndCap = LineCap.Round;
			float half = pen.Width / 2;
			float left = rect.Left + half, right = rect.Right - half;
			float top = rect.Top + half, bottom = rect.Bottom - half;
			PointF[] points =
			{
				new PointF(left, top), new PointF(right, top),
				new PointF(left, (top + bottom) / 2), new PointF(right, (top + bottom) / 2),
				new PointF(left, bottom), new PointF(right, bottom)
			};
			int[] segments = stencil[digit];
			for(int i=0; i<segments.Length; i+=2)
				gr.DrawLine(pen, points[segments[i]], points[segments[i+1]]);
		}

		/// <summary>
		/// Makes the net that names the digits: its samples are the stencil digits 0 to 9
		/// </summary>
		/// <returns>Net whose exit value is the digit</returns>
		public static NeuronNet CreateNet()
		{
			NetEnter[] samples = new NetEnter[stencil.Length];
			for(int digit=0; digit<stencil.Length; digit++)
			{
				Bitmap bmp = new Bitmap(ImageAnalyze.numberWidth, ImageAnalyze.numberHeight);
				Graphics gr = Graphics.FromImage(bmp);
				gr.Clear(Color.White);
				DrawDigit(gr, new Pen(Color.Black, 10), digit, new RectangleF(0, 0, bmp.Width, bmp.Height));
				gr.Dispose();
				byte[,] bin = Binarize(Grayscale(bmp));
				samples[digit] = new NetEnter(ImageAnalyze.numberHeight*ImageAnalyze.numberWidth);
				for(int i=0; i<ImageAnalyze.numberHeight; i++)
					for(int j=0; j<ImageAnalyze.numberWidth; j++)
						samples[digit].enterValues[i*ImageAnalyze.numberWidth+j] = bin[i,j];
			}
			return new NeuronNet(samples);
		}

		/// <summary>
		/// Grayscale copy of the bitmap
		/// </summary>
		/// <param name="bmp">Image</param>
		/// <returns>Gray levels, 0 black to 255 white</returns>
		private static byte[,] Grayscale(Bitmap bmp)
		{
			FastBitmap24bit fastBmp = new FastBitmap24bit(bmp);
			byte[,] gray = fastBmp.Grayscale();
			fastBmp.ReleaseBmp();
			return gray;
		}

		/// <summary>
		/// Binary image as MarkupImage reads it: ink (gray below 128) 0xFF, paper 0
		/// </summary>
		/// <param name="gray">Grayscale image</param>
		/// <returns>Binary image</returns>
		public static byte[,] Binarize(byte[,] gray)
		{
			byte[,] res = new byte[gray.GetLength(0), gray.GetLength(1)];
			for(int i=0; i<gray.GetLength(0); i++)
				for(int j=0; j<gray.GetLength(1); j++)
					if (gray[i,j] < 128)
						res[i,j] = 0xFF;
			return res;
		}

		/// <summary>
		/// Reads the index of an envelope and frames it in red on the envelope
		/// </summary>
		/// <param name="envelope">Non-indexed image of the envelope</param>
		/// <param name="net">Net that names the digits</param>
		/// <param name="binIndex">The straightened binary index strip, null without markers</param>
		/// <returns>Six digits, '-' for an empty or unreadable one; null when no markers are found</returns>
		public static string ReadIndex(Bitmap envelope, NeuronNet net, out byte[,] binIndex)
		{
			byte[,] gray = Grayscale(envelope);
			ArrayList markers = ImageAnalyze.FilterObjects(ImageAnalyze.MarkupImage(Binarize(gray)));
			byte[,] grayIndex = ImageAnalyze.CutIndex(markers, gray, envelope);
			binIndex = null;
			if (grayIndex == null)
				return null;
			binIndex = Binarize(grayIndex);
			string res = "";
			foreach (byte digit in ImageAnalyze.RecognizeIndex(ImageAnalyze.FilterIndex(binIndex), net))
			{
				if (digit == ImageAnalyze.badIndexNumber)
					res += "-";
				else
					res += digit;
			}
			return res;
		}

		/// <summary>
		/// 8-bit image with a grey palette made from a byte array
		/// </summary>
		/// <param name="pixels">Gray levels</param>
		/// <returns>Indexed image</returns>
		private static Bitmap ToBitmap8bit(byte[,] pixels)
		{
			Bitmap bmp = new Bitmap(pixels.GetLength(1), pixels.GetLength(0), PixelFormat.Format8bppIndexed);
			ColorPalette palette = bmp.Palette;
			for(int i=0; i<palette.Entries.Length; i++)
				palette.Entries[i] = Color.FromArgb(i, i, i);
			bmp.Palette = palette;
			FastBitmap8bit fastBmp = new FastBitmap8bit(bmp);
			for(int i=0; i<pixels.GetLength(0); i++)
				for(int j=0; j<pixels.GetLength(1); j++)
					fastBmp.SetPixel(i, j, pixels[i,j]);
			fastBmp.ReleaseBmp();
			return bmp;
		}

		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("Usage: IndexReader.exe ENVELOPE MARKED INDEX");
				return 1;
			}
			Bitmap envelope = new Bitmap(Image.FromFile(args[0]));
			byte[,] binIndex;
			string index = ReadIndex(envelope, CreateNet(), out binIndex);
			if (index == null)
			{
				Console.WriteLine("No index markers found in " + args[0]);
				return 1;
			}
			Console.WriteLine(index);
			envelope.Save(args[1], ImageFormat.Png);
			ToBitmap8bit(binIndex).Save(args[2], ImageFormat.Png);
			return 0;
		}
	}
}
