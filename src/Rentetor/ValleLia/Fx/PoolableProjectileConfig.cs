using System;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.Fx
{
    /// <summary>
    /// How a weapon's projectile looks and flies for one direction: its sprites, offsets, speed
    /// and curves, the trail and impact effects, the ground impact sprites, the camera shake, the
    /// timing of the shots in the attack animation and the sounds. The weapon fx table hands out a
    /// pooled copy; the caller gives it back with Free (or Dispose) and must not use it after.
    /// </summary>
    [Serializable]
    public class PoolableProjectileConfig : IDisposable
    {
        [Header("Projectile")]
        public List<AssetReferenceAtlasedSprite> spritesRef = new List<AssetReferenceAtlasedSprite>();
        public bool flipX;
        public Vector3 offsetFromAttacker;
        public Vector3 offsetFromTarget;
        /// <summary>
        /// Units per second, scaled by speedCurve (read by elapsed time, clamped to 0.1..1).
        /// </summary>
        public float speed = 10f;
        public AnimationCurve speedCurve;
        /// <summary>
        /// Height over the straight line by progress; null for a straight shot.
        /// </summary>
        public AnimationCurve trajectoryCurve;
        /// <summary>
        /// Z rotation, read by progress when normalizeRotation is set, by elapsed time otherwise.
        /// </summary>
        public AnimationCurve rotationCurve;
        public bool normalizeRotation;

        [Header("Fx")]
        public FxHandle trailFx;
        /// <summary>
        /// Distance between two trail effects.
        /// </summary>
        public float trailFxStep = 1f;
        public List<FxHandle> impactFx = new List<FxHandle>();
        public float camShakeIntensity;
        public float camShakeDuration;

        [Header("Ground impacts")]
        public AssetReferenceAtlasedSprite groundImpactCenterRef;
        public AssetReferenceAtlasedSprite groundImpactDRef;
        public AssetReferenceAtlasedSprite groundImpactHRef;
        public AssetReferenceAtlasedSprite groundImpactVRef;

        [Header("Timing")]
        public int framesBeforeFire;
        public int framesAfterAttackLoop;
        public int projectilesPerLoop = 1;

        [Header("Audio")]
        public AudioEvent fireSfx;
        public AudioEvent projectileSfx;
        public AudioEvent impactSfx;

        public void Free()
        {
            StaticPooler.Free(this);
        }

        public void Dispose()
        {
            Free();
        }
    }
}
