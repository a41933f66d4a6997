namespace Syvatec.Core.Filters.Evaluation
{
    /// <summary>
    /// The smallest operand, by the same rules as _Max.
    /// </summary>
    internal class _Min : _Max
    {
        protected override int Direction => -1;
    }
}
