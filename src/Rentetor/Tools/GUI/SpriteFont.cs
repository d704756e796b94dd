using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// A font drawn with sprites: the sprite of a character is the one at the character's position in Characters.
    /// </summary>
    [CreateAssetMenu(fileName = "SpriteFont", menuName = "Rentetor/GUI/SpriteFont")]
    public class SpriteFont : RentetorScriptableObject
    {
        [SerializeField] private string _characters = "0123456789";
        [SerializeField] private List<Sprite> _sprites = new List<Sprite>();

        /// <summary>The character's sprite; null for a character the font lacks.</summary>
        public Sprite GetSprite(char character)
        {
            var index = _characters.IndexOf(character);
            return index >= 0 && index < _sprites.Count ? _sprites[index] : null;
        }
    }
}
