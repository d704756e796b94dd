namespace Rentetor.Tools.Tutorials
{
    /// <summary>
    /// A check on the game's state that decides whether a tutorial tooltip is shown, or done.
    /// </summary>
    public abstract class TutorialCondition : RentetorScriptableObject
    {
        public bool IsValid() => Compute();

        protected abstract bool Compute();
    }
}
