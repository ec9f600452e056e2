using System;

namespace ObveLor.Core.Model.Interfaces
{
    /// <summary>
    /// An object that belongs to a source object
    /// </summary>
    public interface ISimpleAssociation
    {
        /// <summary>
        /// Gets the key of the source object
        /// </summary>
        Guid? SourceEntityKey { get; }
    }
}
