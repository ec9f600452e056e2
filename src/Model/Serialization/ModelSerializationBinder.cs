using System;
using System.Linq;
using Newtonsoft.Json.Serialization;

namespace ObveLor.Core.Model.Serialization
{
    /// <summary>
    /// Binds the $type names of view model JSON, the short names of the model classes, to their types
    /// </summary>
    public class ModelSerializationBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// Gets the model type named <paramref name="typeName"/>; other names bind as the JSON serializer binds them
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            return typeof(IdentifiedData).Assembly.GetExportedTypes().FirstOrDefault(t => t.Name == typeName && typeof(IdentifiedData).IsAssignableFrom(t))
                ?? base.BindToType(assemblyName, typeName);
        }
    }
}
