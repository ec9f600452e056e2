namespace ObveLor.Core.Model.Patch
{
    /// <summary>
    /// The object a patch applies to
    /// </summary>
    public class PatchTarget
    {
    }
}
