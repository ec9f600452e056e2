namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// An act that controls other acts
    /// </summary>
    public class ControlAct : Act
    {
    }
}
