namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// Which objective a reward goes with: the main one (Default) or the secondary one.
    /// </summary>
    public enum EMissionRewardCategory
    {
        Default = 0,
        Secondary = 1,
    }
}
