namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// An algorithm that gives the phonetic code of a name
    /// </summary>
    public class PhoneticAlgorithm : NonVersionedEntityData
    {
        /// <summary>
        /// Gets or sets the handler
        /// </summary>
        public string Handler { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }
    }
}
