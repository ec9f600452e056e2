namespace ObveLor.Core.Model.DataTypes
{
    /// <summary>
    /// How precisely a date is known
    /// </summary>
    public enum DatePrecision
    {
        /// <summary>
        /// The year is known
        /// </summary>
        Year,
        /// <summary>
        /// The year and month are known
        /// </summary>
        Month,
        /// <summary>
        /// The whole date is known
        /// </summary>
        Day
    }
}
