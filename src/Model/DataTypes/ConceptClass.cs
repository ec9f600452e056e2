namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// A class that groups concepts
    /// </summary>
    public class ConceptClass : NonVersionedEntityData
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
