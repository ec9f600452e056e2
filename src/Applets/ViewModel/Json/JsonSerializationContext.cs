namespace ObveLor.Core.Applets.ViewModel.Json
{
    /// <summary>
    /// A serialization context of the JSON view model serializer
    /// </summary>
    public class JsonSerializationContext : SerializationContext
    {
        /// <summary>
        /// Creates a new JSON serialization context
        /// </summary>
        public JsonSerializationContext(string propertyName, JsonViewModelSerializer jsonContext, object instance, SerializationContext parent)
            : base(propertyName, instance, parent, jsonContext.ViewModel)
        {
            this.JsonContext = jsonContext;
        }

        /// <summary>
        /// Gets the serializer this context belongs to
        /// </summary>
        public JsonViewModelSerializer JsonContext { get; }
    }
}
