namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Something the game's selectable views show and its selectors pick (a unit, a weapon, a status...).
    /// </summary>
    public interface ISelectable
    {
    }
}
