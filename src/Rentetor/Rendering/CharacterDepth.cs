using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Rendering
{
    /// <summary>
    /// Gives a character's renderers the values their depth material sorts, outlines and tints
    /// them with: the depth position (x, y, elevation, flip), the facing, the tilemap whose shading it
    /// takes (-1 for none), the outline colour, and the state flags (moving, half transparent,
    /// target, synchronisation preview, forced outline). The position follows the object each
    /// frame unless UpdatePosition fixed it; disabled, it stops following.
    /// </summary>
    [AddComponentMenu("Rentetor/Rendering/CharacterDepth")]
    public class CharacterDepth : MonoBehaviour
    {
        private const string PositionProperty = "_DepthPosition";
        private const string DirectionProperty = "_DepthDirection";
        private const string TilemapIdProperty = "_DepthTilemapId";
        private const string OutlineColorProperty = "_OutlineColor";
        private const string ForceOutlineProperty = "_ForceOutline";
        private const string MovingProperty = "_IsMoving";
        private const string AlphadProperty = "_Alphad";
        private const string TargetProperty = "_IsTarget";
        private const string SyncPreviewProperty = "_SyncPreview";

        [SerializeField] private List<SpriteRenderer> _renderers = new List<SpriteRenderer>();

        private Vector4 _position;
        private bool _fixedPosition;
        private int _direction;
        private float _tilemapId = -1f;
        private Color _outlineColor = Color.clear;
        private bool _forceOutline;
        private bool _moving;
        private bool _alphad;
        private bool _target;
        private bool _syncPreview;

        /// <summary>
        /// The animation the character shows (prefix and name), as UpdateAnimation last gave it.
        /// </summary>
        public string Animation { get; private set; }

        /// <summary>
        /// Takes the sprite renderers of the object and its children when none were set, and gives
        /// them the material.
        /// </summary>
        public void Initialize(Material sharedMaterial)
        {
            if (_renderers.Count == 0)
            {
                GetComponentsInChildren(true, _renderers);
            }
            SetCharacterMaterial(sharedMaterial);
        }

        public void SetCharacterMaterial(Material sharedMaterial)
        {
            foreach (SpriteRenderer spriteRenderer in _renderers)
            {
                if (spriteRenderer != null)
                {
                    spriteRenderer.sharedMaterial = sharedMaterial;
                }
            }
            Apply();
        }

        public void SetOutlineColor(Color color)
        {
            _outlineColor = color;
            Apply();
        }

        /// <summary>
        /// Shows the outline even where the character is not hidden.
        /// </summary>
        public void ForceOutline(bool toggle)
        {
            _forceOutline = toggle;
            Apply();
        }

        public void SetIsMoving(bool moving)
        {
            _moving = moving;
            Apply();
        }

        public void SetAlphad(bool alphad)
        {
            _alphad = alphad;
            Apply();
        }

        /// <summary>
        /// Marks the character as a target of the objectives.
        /// </summary>
        public void SetTarget(bool target)
        {
            _target = target;
            Apply();
        }

        public void SetSyncPreview(bool toggle)
        {
            _syncPreview = toggle;
            Apply();
        }

        /// <summary>
        /// The facing, as the value of its direction enum.
        /// </summary>
        public void SetDirection(int direction)
        {
            _direction = direction;
            Apply();
        }

        public void SetTilemapId(float id)
        {
            _tilemapId = id;
            Apply();
        }

        public void UpdateAnimation(string prefix, string anim)
        {
            Animation = prefix + anim;
        }

        /// <summary>
        /// Fixes the depth position to a ground position, an elevation and whether the sprite is
        /// flipped (w: 1 when flipped); the object's moves no longer change it.
        /// </summary>
        public void UpdatePosition(Vector3 position, float elevation, bool flip = false)
        {
            _fixedPosition = true;
            _position = new Vector4(position.x, position.y, elevation, flip ? 1f : 0f);
            Apply();
        }

        private void LateUpdate()
        {
            if (_fixedPosition)
            {
                return;
            }
            Vector3 position = transform.position;
            if (position.x == _position.x && position.y == _position.y)
            {
                return;
            }
            _position = new Vector4(position.x, position.y, _position.z, _position.w);
            Apply();
        }

        private void Apply()
        {
            foreach (SpriteRenderer spriteRenderer in _renderers)
            {
                if (spriteRenderer == null || spriteRenderer.sharedMaterial == null)
                {
                    continue;
                }
                Material material = spriteRenderer.material;
                material.SetVector(PositionProperty, _position);
                material.SetFloat(DirectionProperty, _direction);
                material.SetFloat(TilemapIdProperty, _tilemapId);
                material.SetVector(OutlineColorProperty, _outlineColor);
                material.SetFloat(ForceOutlineProperty, _forceOutline ? 1f : 0f);
                material.SetFloat(MovingProperty, _moving ? 1f : 0f);
                material.SetFloat(AlphadProperty, _alphad ? 1f : 0f);
                material.SetFloat(TargetProperty, _target ? 1f : 0f);
                material.SetFloat(SyncPreviewProperty, _syncPreview ? 1f : 0f);
            }
        }
    }
}
