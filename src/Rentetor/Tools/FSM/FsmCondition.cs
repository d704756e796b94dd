namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// A check an activator makes before it lets the flow leave the current state: every
    /// condition of the activator must be valid.
    /// </summary>
    public abstract class FsmCondition : RentetorScriptableObject
    {
        public abstract bool IsValid();
    }
}
