namespace FlacBox
{
    internal static class PredictorFactory
    {
        internal static IPredictor CreateFixedPredictor(int order, int[] samples)
        {
            return new FixedPredictor(order, samples);
        }

        /// <summary>
        /// FLAC's fixed predictor of order 0 to 4. It is created over a block's samples; Next(x)
        /// takes the next sample, samples[order] first, then samples[order + 1] and so on, and
        /// returns its residual, reading the samples before it from the array.
        /// </summary>
        class FixedPredictor : IPredictor
        {
            private static readonly int[][] Coefficients = new int[][]
            {
                new int[0],
                new int[] { 1 },
                new int[] { 2, -1 },
                new int[] { 3, -3, 1 },
                new int[] { 4, -6, 4, -1 },
            };

            private readonly int[] coefficients;
            private readonly int[] samples;
            private int position;

            internal FixedPredictor(int order, int[] samples)
            {
                this.coefficients = Coefficients[order];
                this.samples = samples;
                this.position = order;
            }

            public int Next(int x)
            {
                return (int)NextLong(x);
            }

            public long NextLong(int x)
            {
                long prediction = 0;
                for (int i = 0; i < coefficients.Length; i++)
                    prediction += (long)coefficients[i] * samples[position - 1 - i];
                position++;
                return x - prediction;
            }
        }
    }
}
