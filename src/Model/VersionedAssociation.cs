namespace ObveLor.Core.Model
{
    /// <summary>
    /// An association that holds for a range of the source object's versions
    /// </summary>
    public class VersionedAssociation<T> : Association<T> where T : IdentifiedData
    {
        /// <summary>
        /// Gets or sets the sequence of the first version the association holds for
        /// </summary>
        public decimal? EffectiveVersionSequenceId { get; set; }

        /// <summary>
        /// Gets or sets the sequence of the version that ended the association
        /// </summary>
        public decimal? ObsoleteVersionSequenceId { get; set; }
    }
}
