namespace ObveLor.Core.Model.Patch
{
    /// <summary>
    /// One change of a patch
    /// </summary>
    public class PatchOperation
    {
    }
}
