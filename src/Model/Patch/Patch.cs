using System.Collections.Generic;

namespace ObveLor.Core.Model.Patch
{
    /// <summary>
    /// A set of changes to one model object
    /// </summary>
    public class Patch : BaseEntityData
    {
        /// <summary>
        /// Gets or sets the applies to
        /// </summary>
        public PatchTarget AppliesTo { get; set; }

        /// <summary>
        /// Gets or sets the operation
        /// </summary>
        public List<PatchOperation> Operation { get; set; }

        /// <summary>
        /// Gets or sets the version
        /// </summary>
        public string Version { get; set; }
    }
}
