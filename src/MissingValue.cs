/*
 * The private constructor makes Value the only instance of this sentinel.
 */
namespace OverStore
{
    public sealed class MissingValue
    {
        MissingValue()
        {
        }

        public static readonly MissingValue Value = new MissingValue();
    }
}
