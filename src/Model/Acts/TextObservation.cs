namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// An observation of a text
    /// </summary>
    public class TextObservation : Observation
    {
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public string Value { get; set; }
    }
}
