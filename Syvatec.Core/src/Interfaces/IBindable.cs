namespace Syvatec.Core.Interfaces
{
    /// <summary>
    /// A native control that takes values pushed from the view model; SetBind tells it which view
    /// model entry feeds a property.
    /// </summary>
    public interface IBindable
    {
        /// <summary>
        /// force pushes the value even when the control already shows it.
        /// </summary>
        void DirectBind(EBindingProperties property, object value, bool force = false);
        void SetBind(EBindingProperties property, string bind);
    }
}
