/*
 * Animates a pooled projectile from an attacker to a target. Fire runs SetUp, which places the
 * object, loads its sprites through Addressables and starts a looping animation. It then runs
 * GoToTarget, which moves the projectile a speed-scaled step each frame and spawns trail effects
 * at fixed distance intervals, and finally clears the shown sprite. Load handles are released at
 * the start of the next SetUp or on destroy, while ResetElement only stops the animation and
 * empties the sprite list.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    public class ProjectileInstance : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// Handles from the last SetUp, kept so each load can be released through
        /// Addressables.Release.
        /// </summary>
        private readonly List<AsyncOperationHandle<Sprite>> _spriteLoadOperations = new List<AsyncOperationHandle<Sprite>>();
        
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private CharacterAnimPlayer _animPlayer;

        private OrientedMsAnimation _anim;
        /// <summary>
        /// Created on first use and reused across shots; SetUp appends sprites to it and only
        /// ResetElement removes them.
        /// </summary>
        private OrientedMsAnimation Anim => _anim ??= new OrientedMsAnimation();

        internal IEnumerator Fire(PoolableProjectileConfig config, Vector3 origin, Vector3 target, EDirection direction)
        {
            yield return SetUp(config, origin);
            yield return GoToTarget(config, origin, target, direction);
            _renderer.sprite = null;
        }

        #region MonoBehaviour
        private void OnDestroy()
        {
            ReleaseSprites();
        }
        #endregion

        private void ReleaseSprites()
        {
            foreach (AsyncOperationHandle<Sprite> operation in _spriteLoadOperations)
            {
                Addressables.Release(operation);
            }
            _spriteLoadOperations.Clear();
        }
        
        private IEnumerator SetUp(PoolableProjectileConfig config, Vector3 origin)
        {
            transform.position = origin + config.offsetFromAttacker;
            // Releases the previous shot's handles before loading new ones, so a reused pooled
            // instance does not hold them twice.
            ReleaseSprites();
            
            #region AnimSetUp
            foreach (AssetReferenceAtlasedSprite sprite in config.spritesRef)
            {
                AsyncOperationHandle<Sprite> loadOp = Addressables.LoadAssetAsync<Sprite>(sprite.RuntimeKey);
                yield return loadOp;
                _spriteLoadOperations.Add(loadOp);
                Anim.Sprites.Add(loadOp.Result);   
            }
            
            _animPlayer.InitTick();
            _animPlayer.Loop(Anim, config.flipX);
            #endregion
        }

        private IEnumerator GoToTarget(PoolableProjectileConfig sheet, Vector3 origin, Vector3 target, EDirection direction)
        {
            target += sheet.offsetFromTarget;
            // Without a trajectory curve the heading runs from the passed origin to the offset
            // target; with one it runs from the offset start position. In both cases origin then
            // becomes the actual start position, and distance is measured from there.
            Vector3 dir = sheet.trajectoryCurve == null ? (target - origin).normalized : (target - transform.position).normalized;
            origin = transform.position;
            float distance = Vector3.Distance(target, origin);
            AnimationCurve rotationCurve = sheet.rotationCurve;

            bool normalizeRotation = sheet.normalizeRotation;
            float traveled = 0f;
            float timer = 0f;
            int currentStep = 0;

            #region PlayFx
            // A zero distance skips the loop entirely, so nothing moves or rotates and no trail
            // plays.
            while (traveled < distance)
            {
                // Taken before this frame's step is added, so Move places the projectile at the
                // distance reached on earlier frames.
                float lerp = traveled / distance;
                traveled += Move(sheet, origin, dir, timer, lerp, traveled);
                if (CheckNewStep(traveled, sheet, currentStep, out currentStep))
                {
                    // Puts the effect exactly trailFxStep * currentStep units along the path: step
                    // 2, index 3 and distance 10 give fxLerp 0.6, which is 6 units out. If one
                    // frame crosses several steps, only the latest step gets an effect.
                    float fxLerp = sheet.trailFxStep * currentStep / distance;
                    Vector3 fxPosition = GetPosition(sheet, origin, dir, fxLerp, distance * fxLerp);
                    CoroutineHelper.StartCoroutine(FxPlayer.Play(sheet.trailFx.Get(fxPosition)));
                }

                if (normalizeRotation)
                {
                    SetRotation(direction, rotationCurve, lerp);
                }
                else
                {
                    SetRotation(direction, rotationCurve, timer);
                }

                timer += Time.deltaTime;
                yield return null;
            }
            #endregion
        }

        private float Move(PoolableProjectileConfig sheet, Vector3 origin, Vector3 dir, float timer, float lerp, float traveled)
        {
            Vector3 verticalOffset = sheet.trajectoryCurve == null ? Vector3.zero : sheet.trajectoryCurve.Evaluate(lerp) * Vector3.up;
            // The speed curve at elapsed time is clamped to 0.1..1, then scaled by speed and frame
            // time. With speed 10, a curve value of 0.5 and a 0.02 s frame, the step is 0.1 units;
            // the lower clamp keeps the projectile moving when the curve reaches zero.
            float speed = (sheet.speedCurve != null ? Mathf.Clamp(sheet.speedCurve.Evaluate(timer), 0.1f, 1f) : 1f) * sheet.speed * Time.deltaTime;

            transform.position = origin + dir * traveled + verticalOffset;

            return speed;
        }
        
        private Vector3 GetPosition(PoolableProjectileConfig sheet, Vector3 origin, Vector3 dir, float lerp, float traveled)
        {
            Vector3 verticalOffset = sheet.trajectoryCurve == null ? Vector3.zero : sheet.trajectoryCurve.Evaluate(lerp) * Vector3.up;
            return origin + dir * traveled + verticalOffset;
        }

        private void SetRotation(EDirection direction, AnimationCurve rotationCurve, float time)
        {
            if (rotationCurve == null)
            {
                return;
            }

            float rotation = rotationCurve.Evaluate(time);
            if (direction is EDirection.West or EDirection.BackWest)
            {
                rotation *= -1;
            }

            transform.eulerAngles = new Vector3(0f, 0f, rotation);
        }

        private bool CheckNewStep(float travelled, PoolableProjectileConfig sheet, int currentStep, out int newStep)
        {
            if (sheet?.trailFx is null || !sheet.trailFx.IsValid)
            {
                newStep = 0;
                return false;
            }
            float step = sheet.trailFxStep;

            // Whole steps covered, truncated: 4.1 units with step 2 gives 2, which counts as new
            // only if the previous index was below 2.
            newStep = (int)(travelled/step);

            if (newStep > currentStep) return true;
            return false;
        }

        #region IPoolable
        public void Prepare()
        {
        }

        /// <summary>
        /// Addressables handles stay held here; the next SetUp or OnDestroy releases them.
        /// </summary>
        public void ResetElement()
        {
            _renderer.sprite = null;
            _animPlayer.CancelLoop();
            _animPlayer.StopTick();
            Anim.Sprites.Clear();
        }
        #endregion
    }
}
