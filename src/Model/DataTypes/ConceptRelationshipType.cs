namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A kind of relationship between concepts
    /// </summary>
    public class ConceptRelationshipType : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the mnemonic
        /// </summary>
        public string Mnemonic { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }
    }
}
