namespace ObveLor.Core.Model.Entities
{
    /// <summary>
    /// A name of an entity
    /// </summary>
    public class EntityName : VersionedAssociation<Entity>
    {
    }
}
