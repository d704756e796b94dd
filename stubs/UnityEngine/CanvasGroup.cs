// Stand-in for UnityEngine.CanvasGroup: a group of UI elements faded together; it holds its opacity and draws nothing.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;

        /// <summary>The group's opacity, from 0 (transparent) to 1.</summary>
        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }
    }
}
