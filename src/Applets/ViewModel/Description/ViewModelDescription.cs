using System;
using System.Collections.Generic;

namespace ObveLor.Core.Applets.ViewModel.Description
{
    /// <summary>
    /// Names, for a model type, the properties a view model holds
    /// </summary>
    public class ViewModelDescription
    {
        // Property names by $type name
        private readonly Dictionary<string, HashSet<string>> m_properties = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Selects <paramref name="propertyNames"/> for the type whose $type is <paramref name="typeName"/>
        /// </summary>
        public ViewModelDescription Add(string typeName, params string[] propertyNames)
        {
            this.m_properties[typeName] = new HashSet<string>(propertyNames);
            return this;
        }

        /// <summary>
        /// Gets the property names selected for <paramref name="typeName"/>, or null when none are
        /// </summary>
        internal ICollection<string> GetProperties(string typeName)
        {
            HashSet<string> retVal;
            return this.m_properties.TryGetValue(typeName, out retVal) ? retVal : null;
        }
    }
}
