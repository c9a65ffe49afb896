/*
 * Builds the ParallelExecution that callers use. Only the sequential NoParallel variant exists
 * here, so requesting parallel extensions throws NotSupportedException.
 */
using System;

namespace FlacBox
{
    internal static class ParallelExecutionFactory
    {
        internal static ParallelExecution CreateParallelExecution(bool useParallelExtensions)
        {
            if (useParallelExtensions)
            {
                throw new NotSupportedException("Not supported: recompile library with PARALLEL directive");
            }
            return new NoParallel();
        }

        /// <summary>
        /// <see cref="ParallelExecution"/> implementation for .NET 3.5
        /// </summary>
        class NoParallel : ParallelExecution
        {
            /// <summary>
            /// Runs the tasks in array order on the calling thread, and an exception skips the
            /// remaining tasks.
            /// </summary>
            internal override void Invoke(params Action[] tasks)
            {
                foreach (Action action in tasks)
                    action.Invoke();
            }

            internal override void For(int inclusiveStart, int exclusiveEnd, Action<int> task)
            {
                // Calls task for each i from inclusiveStart to exclusiveEnd - 1, ascending, and
                // does nothing when start >= end.
                for (int i = inclusiveStart; i < exclusiveEnd; i++)
                    task.Invoke(i);
            }
        }
    }
}
