using System.Collections;
using ImageProcessing;
using Xunit;

namespace IndexReader.Tests
{
	public class ImageAnalyzeTests
	{
		/// <summary>
		/// Binary image from rows of text: '#' ink 0xFF, anything else paper
		/// </summary>
		private static byte[,] Image(params string[] rows)
		{
			byte[,] bmp = new byte[rows.Length, rows[0].Length];
			for(int i=0; i<rows.Length; i++)
				for(int j=0; j<rows[i].Length; j++)
					if (rows[i][j] == '#')
						bmp[i,j] = 0xFF;
			return bmp;
		}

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

		[Theory]
		// A U inside a U: both runs of the last row join the same two objects.
		[InlineData(28, "#########", "#.......#", "#..###..#", "#..#.#..#", "####.####")]
		// The middle object, begun a row later, meets one root on its left and another on its right.
		[InlineData(13, "#.....#", "#.###.#", "###.###")]
		// The middle object takes the one on its left, then goes to the root on its right with it.
		[InlineData(15, "......#", "..###.#", "#.#.#.#", "###.###")]
		public void MarkupImageMergesEachObjectExactlyOnce(int area, params string[] rows)
		{
			ArrayList objects = ImageAnalyze.MarkupImage(Image(rows));

			Assert.Equal(area, Assert.IsType<ImageAnalyze.ImageObject>(Assert.Single(objects)).area);
		}

		[Fact]
		public void MarkupImageMergesEveryPairThatMeetsInARow()
		{
			// Two pairs meet in row 1; the right pair goes on below only under its second object.
			ArrayList objects = ImageAnalyze.MarkupImage(Image(
				"#.#.#.###",
				"###.###.#",
				"........#",
				"........#"));

			Assert.Equal(new[] { 5, 10 }, new[] { ((ImageAnalyze.ImageObject)objects[0]).area, ((ImageAnalyze.ImageObject)objects[1]).area });
		}
	}
}
