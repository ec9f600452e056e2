namespace ObveLor.Core.Model.Security
{
    /// <summary>
    /// An object that security policies apply to
    /// </summary>
    public class SecurityEntity : NonVersionedEntityData
    {
    }
}
