using System.Collections;
using ImageProcessing;
using Xunit;

namespace IndexReader.Tests
{
	public class ImageAnalyzeTests
	{
		[Fact]
		public void MarkupImageMergesTheBranchesOfAU()
		{
			byte[,] bmp =
			{
				{ 0xFF, 0, 0xFF, 0xFF, 0 },
				{ 0xFF, 0, 0xFF, 0xFF, 0 },
				{ 0xFF, 0xFF, 0xFF, 0xFF, 0 },
				{ 0, 0, 0, 0, 0 }
			};

			ArrayList objects = ImageAnalyze.MarkupImage(bmp);

			ImageAnalyze.ImageObject u = Assert.IsType<ImageAnalyze.ImageObject>(Assert.Single(objects));
			Assert.Equal(10, u.area);
			Assert.Equal(new[] { 0, 3, 0, 2 }, new[] { u.xMin, u.xMax, u.yMin, u.yMax });
			Assert.Equal(1.6, u.cX, 9);
			Assert.Equal(1.1, u.cY, 9);
		}

		[Fact]
		public void MarkupImageKeepsDiagonalNeighboursApart()
		{
			byte[,] bmp =
			{
				{ 0xFF, 0 },
				{ 0, 0xFF }
			};

			Assert.Equal(2, ImageAnalyze.MarkupImage(bmp).Count);
		}
	}
}
