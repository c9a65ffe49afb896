/*
 * Writes a predicted subframe's body. The subclass first writes its own fields. Then comes the
 * residual section: coding method 0, the partition order, and for each partition a 4-bit Rice
 * parameter followed by the Rice codes of its residuals. The predictor is fed samples from
 * data[order] on, in order, so the FlacResidualCoefficeints must be built for this order and block
 * length.
 */
namespace FlacBox
{
    /// <summary>
    /// A method that predicts each sample from the ones before it and stores warm-up data and
    /// the Rice-coded residual.
    /// </summary>
    public abstract class FlacMethodFirBased : FlacMethod
    {
        private readonly int order;
        private readonly FlacResidualCoefficeints residual;

        protected FlacMethodFirBased(SubframeType subframeType, int estimatedSize, int order, FlacResidualCoefficeints residual)
            : base(subframeType, estimatedSize)
        {
            this.order = order;
            this.residual = residual;
        }

        public int Order
        {
            get { return order; }
        }

        internal abstract void WriteHeaderData(FlacBitStreamWriter writer, int bitsPerSample, int[] data);

        internal abstract IPredictor CreatePredictor(int[] samples);

        internal override void WriteData(FlacBitStreamWriter writer, int bitsPerSample, int[] data)
        {
            WriteHeaderData(writer, bitsPerSample, data);
            IPredictor predictor = CreatePredictor(data);
            // Coding method 0: 4-bit Rice parameters.
            writer.WriteUnsigned(0, 2);
            writer.WriteUnsigned(residual.PartitionOrder, 4);
            int partitionSize = data.Length >> residual.PartitionOrder;
            // Example: 4096 samples at partition order 2 give partitions of 1024, and with order 2
            // the first partition codes only samples 2 to 1023.
            int i = order;
            for (int p = 0; p < residual.Parameters.Length; p++)
            {
                writer.WriteUnsigned(residual.Parameters[p], 4);
                for (; i < (p + 1) * partitionSize; i++)
                    writer.WriteRice(predictor.Next(data[i]), residual.Parameters[p]);
            }
        }
    }
}
