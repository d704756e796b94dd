using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.ValleLia.Characters;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.Fx
{
    /// <summary>
    /// Plays the effects of the fx animations table: each effect is a sprite object placed, sorted
    /// and flipped as its FxConfig says, showing one sprite per tick, destroyed after its last
    /// sprite. The table is loaded by LoadTable (once, whatever the number of calls) and released
    /// by ReleaseTable; without it, effects named by animation show nothing.
    /// </summary>
    public static class FxPlayer
    {
        /// <summary>
        /// Key of the fx animations table.
        /// </summary>
        public const string TableId = "fx";

        private static AsyncOperationHandle<CharacterAnimationsTable> _tableLoadOperation;

        private static CharacterAnimationsTable Table =>
            _tableLoadOperation.IsValid() && _tableLoadOperation.IsDone ? _tableLoadOperation.Result : null;

        public static AsyncOperationHandle<CharacterAnimationsTable> LoadTable()
        {
            if (!_tableLoadOperation.IsValid())
            {
                _tableLoadOperation = CharacterAnimationsTable.LoadAsync(TableId);
            }
            return _tableLoadOperation;
        }

        public static void ReleaseTable()
        {
            if (_tableLoadOperation.IsValid())
            {
                Addressables.Release(_tableLoadOperation);
            }
            _tableLoadOperation = default;
        }

        public static OrientedMsAnimation GetAnimation(FxHandle handle)
        {
            return handle == null ? null : GetAnimation(handle.AnimName);
        }

        /// <summary>
        /// Plays the effect of config, with the given sprites instead of its animation when they
        /// are given; ends after the last sprite.
        /// </summary>
        public static IEnumerator Play(FxConfig config, List<Sprite> sprites = null)
        {
            if (config == null)
            {
                yield break;
            }

            string animName = config.animName;
            sprites ??= GetAnimation(animName)?.Sprites;
            if (sprites == null)
            {
                Debug.LogWarning($"FxPlayer: no animation '{animName}' in the fx table.");
                yield break;
            }

            var instance = new GameObject("Fx " + animName);
            instance.layer = config.layer;
            instance.transform.position = config.worldPos;
            if (config.parent != null)
            {
                instance.transform.SetParent(config.parent, true);
            }
            var renderer = instance.AddComponent<SpriteRenderer>();
            renderer.flipX = config.flip;
            renderer.sortingLayerName = string.IsNullOrEmpty(config.sortingLayer) ? "Default" : config.sortingLayer;
            renderer.sortingOrder = config.sortingOrder;

            // The sprites are read each tick, so a list shared with its owner must not change
            // while the effect plays.
            for (int i = 0; i < sprites.Count && instance != null; i++)
            {
                renderer.sprite = sprites[i];
                yield return Tick.WaitForFrames();
            }

            if (instance != null)
            {
                Object.Destroy(instance);
            }
        }

        /// <summary>
        /// Starts every effect at once and ends when all have ended.
        /// </summary>
        public static IEnumerator PlayParallel(List<FxConfig> configs)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (FxConfig config in configs)
                {
                    routines.Add(CoroutineHelper.StartCoroutine(Play(config)));
                }
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        private static OrientedMsAnimation GetAnimation(string animName)
        {
            CharacterAnimationsTable table = Table;
            if (table == null || string.IsNullOrEmpty(animName))
            {
                return null;
            }
            MsAnimation anim = table.GetAnim(animName);
            return anim == null || anim.OrientedAnims.Count == 0 ? null : anim.OrientedAnims[0];
        }
    }
}
