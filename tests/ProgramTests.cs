using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageProcessing;
using NeuronNetworks;
using Xunit;

namespace IndexReader.Tests
{
	public class ProgramTests
	{
		private static readonly NeuronNet net = Program.CreateNet();

		/// <summary>
		/// Envelope as ../shared/PLAN.md lays it out: bars 30×6 centred 45 apart from (60, 60),
		/// the inner marker below the first, digits 26×40 over bars 2..7; ' ' leaves a cell blank
		/// with a speck in it
		/// </summary>
		private static Bitmap DrawEnvelope(string digits, int firstBar)
		{
			Bitmap bmp = new Bitmap(500, 260);
			using (Graphics gr = Graphics.FromImage(bmp))
			{
				gr.Clear(Color.White);
				for(int k=firstBar; k<7; k++)
					gr.FillRectangle(Brushes.Black, 45+45*k, 57, 30, 6);
				gr.FillRectangle(Brushes.Black, 51, 70, 18, 5);
				for(int k=0; k<digits.Length; k++)
				{
					if (digits[k] == ' ')
						gr.FillRectangle(Brushes.Black, 104+45*k, 94, 2, 2);
					else
						Program.DrawDigit(gr, new Pen(Color.Black, 4), digits[k]-'0', new RectangleF(92+45*k, 75, 26, 40));
				}
			}
			return bmp;
		}

		[Fact]
		public void MainPrintsTheIndexAndSavesTheFramedEnvelopeAndTheStrip()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string envelope = Path.Combine(dir, "envelope.png"), marked = Path.Combine(dir, "marked.png"), index = Path.Combine(dir, "index.png");
			DrawEnvelope("907153", 0).Save(envelope, ImageFormat.Png);
			TextWriter stdout = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Assert.Equal(0, Program.Main(new[] { envelope, marked, index }));
			}
			finally
			{
				Console.SetOut(stdout);
			}

			Assert.Equal("907153", output.ToString().Trim());
			// A point of the frame's top edge, 0.7 of the 12.5 from the first bar to the inner marker below the bars.
			Assert.Equal(Color.FromArgb(255, 0, 0), new Bitmap(marked).GetPixel(89, 68));
			byte[,] binIndex;
			Program.ReadIndex(DrawEnvelope("907153", 0), net, out binIndex);
			Bitmap strip = new Bitmap(index);
			Assert.Equal(PixelFormat.Format8bppIndexed, strip.PixelFormat);
			for(int i=0; i<binIndex.GetLength(0); i++)
				for(int j=0; j<binIndex.GetLength(1); j++)
					Assert.Equal(binIndex[i,j], strip.GetPixel(j, i).R);
			Directory.Delete(dir, true);
		}

		[Theory]
		[InlineData("123456", 0, false, "123456")]
		[InlineData("284690", 0, true, "284690")]
		[InlineData("284690", 1, false, "284690")]
		[InlineData("12 456", 0, false, "12-456")]
		public void ReadIndexReadsTheDigits(string digits, int firstBar, bool turned, string expected)
		{
			Bitmap envelope = DrawEnvelope(digits, firstBar);
			if (turned)
				envelope.RotateFlip(RotateFlipType.Rotate180FlipNone);
			byte[,] binIndex;

			Assert.Equal(expected, Program.ReadIndex(envelope, net, out binIndex));
		}

		[Fact]
		public void ReadIndexFindsNoMarkersWithoutBars()
		{
			byte[,] binIndex;

			Assert.Null(Program.ReadIndex(DrawEnvelope("123456", 7), net, out binIndex));
			Assert.Null(binIndex);
		}

		[Fact]
		public void ReadIndexFindsNoMarkersInARowOfEightBars()
		{
			// The eighth bar, set 3 higher, ends first and so leads the list of objects.
			Bitmap envelope = DrawEnvelope("907153", 0);
			using (Graphics gr = Graphics.FromImage(envelope))
				gr.FillRectangle(Brushes.Black, 360, 54, 30, 6);
			byte[,] binIndex;

			Assert.Null(Program.ReadIndex(envelope, net, out binIndex));
		}

		[Fact]
		public void ReadIndexReadsAStripThatRunsPastTheImage()
		{
			// Cut at 120 rows, the image ends above the strip's bottom edge but below the digits.
			Bitmap envelope = DrawEnvelope("907153", 0).Clone(new Rectangle(0, 0, 500, 120), PixelFormat.Format32bppArgb);
			byte[,] binIndex;

			Assert.Equal("907153", Program.ReadIndex(envelope, net, out binIndex));
		}

		[Fact]
		public void GrayscaleWeighsTheColours()
		{
			Bitmap bmp = new Bitmap(3, 1);
			bmp.SetPixel(0, 0, Color.White);
			bmp.SetPixel(1, 0, Color.Black);
			bmp.SetPixel(2, 0, Color.FromArgb(255, 0, 0));
			FastBitmap24bit fastBmp = new FastBitmap24bit(bmp);

			Assert.Equal(new byte[,] { { 255, 0, 76 } }, fastBmp.Grayscale());
			fastBmp.ReleaseBmp();
		}
	}
}
