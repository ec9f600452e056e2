namespace ObveLor.Core.Model
{
    /// <summary>
    /// How far a model object was loaded
    /// </summary>
    public enum LoadState
    {
        /// <summary>
        /// Created here and not loaded from anywhere
        /// </summary>
        New,
        /// <summary>
        /// Known by its key only
        /// </summary>
        None,
        /// <summary>
        /// Loaded without its related objects
        /// </summary>
        Shallow
    }
}
