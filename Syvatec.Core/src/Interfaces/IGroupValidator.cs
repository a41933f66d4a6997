namespace Syvatec.Core.Interfaces
{
    /// <summary>
    /// Marks a validator that checks a whole group (a list or a panel) rather than one field; the
    /// controller still runs these when only groups are validated.
    /// </summary>
    public interface IGroupValidator : IValidator
    {
    }
}
