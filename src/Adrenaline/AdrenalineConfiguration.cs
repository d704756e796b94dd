/*
 * Editor-created asset that stores designer switches for adrenaline behaviour and exposes each one
 * as a read-only property. All fields sit in the inspector's Config foldout.
 */
using Rentetor.ValleLia.Abilities;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "AdrenalineConfiguration", menuName = "ValleLia/TacticMap/Adrenaline/AdrenalineConfiguration")]
    public class AdrenalineConfiguration : RentetorScriptableObject
    {
        [FoldoutGroup("Config"), SerializeField] private bool _damageReduction;
        [FoldoutGroup("Config"), SerializeField] private bool _decreaseOndamageReduction;
        [FoldoutGroup("Config"), SerializeField] private bool _decreaseEachTurn;

        /// <summary>
        /// Defaults to 2. The inspector hides this field unless _decreaseEachTurn is ticked, but
        /// the stored value is kept, and DecreaseAmout returns it whatever that flag says.
        /// </summary>
        [FoldoutGroup("Config"), SerializeField, ShowIf(nameof(_decreaseEachTurn))] private int _decreaseAmount = 2;

        [FoldoutGroup("Config"), SerializeField] 
        private bool _surgeGivesDamageReductionForCurrentTurn;
        
        public bool DamageReduction => _damageReduction;
        public bool DecreaseOnDamageReduction => _decreaseOndamageReduction;
        public bool DecreaseEachTurn => _decreaseEachTurn;
        public int DecreaseAmout => _decreaseAmount;

        public bool SurgeGivesDamageReductionForCurrentTurn => _surgeGivesDamageReductionForCurrentTurn;
    }
}
