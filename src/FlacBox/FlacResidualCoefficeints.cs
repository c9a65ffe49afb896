namespace FlacBox
{
    /// <summary>
    /// The Rice coding chosen for a residual: the partition order and one 4-bit parameter per
    /// partition, the pair that gives the fewest bits.
    /// </summary>
    public sealed class FlacResidualCoefficeints
    {
        private readonly int partitionOrder;
        private readonly int[] parameters;
        private readonly int estimatedSize;

        /// <summary>
        /// The residual starts after the predictor's warm-up samples, so the block holds
        /// residual.Length + predictorOrder samples and the first partition is that much shorter.
        /// </summary>
        internal FlacResidualCoefficeints(int[] residual, int predictorOrder)
        {
            int blockSize = residual.Length + predictorOrder;
            long best = long.MaxValue;
            // Partitions must split the block evenly and each must be longer than the order.
            for (int order = 0; order <= 8 && (blockSize & ((1 << order) - 1)) == 0 && (blockSize >> order) > predictorOrder; order++)
            {
                int[] orderParameters = new int[1 << order];
                long size = 6; // coding method and partition order
                int start = 0;
                for (int p = 0; p < orderParameters.Length; p++)
                {
                    int end = (p + 1) * (blockSize >> order) - predictorOrder;
                    long partitionSize = long.MaxValue;
                    for (int k = 0; k < 15; k++)
                    {
                        long bits = 4 + (long)(end - start) * (k + 1);
                        for (int i = start; i < end; i++)
                            bits += (uint)((residual[i] << 1) ^ (residual[i] >> 31)) >> k;
                        if (bits < partitionSize)
                        {
                            partitionSize = bits;
                            orderParameters[p] = k;
                        }
                    }
                    size += partitionSize;
                    start = end;
                }
                if (size < best)
                {
                    best = size;
                    partitionOrder = order;
                    parameters = orderParameters;
                }
            }
            estimatedSize = (int)best;
        }

        internal int PartitionOrder
        {
            get { return partitionOrder; }
        }

        internal int[] Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Bits of the whole residual section, partition headers included.
        /// </summary>
        internal int EstimatedSize
        {
            get { return estimatedSize; }
        }
    }
}
