/*
 * Drives the camera and the speed-line effect around an attack. One scene component stores itself
 * in a static field on Awake. The static entry points return null when that component is missing
 * or when the attack skips animation or camera focus, and otherwise return the instance's
 * coroutine for the caller to run. Prepare optionally frames the attacker and then, for non-enemy
 * attackers, starts a speed-line flip-book, waiting for it only if configured. Projectile
 * travelling waits out the projectile's pre-fire frames, then centres on the target or frames part
 * of the attack line. Tuning comes from AttackFocusConfiguration.
 */
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;

using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;

using Sirenix.Utilities;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using static Rentetor.ValleLia.Pathfinding.NodeExtensions;

namespace Rentetor.ValleLia.TacticMap.Attack
{
	public class AttackFocus : MonoBehaviour
	{
		[SerializeField]
		private TacticMapFlowManager _flow;
		[SerializeField]
		private AttackFocusConfiguration _config;

		[Header("Speed Lines")]
		[SerializeField]
		private Image _speedLineImage;

		private static AttackFocus _instance;

		private void Awake() => _instance = this;
		private void OnDestroy() => _instance = null;
		private void Start() => _speedLineImage.gameObject.SetActive(false);

		internal IEnumerator Prepare(AttackContext attack)
		{
			if (attack.IgnoreCameraFocus)
				yield break;

			if (_config.InitialFocus)
				yield return FocusCamera(attack);

			if (attack.Attacker.IsEnemy() == false)
			{
				// Started on the shared coroutine helper so the flip-book keeps playing even when
				// Prepare does not wait for it.
				var COROUTINE = CoroutineHelper.StartCoroutine(SpeedLinesAnim(attack));
				if (_config.WaitForSpeedlinesEnd)
					yield return COROUTINE;
			}
		}
		internal IEnumerator ProjectileCameraTravelling(AttackContext attack, PoolableProjectileConfig config)
		{
			using TargetList targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.ActualOnly);
			// With no actual target the attack pivot is used instead; if that is also null the
			// camera does not move.
			Node target = targets.IsNullOrEmpty() ? attack.Pivot : targets[0].GetNode();
			if (target != null)
			{
				yield return Tick.WaitForFrames(config.framesBeforeFire + _config.TravellingDelay);
				if (_config.FocusEnemyCenter)
				{
					_flow.Camera.Focus(target.ElevatedPosition, true);
				}
				else
				{
					// Integer half of the origin-to-target distance along the attack direction: a
					// target 7 away gives 3, a target 1 away gives 0, which skips the move;
					// otherwise padding is added.
					int distance = target.Distance(attack.Origin, attack.Direction)/2;
					if (distance != 0)
					{
						distance += _config.AttackerFocusPadding;
						yield return _flow.Camera.Focus(attack.Origin, attack.Direction, distance);
					}
				}
			}
		}

		internal static IEnumerator PrepareAttack(AttackContext attack)
		{
			if (_instance.SafeIsUnityNull() || attack.PlayAnim == false)
				return null;
			return _instance.Prepare(attack);
		}
		internal static IEnumerator PlayProjectileCameraTravelling(AttackContext attack, PoolableProjectileConfig config)
		{
			if (_instance.SafeIsUnityNull() || attack.IsDelayedHit || attack.IgnoreCameraFocus)
				return null;
			return _instance.ProjectileCameraTravelling(attack, config);
		}

		private IEnumerator FocusCamera(AttackContext attack)
		{
			yield return _flow.Camera.Focus(attack.Origin, attack.Direction, _config.AttackerFocusPadding);
			yield return new RentetorWaitForSeconds(_config.DelayAfterCameraFocus);
		}

		private IEnumerator SpeedLinesAnim(AttackContext attack)
		{
			_speedLineImage.gameObject.SetActive(true);
			// Only these four directions set the flip; any other direction keeps the scale the
			// image had from its last use.
			switch (attack.Direction)
			{
				case EDirection.Left:
				case EDirection.DownLeft:
					_speedLineImage.transform.SetScaleX(-1);
					break;
				case EDirection.Right:
				case EDirection.UpRight:
					_speedLineImage.transform.SetScaleX(1);
					break;
			}

			for (int i = 0; i < _config.SpeedLinesLoops; i++)
			{
				foreach (var SPRITE in _config.SpeedLines)
				{
					_speedLineImage.SafeSetSprite(SPRITE);
					yield return Tick.WaitForFrames(1);
				}
			}
			// The sprite is cleared and the image hidden so nothing lingers on screen after the
			// last frame.
			_speedLineImage.sprite = null;
			_speedLineImage.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// TravellingDelay is added to the projectile's frame count, so it is in frames, while
	/// DelayAfterCameraFocus is in seconds.
	/// </summary>
	[CreateAssetMenu(fileName = "AttackFocusConfiguration", menuName = "ValleLia/TacticMap/Attack/AttackFocusConfiguration")]
	internal class AttackFocusConfiguration : RentetorScriptableObject
	{
		[Header("Speed Lines")]
		[SerializeField]
		private int _speedLinesLoops = 1;
		[SerializeField]
		private List<Sprite> _speedLines;

		[Header("Enemy Focus")]
		[SerializeField]
		private float _delayAfterCameraFocus = .2f;
		[SerializeField]
		private bool _focusEnemyCenter;
		[SerializeField]
		private int _attackerFocusPadding;
		[SerializeField]
		private int _travellingDelay;
		[SerializeField]
		private bool _waitForSpeedlinesEnd;
		[SerializeField]
		private bool _initialFocus = true;

		internal int SpeedLinesLoops => _speedLinesLoops;
		internal List<Sprite> SpeedLines => _speedLines;
		internal float DelayAfterCameraFocus => _delayAfterCameraFocus;
		internal bool FocusEnemyCenter => _focusEnemyCenter;
		internal int AttackerFocusPadding => _attackerFocusPadding;
		internal int TravellingDelay => _travellingDelay;
		internal bool WaitForSpeedlinesEnd => _waitForSpeedlinesEnd;
		internal bool InitialFocus => _initialFocus;
	}
}
