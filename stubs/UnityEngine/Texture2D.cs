// Stand-in for UnityEngine.Texture2D: a 2D image of a given size; it carries no pixels.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
