/*
 * Crane prop that can be used once or destroyed, and in both cases drops a box in a per-tile
 * attack direction. Run drains the crane's HP and plays the full sequence with an area attack,
 * while PlayDeath plays the same sequence without it. DeathAndBox runs the death animation in
 * parallel with the box falling, then plays the box impact while any attack resolves. Fall and
 * destroy sprites are loaded through Addressables when first needed and released at the end of
 * each sequence.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Props
{
	public class Crane : Destructible, IInteractible, IInteractibleAttackProvider, IOneTimeInteractible
	{
		private TacticMapGraph _graph;
		private CraneVisualConfiguration _config;
		/// <summary>
		/// One box view is reused: shown at the start of the fall and hidden after the impact
		/// animation.
		/// </summary>
		private CharacterAnimPlayer _boxInstance;
		private IAudioEventPlayer? IdleSfxPlayer { get; set; }
		private List<Sprite> _fallAnim = new List<Sprite>();
		private List<AsyncOperationHandle<Sprite>> _fallAnimLoadOperations = new List<AsyncOperationHandle<Sprite>>();
		private List<Sprite> _destroyAnim = new List<Sprite>();
		private List<AsyncOperationHandle<Sprite>> _destroyAnimLoadOperations = new List<AsyncOperationHandle<Sprite>>();

		public Crane(TacticMapGraph tacticMap, int healthPoints, List<Sprite> hitAnim, List<Sprite> deathAnim, int elevation, Damage.ApplyDamage applyDamage, WeaponSheet weapon, AttackFactory attackFactory, AttackManager attackManager, AttackPostProcess postProcess,
			
			CraneVisualConfiguration config, CharacterAnimPlayer boxInstance) : base(healthPoints, hitAnim, deathAnim, elevation, applyDamage, weapon, attackFactory, attackManager, postProcess)
		{
			_graph = tacticMap;
			_config = config;
			_boxInstance = boxInstance;
		}
		/// <summary>
		/// Uses the interacting user as attacker and the crane origin as both positions, then deals
		/// the crane's whole CurrentHP to destroy it before running the sequence with the area
		/// attack.
		/// </summary>
		public IEnumerator Run(InteractibleContext context)
		{
			// The pooled context is returned when the using block ends, after the sequence
			// completes.
			using (AttackContext attack = StaticPooler<AttackContext>.Get())
			{
				var user = context.User;
				attack.TryReset(_graph, user, Origin, Origin);
				TakeDamage(null, CurrentHP);
				yield return DeathAndBox(attack, true);
			}
		}

		/// <summary>
		/// The target node is ignored, so the preview comes only from the tactic map through
		/// GetAttack.
		/// </summary>
		public AttackContext GetAttackPreview(InteractibleContext context, Node target)
		{
			return GetAttack(context.TacticMap);
		}

		/// <summary>
		/// Death from ordinary damage plays the box sequence but performs no area attack.
		/// </summary>
		internal override IEnumerator PlayDeath(AttackContext attack)
		{
			return DeathAndBox(attack, false);
		}
		private void ReleaseAnimations()
		{
			ReleaseFallAnimation();
			ReleaseDestroyAnimation();
		}
		private void ReleaseFallAnimation()
		{
			foreach (var loadOp in _fallAnimLoadOperations)
			{
				Addressables.Release(loadOp);
			}
			_fallAnimLoadOperations.Clear();
			_fallAnim.Clear();
		}
		private void ReleaseDestroyAnimation()
		{
			foreach (var loadOp in _destroyAnimLoadOperations)
			{
				Addressables.Release(loadOp);
			}
			_destroyAnimLoadOperations.Clear();
			_destroyAnim.Clear();
		}
		/// <summary>
		/// The death animation starts first and runs alongside the box. The area attack starts only
		/// after the box lands, alongside the impact animation. The routine then waits for the
		/// death animation, then for the attack, before freeing it.
		/// </summary>
		private IEnumerator DeathAndBox(AttackContext attack, bool performAoe)
		{
			var deathRoutine = CoroutineHelper.StartCoroutine(PlayDeath(attack, true, true));
			var attackDirection = _config.GetAttackDir(PropTile);
			_config.PlayDestroySfx();
			_config.Stop(IdleSfxPlayer);
			yield return BoxFall(attackDirection);

			AttackContext? aoe = null;
			WaitForRentetorCoroutine? aoeRoutine = null;
			if (performAoe)
			{
				//Start Attack
				aoe = GetAttack(_graph);
				aoe.SetIsDummy(false, false);
				aoeRoutine = CoroutineHelper.StartCoroutine(PerformAttack(aoe));

			}
			yield return BoxDestroy(attackDirection);
			yield return deathRoutine;
			if (performAoe)
			{
				//End Attack
				yield return aoeRoutine;
				// Returned to the pool only after its routine has finished.
				StaticPooler.Free(aoe);
			}
			ReleaseAnimations();
		}
		private IEnumerator BoxFall(EDirection attackDirection)
		{
			// Delays the drop by the configured frame count, so the box starts falling after the
			// crane's death animation has begun.
			yield return Tick.WaitForFrames(_config.FramesBeforeBoxFall);
			var attackOffset = _config.GetAttackOffset(PropTile);
			// With an East attack direction and a pivot offset of 3, the box lands three nodes
			// east of the origin.
			var fallEndNode = _graph.DistantNeighbour(Origin, attackDirection, attackOffset);
			var offset = _config.GetOffset(PropTile);
			var from = Origin.ElevatedPosition + offset;
			var target = fallEndNode.ElevatedPosition;
			// Sprites are loaded for each drop; DeathAndBox releases the handles once the box is
			// gone.
			if (_fallAnimLoadOperations.Count == 0)
			{
				foreach (var spriteRef in _config.FallAnim)
				{
					var spriteLoadOperation = Addressables.LoadAssetAsync<Sprite>(spriteRef);
					_fallAnimLoadOperations.Add(spriteLoadOperation);
					yield return spriteLoadOperation;
					_fallAnim.Add(spriteLoadOperation.Result);
				}
			}
			var anim = _config.GetAnimation(_fallAnim, attackDirection);
			_boxInstance.transform.position = from;
			_boxInstance.SafeSetGameobjectActive(true);
			_boxInstance.InitTick();
			_boxInstance.Loop(anim, false);
			// Duration is distance divided by FallSpeed; for example, a drop of 4 units at
			// FallSpeed 2 gives 2.
			yield return _boxInstance.transform.LerpPosition(Vector3.Distance(from, target) / _config.FallSpeed, target, _config.FallSpeedCurve, false, true);
		}

		private IEnumerator BoxDestroy(EDirection attackDirection)
		{
			if (_destroyAnimLoadOperations.Count == 0)
			{
				foreach (var spriteRef in _config.DestroyAnim)
				{
					var spriteLoadOperation = Addressables.LoadAssetAsync<Sprite>(spriteRef);
					_destroyAnimLoadOperations.Add(spriteLoadOperation);
					yield return spriteLoadOperation;
					_destroyAnim.Add(spriteLoadOperation.Result);
				}
			}
			var anim = _config.GetAnimation(_destroyAnim, attackDirection);
			_boxInstance.PlayOnce(anim, false);
			_config.PlayBoxImpactSfx();
			// The box is hidden only after the impact animation has been replaced.
			yield return _boxInstance.WaitForCurrentChange(anim);

			_boxInstance.SafeSetGameobjectActive(false);
		}
	}

}
