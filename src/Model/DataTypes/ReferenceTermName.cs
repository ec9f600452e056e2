using System;
using ObveLor.Core.Model.Interfaces;

namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A display name of a reference term
    /// </summary>
    public class ReferenceTermName : BaseEntityData, ISimpleAssociation
    {
        /// <summary>
        /// Gets or sets the language
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the phonetic algorithm
        /// </summary>
        public PhoneticAlgorithm PhoneticAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the key of the phonetic algorithm
        /// </summary>
        public Guid? PhoneticAlgorithmKey { get; set; }

        /// <summary>
        /// Gets or sets the phonetic code
        /// </summary>
        public string PhoneticCode { get; set; }

        /// <summary>
        /// Gets or sets the key of the source entity
        /// </summary>
        public Guid? SourceEntityKey { get; set; }
    }
}
