using System;
using ObveLor.Core.Model.Interfaces;

namespace ObveLor.Core.Model
{
    /// <summary>
    /// A model object that belongs to a source object of type <typeparamref name="T"/>
    /// </summary>
    public class Association<T> : IdentifiedData, ISimpleAssociation where T : IdentifiedData
    {
        /// <summary>
        /// Gets or sets the key of the source object
        /// </summary>
        public Guid? SourceEntityKey { get; set; }

        /// <summary>
        /// Gets or sets the source object
        /// </summary>
        public T SourceEntity { get; set; }
    }
}
