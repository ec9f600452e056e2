namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A manufactured material
    /// </summary>
    public class ManufacturedMaterial : Material
    {
        /// <summary>
        /// Gets or sets the lot number
        /// </summary>
        public string LotNumber { get; set; }
    }
}
