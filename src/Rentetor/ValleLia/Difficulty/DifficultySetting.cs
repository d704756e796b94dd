using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
    /// <summary>
    /// A difficulty the player can play at; the difficulty tables hold settings per difficulty.
    /// </summary>
    [CreateAssetMenu(fileName = "DifficultySetting", menuName = "ValleLia/Difficulty/DifficultySetting")]
    public class DifficultySetting : RentetorScriptableObject
    {
    }
}
