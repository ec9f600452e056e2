namespace ObveLor.Core.Applets.ViewModel.Json
{
    /// <summary>
    /// A serialization context of the JSON view model serializer
    /// </summary>
    public class JsonSerializationContext : SerializationContext
    {
        /// <summary>
        /// Creates a JSON serialization context for <paramref name="instance"/> within <paramref name="parent"/>
        /// </summary>
        /// <param name="propertyName">The property that holds the instance</param>
        public JsonSerializationContext(string propertyName, JsonViewModelSerializer jsonContext, object instance, SerializationContext parent)
            : base(instance, parent, jsonContext.ViewModel)
        {
            this.JsonContext = jsonContext;
        }

        /// <summary>
        /// Gets the serializer this context belongs to
        /// </summary>
        public JsonViewModelSerializer JsonContext { get; }
    }
}
