using System;
using Newtonsoft.Json;
using ObveLor.Core.Model;

namespace ObveLor.Core.Applets.ViewModel.Json
{
    /// <summary>
    /// A view model formatter that writes and reads one model type as JSON
    /// </summary>
    public interface IJsonViewModelTypeFormatter : IViewModelTypeFormatter
    {
        /// <summary>
        /// Writes the properties of <paramref name="o"/>; the caller opens and closes the object
        /// </summary>
        void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context);

        /// <summary>
        /// Reads an object from <paramref name="r"/>, which is on its StartObject or inside it
        /// </summary>
        object Deserialize(JsonReader r, Type asType, JsonSerializationContext context);
    }
}
