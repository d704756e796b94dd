using System.Collections.Generic;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A part of a boss's body (a turret, an arm...): the anim player it drives (by prefix), the weapons it carries,
    /// the cells it covers when it has its own pattern, and its own health when it can be destroyed apart from the
    /// boss.
    /// </summary>
    [CreateAssetMenu(fileName = "BossModuleSheet", menuName = "ValleLia/LevelBuilding/BossModuleSheet")]
    public class BossModuleSheet : RentetorScriptableObject
    {
        [SerializeField] private string _animationPrefix;
        [SerializeField] private bool _destructible;
        [SerializeField] private int _hp;
        [SerializeField] private List<WeaponSheet> _weapons = new List<WeaponSheet>();
        [SerializeField] private AoEPatron _patron;
        [SerializeField] private AoEPatron _alternativePatron;

        public string AnimationPrefix => _animationPrefix;

        public bool Destructible => _destructible;

        public int HP => _hp;

        public List<WeaponSheet> Weapons => _weapons;

        /// <summary>
        /// The module's own cells (the alternative ones when asked and set); null when it uses the boss's.
        /// </summary>
        public AoEPatron GetPatron(bool alternative) => alternative && _alternativePatron != null ? _alternativePatron : _patron;
    }
}
