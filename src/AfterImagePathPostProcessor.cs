/*
 * Leaves an after-image assist at the start of a path when the moving unit carries the after-image
 * status, then stacks ability-dependent bonuses onto the spawned copy. The path override passes
 * the path's origin and first direction to Spawn. Spawn can also be called directly, with flags
 * for status removal, cancel recording and spawn counting. Spawn counts are kept per turn number
 * from the flow manager and are cleared when the active map changes. They decide which bonuses
 * only apply on the first spawn of a turn.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "AfterImagePathPostProcessor", menuName = nameof(ValleLia) + "/" + nameof(TacticMap) + "/PathPostProcess" + "/" + nameof(AfterImagePathPostProcessor))]
	public class AfterImagePathPostProcessor : PathPostProcessor
	{
		/// <summary>
		/// Config pair for the after-image assist. The flash variant replaces the plain one when
		/// the invoker has the flash ability.
		/// </summary>
		[System.Serializable]
		private struct SAssist
		{
			public CharacterMissionConfig afterImage;
			public Ability flash;
			public CharacterMissionConfig afterImageFlash;
		}
		
		[System.Serializable]
		private struct SBonusStatus
		{
			public Ability ability;
			public Status status;
			public int duration;
			public string feedback;
		}

		[System.Serializable]
		private struct SMagnify
		{
			public Ability ability;
		 	public WeaponMissionConfig aoeWeapon;
			public Modifiers modifiers;
			public string modifiersFeedback;
		}
		
		/// <summary>
		/// Shared shape for Start Signal and Firelight: modifiers with their feedback, then a
		/// status with duration and feedback.
		/// </summary>
		[System.Serializable]
		private struct SStartSignal
		{
			public Ability ability;
			public Modifiers modifiers;
			public string modifiersFeedback;
			public Status status;
			public int duration;
			public string statusFeedback;
		}
		
		[SerializeField]
		private Status _afterImage;

		[SerializeField]
		private TacticMapFactory _tacticMapFactory;
		[SerializeField]
		private ApplyStatusDurationBonusTable _bonusTable;
		[SerializeField]
		private InvokedAssistBonusAbilities _bonuses;
		[SerializeField]
		private TacticMapFlowManager _flow;

		[Header("Solid Light"), SerializeField]
		private SBonusStatus _solidLight;
		
		[Header("After Image"), SerializeField]
		private SAssist _assist;

		[Header("Start Signal"), SerializeField]
		private SStartSignal _startSignal;
		
		[Header("Moon Slasher"), SerializeField]
		private SBonusStatus _moonSlasher;

		[Header("Magnify"), SerializeField]
		private SMagnify _magnify;
		
		[Header("Firelight"), SerializeField]
		private SStartSignal _fireLight;

		[Header("Audio"), SerializeField]
		private AudioPlayer _audioPlayer;
		
		[SerializeField]
		private AudioEvent _appearSfx;
		
		[SerializeField]
		private string _revealAnim = "appear";
		
		/// <summary>
		/// Spawn count per turn number, created on first use. DecreaseSpawnsThisTurn lets a spawn
		/// be taken back off the count.
		/// </summary>
		private Dictionary<int, int> _spawnPerTurns;
		private Dictionary<int, int> SpawnPerTurns => _spawnPerTurns ??= new Dictionary<int, int>(30);
		/// <summary>
		/// Map that was active at the last first-spawn check. A mismatch makes that check wipe the
		/// counts.
		/// </summary>
		private TacticMapGraph _activeGraphDuringLatestSpawn;
		
		public IEnumerator Spawn(CharacterInstance invoker, TacticMapGraph graph, Node node, EDirection spawnDirection, bool removeAfterImageStatus, bool cancellable, bool incrementSpawns)
		{
			// First-spawn is decided before counting this spawn, so the spawn does not count
			// against itself. In turn 3 with no entry, the count is 0, so this spawn is first and
			// the count becomes 1. A second spawn in turn 3 then sees 1 and is not first.
			bool firstSpawnThisTurn;
			if (incrementSpawns)
			{
				firstSpawnThisTurn = IsFirstSpawnThisTurn();
				IncrementSpawns();
			}
			else
				firstSpawnThisTurn = false;
			
			
			// Magnify only swaps in its area weapon when flash is present. Its modifiers are still
			// added further down whenever the invoker has the magnify ability.
			CharacterMissionConfig afterImageConfig = _assist.afterImage;
			bool magnify = false;
			if (invoker.HasAbility(_assist.flash))
			{
				afterImageConfig = _assist.afterImageFlash;
				magnify = invoker.HasAbility(_magnify.ability);
			}
			
			// Both pooled objects are disposed when the coroutine finishes or is stopped.
			using var agent = PoolableWrapper<CharacterInstance>.Pool();
			using var config = _bonuses.PoolConfig(invoker, afterImageConfig);
			if (magnify)
			{
				// The pooled copy's weapons are replaced, so the config asset keeps its own.
				config.weapons.Clear();
				config.weapons.Add(_magnify.aoeWeapon);
			}
			// When the flag is set, AddStatus with false is called on the invoker before the
			// spawn, as the flag name describes.
			if (removeAfterImageStatus)
				invoker.AddStatus(_afterImage, false);
			// Order matters here. The assist is spawned into agent, then it plays its sound and
			// reveal animation, equips its first weapon and starts a turn. Only after that do the
			// bonuses apply to it.
			yield return _tacticMapFactory.SpawnPlayerAssist(graph, config, spawnDirection, node, agent);
			_audioPlayer.SafePlay(_appearSfx, agent.value);
			yield return _tacticMapFactory.RevealEnemyWithAnim(agent.value, _revealAnim);
			agent.value.EquipWeapon(0);
			yield return agent.value.NewTurn();
			
			// A non-cancellable spawn is recorded as a misc action. A cancellable one is attached
			// to the invoker's latest path, and a warning is logged if no such path is found.
			if (!cancellable)
				graph.RecordMisc();
			else if (!graph.TrySetLatestPathAfterImage(invoker, _afterImage, agent.value, this))
				Debug.LogWarning($"{name} couldn't find path for {invoker}", this);

			if (invoker.HasAbility(_magnify.ability))
				yield return Magnify(invoker, agent.value);
			
			if (invoker.HasAbility(_solidLight.ability))
				yield return SolidLight(invoker, agent.value, _solidLight.ability);

			// Firelight needs three things: a usable weapon with the ability, a flame prop at the
			// spawn node, and that flame's owner being the invoker. It reuses the Start Signal
			// routine with the Firelight data.
			if (HasFirelight(invoker) && graph.TryFindPropModule(node, out Flame flame) && graph.TryGetCharacter(flame.Owner, out var flameOwner) && flameOwner == invoker)
				yield return StartSignal(invoker, agent.value, _fireLight);

			if (firstSpawnThisTurn)
			{
				if (invoker.HasAbility(_startSignal.ability))
					yield return StartSignal(invoker, agent.value, _startSignal);

				// Moon Slasher first grants the Solid Light status, crediting the Moon Slasher
				// ability, and then its own status.
				if (invoker.HasAbility(_moonSlasher.ability))
				{
					yield return SolidLight(invoker, agent.value, _moonSlasher.ability);
					yield return MoonSlasher(invoker, agent.value);
				}
			}
		}

		/// <summary>
		/// A missing entry counts as 1 and the result is clamped at 0. A count of 2 becomes 1, a
		/// count of 0 stays 0, and no entry becomes 0.
		/// </summary>
		public void DecreaseSpawnsThisTurn()
		{
			int spawns = SpawnPerTurns.SafeGetValue(_flow.Turns, 1);
			SpawnPerTurns[_flow.Turns] = Mathf.Max(spawns - 1, 0);
		}
		
		protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
		{
			if (!path.Owner.HasStatus(_afterImage))
			{
				postProcess = null;
				return false;
			}

			postProcess = PostProcess(path);
			return true;
		}

		/// <summary>
		/// Scans the invoker's usable weapons through a pooled list that is released on return.
		/// </summary>
		private bool HasFirelight(CharacterInstance invoker)
		{
			using (invoker.PoolUnitUseableWeapons(out var weapons))
			{
				foreach (WeaponInstance weapon in weapons)
				{
					if (weapon.HasAbility(_fireLight.ability))
						return true;
				}
			}
			return false;
		}
		
		private bool IsFirstSpawnThisTurn()
		{
			// A different active map clears the per-turn spawn counts, so turn numbers from an
			// earlier map do not count.
			if (_flow.TacticMap != _activeGraphDuringLatestSpawn)
			{
				_activeGraphDuringLatestSpawn = _flow.TacticMap;
				SpawnPerTurns.Clear();
				return true;
			}
			
			int spawns = SpawnPerTurns.SafeGetValue(_flow.Turns, 0);
			return spawns <= 0;
		}

		private void IncrementSpawns()
		{
			if (SpawnPerTurns.TryGetValue(_flow.Turns, out var spawns))
				SpawnPerTurns[_flow.Turns] = spawns + 1;
			else
				SpawnPerTurns[_flow.Turns] = 1;
		}

		private IEnumerator PostProcess(PathContext path)
		{
			// The assist appears at the path's origin, facing the path's first direction. All
			// three flags are on.
			EDirection direction = path.GetFirstDirection();
			return Spawn(path.Owner, path.Graph, path.Origin, direction, true, true, true);
		}

		IEnumerator StartSignal(CharacterInstance invoker, CharacterInstance afterImage, SStartSignal abilityData)
		{
			// Modifiers are added and announced before the status is applied through the bonus
			// table.
			afterImage.AddModifiers(abilityData.modifiers, EChargeType.Turn, 100);
			yield return CharacterFeedback.FeedbackAbility(abilityData.modifiersFeedback, afterImage, abilityData.ability);
			yield return ApplyStatus.Apply(invoker, _bonusTable, afterImage, abilityData.status, abilityData.duration, abilityData.statusFeedback, abilityData.ability);
		}
		
		IEnumerator Magnify(CharacterInstance invoker, CharacterInstance afterImage)
		{
			afterImage.AddModifiers(_magnify.modifiers, EChargeType.Turn, 100);
			yield return CharacterFeedback.FeedbackAbility(_magnify.modifiersFeedback, afterImage, _magnify.ability);
		}

		IEnumerator MoonSlasher(CharacterInstance invoker, CharacterInstance agent)
		{
			yield return ApplyStatus.Apply(invoker, _bonusTable, agent, _moonSlasher.status, _moonSlasher.duration, _moonSlasher.feedback, _moonSlasher.ability);
		}

		/// <summary>
		/// Skips the call if the agent already has the Solid Light status, so Solid Light and Moon
		/// Slasher together add it only once. Status, duration and feedback always come from the
		/// Solid Light data, and the passed ability is only the source that gets credited.
		/// </summary>
		IEnumerator SolidLight(CharacterInstance invoker, CharacterInstance agent, Ability ability)
		{
			Status solidLight = _solidLight.status;
			if (agent.HasStatus(solidLight))
				yield break;
			
			yield return ApplyStatus.Apply(invoker, _bonusTable, agent, solidLight, _solidLight.duration, _solidLight.feedback, ability);
		}
	}
}
