namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A language a person speaks
    /// </summary>
    public class PersonLanguageCommunication : VersionedAssociation<Entity>
    {
        /// <summary>
        /// Gets or sets whether it is preferred
        /// </summary>
        public bool IsPreferred { get; set; }

        /// <summary>
        /// Gets or sets the language code
        /// </summary>
        public string LanguageCode { get; set; }
    }
}
