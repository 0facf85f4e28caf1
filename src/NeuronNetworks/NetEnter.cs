namespace NeuronNetworks
{
	/// <summary>
	/// Input layer of a neuron net: one value per pixel of the image
	/// </summary>
	internal class NetEnter
	{
		/// <summary>
		/// Input values: 0 for paper, non-zero for ink
		/// </summary>
		public double[] enterValues;

		/// <summary>
		/// Creates the input layer
		/// </summary>
		/// <param name="count">Number of inputs</param>
		public NetEnter(int count)
		{
			enterValues = new double[count];
		}
	}
}
