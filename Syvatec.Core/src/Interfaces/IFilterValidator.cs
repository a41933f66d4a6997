namespace Syvatec.Core.Interfaces
{
    /// <summary>
    /// Marks a validator whose condition is a filter over the view model, so its dependencies must
    /// be registered with the controller.
    /// </summary>
    public interface IFilterValidator
    {
    }
}
