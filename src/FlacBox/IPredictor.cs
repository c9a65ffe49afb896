/*
 * Contract taking one int per call and returning an int or a long.
 */
namespace FlacBox
{
    internal interface IPredictor
    {
        int Next(int x);

        long NextLong(int x);
    }
}
