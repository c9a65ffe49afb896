using System;

namespace FlacBox
{
    /// <summary>
    /// This class allows to execute operation in parallel depending by the conditional compilation 
    /// directive <code>PARALLEL</code> in a consistent way for both .NET frameworks.
    /// </summary>
    internal abstract class ParallelExecution
    {
        /// <summary>
        /// Executes a variable number of tasks in parallel.
        /// </summary>
        internal abstract void Invoke(params Action[] tasks);

        /// <summary>
        /// Executes a task for each value in a range.
        /// </summary>
        /// <param name="inclusiveStart">The lower bound of the range.</param>
        /// <param name="exclusiveEnd">The upper bound of the range.</param>
        /// <param name="task">The task to execute for each value in the range (in parallel).</param>
        internal abstract void For(int inclusiveStart, int exclusiveEnd, Action<int> task);
    }
}
