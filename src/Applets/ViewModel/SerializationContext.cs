using System;
using System.Collections.Generic;
using ObveLor.Core.Applets.ViewModel.Description;

namespace ObveLor.Core.Applets.ViewModel
{
    /// <summary>
    /// The place of one object in a view model being written or read
    /// </summary>
    public class SerializationContext
    {
        // Misses registered during one serialization, shared by every context of that call
        private readonly HashSet<KeyValuePair<string, Guid>> m_missTargets;

        // The view model description that selects the properties, or null for all of them
        private readonly ViewModelDescription m_description;

        // The object this context is for
        private readonly object m_instance;

        /// <summary>
        /// Creates a context for <paramref name="instance"/> within <paramref name="parent"/>
        /// </summary>
        protected SerializationContext(object instance, SerializationContext parent, ViewModelDescription description)
        {
            this.m_instance = instance;
            this.m_description = description;
            this.m_missTargets = parent?.m_missTargets ?? new HashSet<KeyValuePair<string, Guid>>();
        }

        /// <summary>
        /// Gets the property names the description selects for the instance's type, or null when it selects none
        /// </summary>
        private ICollection<string> SelectedProperties
        {
            get { return this.m_instance == null ? null : this.m_description?.GetProperties(this.m_instance.GetType().Name); }
        }

        /// <summary>
        /// True when the property is to be written
        /// </summary>
        public bool ShouldSerialize(string propertyName)
        {
            var selected = this.SelectedProperties;
            return selected == null || selected.Contains(propertyName);
        }

        /// <summary>
        /// True when the absent property of the object with <paramref name="key"/> is to be loaded
        /// </summary>
        public bool ShouldForceLoad(string propertyName, Guid key)
        {
            var selected = this.SelectedProperties;
            return selected != null && selected.Contains(propertyName) &&
                !this.m_missTargets.Contains(new KeyValuePair<string, Guid>(propertyName, key));
        }

        /// <summary>
        /// Records that loading the property of the object with <paramref name="key"/> found nothing
        /// </summary>
        public void RegisterMissTarget(string propertyName, Guid key)
        {
            this.m_missTargets.Add(new KeyValuePair<string, Guid>(propertyName, key));
        }
    }
}
