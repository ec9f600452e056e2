using System;

namespace ObveLor.Core.Applets.ViewModel
{
    /// <summary>
    /// A formatter that turns one model type into a view model and back, whatever the wire format
    /// </summary>
    public interface IViewModelTypeFormatter
    {
        /// <summary>
        /// Gets the model type this formatter handles
        /// </summary>
        Type HandlesType { get; }

        /// <summary>
        /// Gets the simple (single value) form of <paramref name="o"/>, or null when it has none
        /// </summary>
        object GetSimpleValue(object o);

        /// <summary>
        /// Creates an instance of the handled type from the simple value <paramref name="o"/>
        /// </summary>
        object FromSimpleValue(object o);
    }
}
