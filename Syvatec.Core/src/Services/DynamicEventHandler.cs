namespace Syvatec.Core.Services
{
    /// <summary>
    /// Raised to show the form of a function action.
    /// </summary>
    public delegate void DynamicEventHandler(object sender, DynamicArgs e);
}
