namespace NeuronNetworks
{
	/// <summary>
	/// Hamming network: one neuron for each stored sample
	/// </summary>
	internal class NeuronNet
	{
		/// <summary>
		/// Weights of the neurons, a row per sample: +1 for ink, -1 for paper
		/// </summary>
		private int[][] weights;

		/// <summary>
		/// Creates the net from the stored samples
		/// </summary>
		/// <param name="samples">Samples; a sample's number is its neuron's number</param>
		public NeuronNet(NetEnter[] samples)
		{
			weights = new int[samples.Length][];
			for(int i=0; i<samples.Length; i++)
			{
				weights[i] = new int[samples[i].enterValues.Length];
				for(int j=0; j<weights[i].Length; j++)
					weights[i][j] = Bipolar(samples[i].enterValues[j]);
			}
		}

		/// <summary>
		/// Codes an input value as +1 (ink) or -1 (paper)
		/// </summary>
		/// <param name="val">Input value</param>
		/// <returns>+1 or -1</returns>
		private static int Bipolar(double val)
		{
			if (val != 0)
				return 1;
			else
				return -1;
		}

		/// <summary>
		/// Finds the neuron with the greatest output, that is the sample
		/// that agrees with the input in the most pixels
		/// </summary>
		/// <param name="netEnter">Input layer</param>
		/// <returns>Number of the neuron (sample)</returns>
		public int GetExitValue(NetEnter netEnter)
		{
			int res = 0;
			int maxExit = int.MinValue;
			for(int i=0; i<weights.Length; i++)
			{
				int exit = 0;
				for(int j=0; j<weights[i].Length; j++)
					exit += weights[i][j] * Bipolar(netEnter.enterValues[j]);
				if (exit > maxExit)
				{
					maxExit = exit;
					res = i;
				}
			}
			return res;
		}
	}
}
