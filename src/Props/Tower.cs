/*
 * Hides an enemy inside a tower prop until it is revealed, either by an animated reveal built from
 * the prop's current sprite or instantly. While active, the tower listens to the tilemap's shadow
 * component. On each shadow update, it copies the tilemap's float id into the enemy view's depth.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Rendering;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap.Props {
    public class Tower : PropModule, IShadowListener {
        public EnemySheet EnemySheet { get; private set; }
        public CharacterInstance Instance { get; private set; }
        public bool Revealed;

        public Tower(EnemySheet enemySheet) {
            EnemySheet = enemySheet;
        }

        protected override void SetUp() {
            Register(true);
        }

        protected override void OnDeactivate() {
            Register(false);
        }
        public void SetCharacterInstance(CharacterInstance instance) {
            Instance = instance;
        }

        /// <summary>
        /// Requires SetCharacterInstance first, since the instance view is used directly. The
        /// tilemap renderer is turned off after the sprite is captured, so the view's reveal
        /// animation takes its place; the enemy then gets a new turn before being marked revealed.
        /// </summary>
        public IEnumerator Reveal() {
            SetUpMaterial();
            Sprite sprite = _prop.GetSprite();
            _prop.Tilemap.GetComponent<TilemapRenderer>().SafeSetEnabled(false);
            yield return Instance.View.Reveal(sprite, "upward", "opening");
            yield return Instance.NewTurn();
            Revealed = true;
        }

        public void InstantReveal() {
            SetUpMaterial();
            _prop.ClearVisual();
            Revealed = true;
        }
        
        public void UpdateShadow() {
            SetUpMaterial();
        }

        public override string ToString() {
            return "Tower";
        }

        /// <summary>
        /// Toggles this tower's subscription on the tilemap shadow, if the tilemap has one.
        /// </summary>
        private void Register(bool toggle) {
            if (TryGetShadow(out OrthographicTilemapShadow shadow)) {
                shadow.Listen(this, toggle);
            }
        }

        private void SetUpMaterial() {
            // Skips when the instance, its view or its depth is missing; a tilemap without a
            // shadow component gives an id of -1.
            if (Instance.IsNull() || Instance.View.IsNull() || Instance.View.Depth.IsNull()) {
                return;
            }
            CharacterDepth depth = Instance.View.Depth;
            float id = TowerTilemapId();
            depth.SetTilemapId(id);
        }

        private float TowerTilemapId() {
            OrthographicTilemapShadow shadow;
            if (Prop != null && Prop.Tilemap.IsNotNull() && Prop.Tilemap.TryGetComponent(out shadow)) {
                return shadow.TilemapFloatId;
            }

            return -1;
        }
        
        private bool TryGetShadow(out OrthographicTilemapShadow shadow) {
            if (Prop != null && Prop.Tilemap.IsNotNull() && Prop.Tilemap.TryGetComponent(out shadow)) {
                return true;
            }

            shadow = null;
            return false;
        }
    }
}
