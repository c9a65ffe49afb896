namespace FlacBox
{
    /// <summary>
    /// Represents a range (possible closed), between two values .
    /// </summary>
    public struct IntRange
    {
        /// <summary>
        /// The constructors store the values as given; nothing enforces MinValue &lt;= MaxValue.
        /// </summary>
        public int MinValue;
        public int MaxValue;

        /// <summary>
        /// Creates a closed range containing only one value.
        /// </summary>
        public IntRange(int singleValue)
        {
            this.MinValue = this.MaxValue = singleValue;
        }

        /// <summary>
        /// Creates a range using any two values.
        /// </summary>
        public IntRange(int minValue, int maxValue)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
        }
    }
}
