using System;
using System.Linq;

namespace ObveLor.Core.Model
{
    /// <summary>
    /// Extension methods of the model objects
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Copies the set properties of <paramref name="from"/> into <paramref name="to"/>: into those
        /// not set there, or into all of them when <paramref name="overwritePopulated"/> is true
        /// </summary>
        public static TObject CopyObjectData<TObject>(this TObject to, TObject from, bool overwritePopulated = false)
        {
            foreach (var p in typeof(TObject).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                object value = p.GetValue(from), defaultValue = p.PropertyType.IsValueType && Nullable.GetUnderlyingType(p.PropertyType) == null ? Activator.CreateInstance(p.PropertyType) : null;
                if (value == null || value.Equals(defaultValue))
                    continue;
                var current = p.GetValue(to);
                if (overwritePopulated || current == null || current.Equals(defaultValue))
                    p.SetValue(to, value);
            }
            return to;
        }
    }
}
