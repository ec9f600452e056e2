using System.Collections.Generic;
using ObveLor.Core.Model.DataTypes;

namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A person
    /// </summary>
    public class Person : Entity
    {
        /// <summary>
        /// Gets or sets the date of birth precision
        /// </summary>
        public DatePrecision? DateOfBirthPrecision { get; set; }

        /// <summary>
        /// Gets or sets the date of birth in its XML form
        /// </summary>
        public string DateOfBirthXml { get; set; }

        /// <summary>
        /// Gets or sets the language communication
        /// </summary>
        public List<PersonLanguageCommunication> LanguageCommunication { get; set; }
    }
}
