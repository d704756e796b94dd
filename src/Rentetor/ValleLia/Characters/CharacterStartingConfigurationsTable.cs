using UnityEngine;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// The configurations the characters start a campaign with. The tactic map only refers to the asset; nothing of
    /// it is read here.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterStartingConfigurationsTable", menuName = "ValleLia/Characters/CharacterStartingConfigurationsTable")]
    public class CharacterStartingConfigurationsTable : RentetorScriptableObject
    {
    }
}
