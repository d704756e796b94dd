/*
 * Picks the material for a character: an enemy-specific entry wins, then a character-sheet entry,
 * and otherwise the default material. A null sheet or enemy simply skips its lookup.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class CharacterMaterialDictionary : RentetorScriptableObject
    {
        [SerializeField] private Material _default;
        [SerializeField] private SerializedDictionary<CharacterSheet, Material> _characterMaterials;
        [SerializeField] private SerializedDictionary<EnemySheet, Material> _enemyMaterials;

        public Material GetMaterial(CharacterSheet sheet, EnemySheet enemy)
        {
            if (enemy.IsNotNull()
                && _enemyMaterials.TryGetValue(enemy, out Material enemyMaterial))
            {
                return enemyMaterial;
            }

            if (sheet.IsNotNull()
                && _characterMaterials.TryGetValue(sheet, out Material sheetMaterial))
            {
                return sheetMaterial;
            }

            return _default;
        }
    }
}
