/*
 * Describes candidate encodings for one FLAC subframe. Each one carries its subframe kind, an
 * estimated encoded size and a type code, and writes its payload through a bit writer. The
 * verbatim method writes every sample raw. The fixed-predictor method writes its first Order
 * samples as warm-up values and builds a predictor of that order from the samples.
 */
namespace FlacBox
{
	public abstract class FlacMethod
	{
		private readonly SubframeType subframeType;
		private readonly int estimatedSize;

		public SubframeType SubframeType
		{
			get { return subframeType; }
		}

		public int EstimatedSize
		{
			get { return estimatedSize; }
		}

		internal abstract int SubframeTypeCode
		{
			get;
		}

		protected FlacMethod(SubframeType subframeType, int estimatedSize)
		{
			this.subframeType = subframeType;
			this.estimatedSize = estimatedSize;
		}

		internal abstract void WriteData(FlacBitStreamWriter writer, int bitsPerSample, int[] data);
	}

	public sealed class FlacVerbatimMethod : FlacMethod
	{
		/// <summary>
		/// The estimate is the raw sample bits, for example 16 bits × 4096 samples = 65536.
		/// </summary>
		public FlacVerbatimMethod(int bitsPerSample, int samplesCount)
			: base(SubframeType.SubframeVerbatim, bitsPerSample * samplesCount)
		{
		}

		internal override int SubframeTypeCode
		{
			get { return 1; }
		}

		internal override void WriteData(FlacBitStreamWriter writer, int bitsPerSample, int[] data)
		{
			for (int i = 0; i < data.Length; i++)
				writer.WriteSigned(data[i], bitsPerSample);
		}
	}

	public sealed class FlacFixedMethod : FlacMethodFirBased
	{
		public FlacFixedMethod(int bitsPerSample, int order, FlacResidualCoefficeints residual)
			: base(SubframeType.SubframeFixed, bitsPerSample * order + residual.EstimatedSize, order, residual)
		{
		}

		internal override int SubframeTypeCode
		{
			// The type code is 8 plus the order, so order 2 gives code 10.
			get { return 8 + Order; }
		}

		internal override void WriteHeaderData(FlacBitStreamWriter writer, int bitsPerSample, int[] data)
		{
			for (int i = 0; i < Order; i++)
				writer.WriteSigned(data[i], bitsPerSample);
		}

		internal override IPredictor CreatePredictor(int[] samples)
		{
			return PredictorFactory.CreateFixedPredictor(Order, samples);
		}
	}
}
