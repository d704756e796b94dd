namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// An activator with no trigger of its own: other components request the next state through
    /// it, when its conditions allow.
    /// </summary>
    public class PublicStateActivator : StateActivator
    {
    }
}
