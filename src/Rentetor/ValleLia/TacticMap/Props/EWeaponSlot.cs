namespace Rentetor.ValleLia.TacticMap.Props
{
    /// <summary>
    /// Indexes of the weapons a destructible's dummy unit holds: its own weapon comes first when
    /// it has one, then the fall weapon. So the fall weapon sits at WeaponAOEDestructible when the
    /// destructible has an area weapon, and at WeaponDestructible otherwise.
    /// </summary>
    public static class EWeaponSlot
    {
        public const int WeaponDestructible = 0;
        public const int WeaponAOEDestructible = 1;
    }
}
