using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor
{
    /// <summary>
    /// Setters of interface graphics (images, texts); the Safe* calls ignore a missing (null or destroyed) graphic.
    /// </summary>
    public static class GraphicExtensions
    {
        public static void SetAlpha(this Graphic graphic, float alpha) => graphic.color = graphic.color.SetAlpha(alpha);

        public static void SafeSetAlpha(this Graphic graphic, float alpha)
        {
            if (graphic != null)
            {
                graphic.SetAlpha(alpha);
            }
        }

        public static void SafeSetColor(this Graphic graphic, Color color)
        {
            if (graphic != null)
            {
                graphic.color = color;
            }
        }

        public static void SafeSetSprite(this Image image, Sprite sprite)
        {
            if (image != null)
            {
                image.sprite = sprite;
            }
        }

        /// <summary>Shows the sprite on the image, or hides the image when there is no sprite.</summary>
        public static void SafeSetSpriteOrClear(this Image image, Sprite sprite)
        {
            if (image != null)
            {
                image.sprite = sprite;
                image.enabled = sprite != null;
            }
        }

        public static void SafeSetText(this TMP_Text text, string value)
        {
            if (text != null)
            {
                text.text = value;
            }
        }
    }
}
