using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Puts the sprite into an image; the image is hidden while there is no sprite.
    /// </summary>
    [AddComponentMenu("Rentetor/ValueTarget/SpriteTarget")]
    public class SpriteTarget : ValueTarget<Sprite>
    {
        [SerializeField] private Image _image;

        protected override void UpdateTarget(Sprite value)
        {
            if (_image != null)
            {
                _image.sprite = value;
                _image.enabled = value != null;
            }
        }
    }
}
