using UnityEngine;

namespace Assets.Tools.GUI.Bar
{
    /// <summary>
    /// A bar filled to where Value stands between Min and Max: its fill rect spans, from the left, that fraction of the
    /// bar (clamped to empty and full).
    /// </summary>
    [AddComponentMenu("Rentetor/GUI/UIBar")]
    public class UIBar : MonoBehaviour
    {
        [SerializeField] private RectTransform _fill;
        [SerializeField] private float _min;
        [SerializeField] private float _max = 1f;
        [SerializeField] private float _value = 1f;

        public float Min
        {
            get => _min;
            set
            {
                _min = value;
                UpdateFill();
            }
        }

        public float Max
        {
            get => _max;
            set
            {
                _max = value;
                UpdateFill();
            }
        }

        public float Value
        {
            get => _value;
            set
            {
                _value = value;
                UpdateFill();
            }
        }

        private void UpdateFill()
        {
            var ratio = _max > _min ? Mathf.Clamp01((_value - _min) / (_max - _min)) : 0f;
            _fill.anchorMax = new Vector2(ratio, _fill.anchorMax.y);
        }
    }
}
