/*
 * Solves an n-by-n Toeplitz system by Levinson recursion. t holds the 2n-1 diagonal values, with
 * the main diagonal at t[n-1], and y is the right-hand side. The returned array of length n is the
 * solution.
 */
namespace FlacBox
{
    internal static class LevinsonRecursion
    {
        internal static double[] Solve(int n, double[] t, double[] y)
        {
            double[] alpha = new double[] { 1.0 / t[n - 1] };
            double[] beta = new double[] { 1.0 / t[n - 1] };
            double[] a = new double[n];
            a[0] = y[0] * beta[0];
            // Each pass extends the forward, backward and solution vectors from order k-1 to k.
            // With n = 1 the loop is skipped and the result is y[0]/t[0].
            for (int k = 2; k <= n; k++)
            {
                double eprev = 0.0;
                double ebprev = 0.0;
                double epsilon = 0.0;

                for (int i = 1; i < k; i++)
                {
                    eprev += t[n - 1 + k - i] * alpha[i - 1];
                    ebprev += t[n - 1 - i] * beta[i - 1];
                    epsilon += t[n - 1 + k - i] * a[i - 1];
                }

                double[] nAlpha = new double[k];
                double[] nBeta = new double[k];

                // eprev and ebprev are the errors the old vectors leave in the new row, and C
                // rescales their combination.
                double C = 1.0 / (1.0 - eprev * ebprev);

                nAlpha[0] = C * alpha[0];
                for (int i = 1; i < k - 1; i++)
                    nAlpha[i] = C * alpha[i] - eprev * C * beta[i - 1];
                nAlpha[k - 1] = -eprev * C * beta[k - 2];

                nBeta[0] = -ebprev * C * alpha[0];
                for (int i = 1; i < k - 1; i++)
                    nBeta[i] = C * beta[i - 1] - ebprev * C * alpha[i];
                nBeta[k - 1] = C * beta[k - 2];

                double[] na = new double[k];

                for (int i = 0; i < k - 1; i++)
                    na[i] = a[i] + (y[k - 1] - epsilon) * nBeta[i];
                na[k - 1] = (y[k - 1] - epsilon) * nBeta[k - 1];

                alpha = nAlpha;
                beta = nBeta;
                a = na;
            }
            return a;
        }
    }
}
