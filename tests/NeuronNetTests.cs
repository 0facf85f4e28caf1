using NeuronNetworks;
using Xunit;

namespace IndexReader.Tests
{
	public class NeuronNetTests
	{
		private static NetEnter Enter(params double[] values)
		{
			NetEnter enter = new NetEnter(values.Length);
			values.CopyTo(enter.enterValues, 0);
			return enter;
		}

		[Fact]
		public void NamesTheStoredSampleNearestToTheInput()
		{
			NeuronNet net = new NeuronNet(new NetEnter[]
			{
				Enter(0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0),
				Enter(0, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF)
			});

			// Each input differs from one sample in two pixels and from the other in six.
			Assert.Equal(1, net.GetExitValue(Enter(0xFF, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0)));
			Assert.Equal(0, net.GetExitValue(Enter(0xFF, 0, 0xFF, 0xFF, 0, 0, 0xFF, 0)));
		}
	}
}
