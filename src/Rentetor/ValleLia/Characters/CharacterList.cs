using UnityEngine;
using Values;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// Asset holding a shared list of character sheets (the player characters, the hidden ones, ...).
    /// </summary>
    [CreateAssetMenu(fileName = "Character.list.asset", menuName = "ValleLia/Characters/CharacterList")]
    public class CharacterList : ListValue<CharacterSheet>
    {
    }
}
