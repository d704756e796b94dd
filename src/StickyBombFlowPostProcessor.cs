/*
 * Detonates sticky-bomb statuses through a hidden dummy attacker. SetUp picks the weapon and owner
 * from the first entry whose ability the player party has, and falls back to the dummy as owner.
 * Both the turn post-process and TryComputeComplementaryAttack then attack from that dummy at the
 * node of each unit carrying the status. Dummy and weapon are instantiated once and reused, and
 * each SetUp sets the weapon again. Achievement checks for a killing attack by a mind-controlled
 * attacker with all required players present.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
	[CreateAssetMenu(fileName = "StickyBombFlowPostProcessor",
		menuName = "ValleLia/TacticMap/FlowPostProcess/StickyBombFlowPostProcessor")]
	internal class StickyBombFlowPostProcessor : FlowPostProcessor {
		[System.Serializable]
		private class Entry {
			public Ability ability;
			public WeaponSheet weapon;
		}

		[System.Serializable] private struct SAchievement {
			public List<CharacterSheet> requiredPlayers;
			public Status mindControl;
			public FlowPostProcessor processor;
		}

		[SerializeField] TacticMapFlowManager _flow;
		[SerializeField] Status _status;
		[SerializeField] CharacterParty _playerParty;
		[SerializeField] AttackFactory _attackFactory;
		[SerializeField] AttackManager _attackManager;
		[SerializeField] AttackPostProcess _postProcess;
		[SerializeField] DummyCharacterInstance _dummyPrefab;
		[SerializeField] WeaponInstance _weaponPrefab;
		[SerializeField] List<Entry> _entries;
		[Header("Achievement")]
		[SerializeField] SAchievement _achievement;

		DummyCharacterInstance Dummy { get; set; }
		WeaponInstance WeaponInstance { get; set; }

		/// <summary>
		/// Adds one extra attack from the dummy at the node of each killed target that carries the
		/// status. It does nothing when no such target exists, so SetUp and the dummy are skipped.
		/// </summary>
		public void TryComputeComplementaryAttack(AttackContext attack, AttackFactory factory) {
			using (attack.PoolTargetsKilled(out List<Target> targets)) {
				using (targets.PoolUnits(out List<CharacterInstance> units)) {
					using (units.PoolUnitsWithStatus(_status, out List<CharacterInstance> targetsWithStatus)) {
						if (targetsWithStatus.IsNullOrEmpty()) {
							return;
						}

						SetUp(out CharacterInstance dummy, out CharacterInstance owner);
						foreach (CharacterInstance agent in targetsWithStatus) {
							factory.CreateExtraAttack(attack, dummy, agent.CurrentNode);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reports a routine only when the attack meets the achievement conditions and the
		/// achievement processor itself has one to run.
		/// </summary>
		public bool Achievement(AttackContext attack, out IEnumerator postProcess) {
			if (TriggerAchievement(attack)) {
				if (_achievement.processor.GetPostProcess(out IEnumerator processor)) {
					postProcess = processor;
					return true;
				}
			}

			postProcess = null;
			return false;
		}

		protected override bool PostProcess(out IEnumerator postProcess) {
			// Reports work only while some unit on the map carries the status.
			if (_flow.TacticMap.CountUnitsWithStatus(_status) > 0) {
				postProcess = PostProcess();
				return true;
			}
			postProcess = null;
			return false;
		}

		IEnumerator PostProcess() {
			// One SetUp serves every unit in this pass, so all detonations share the same weapon
			// and owner.
			SetUp(out CharacterInstance dummy, out CharacterInstance owner);

			using (_flow.TacticMap.PoolUnitsWithStatus(_status, out List<CharacterInstance> units)) {
				foreach (CharacterInstance unit in units) {
					yield return PerformAttack(dummy, owner, unit);
				}
			}
		}

		void SetUp(out CharacterInstance dummy, out CharacterInstance owner) {
			// Default weapon is the first entry's, kept when no party member has any entry
			// ability.
			WeaponSheet sheet = _entries.SafeGet(0)?.weapon;
			owner = null;

			// Entries are tried in order; the first entry with an ability found in the party
			// decides both the weapon and the owner.
			foreach (Entry entry in _entries) {
				if (_playerParty.AnyHasAbility(entry.ability)) {
					sheet = entry.weapon;

					using (_playerParty.PoolUnitsWithAbility(entry.ability, out List<CharacterInstance> developers)) {
						owner = developers.SafeGet(0);
						// Leaves the loop at the first matching entry, disposing the pooled unit
						// list on the way out.
						break;
					}
				}
			}

			dummy = PrepareDummy(sheet);
			// Without a party member to credit, the dummy owns the attack itself.
			if (owner.IsNull()) {
				owner = dummy;
			}
		}

		IEnumerator PerformAttack(CharacterInstance dummy, CharacterInstance owner, CharacterInstance target) {
			// Units killed by an earlier detonation in the same pass are skipped.
			if (target.Alive == false) {
				yield break;
			}

			if (_attackFactory.IsNull() == false &&
			    _flow.TacticMap != null &&
			    dummy.IsNull() == false) {
				if (dummy.EquippedWeapon.IsNull()) {
					yield break;
				}

				Node node = target.CurrentNode;
				// The target's node is both the source and the target node of the attack, and the
				// using block disposes the attack after the attack and its post-process finish.
				using (AttackContext attack = _attackFactory.CreateAttack(_flow.TacticMap, dummy, node, node)) {
					// Credits the attack to the owner rather than to the dummy.
					attack.SetOwner(owner);
					target.AddStatus(_status, false);
					yield return _attackManager.SafeAttack(attack);
					yield return _postProcess.SafePostProcess(attack);
				}
			}
		}

		CharacterInstance PrepareDummy(WeaponSheet weapon) {
			// Instantiated once and kept, so later calls reuse the same dummy and weapon.
			if(Dummy.IsNull()) {
				Dummy = Instantiate(_dummyPrefab);
			}

			if(WeaponInstance.IsNull()){
				WeaponInstance = Instantiate(_weaponPrefab);
			}
			// The weapon is set up again on every call, so a different sheet from SetUp replaces
			// the previous one.
			WeaponInstance.Init(weapon);
			Dummy.OverrideWeapon(WeaponInstance, true);
			return Dummy;
		}

		bool TriggerAchievement(AttackContext attack) {
			foreach (CharacterSheet sheet in _achievement.requiredPlayers) {
				// Every listed character must be in the player party, or there is no achievement.
				if (!_playerParty.TryGetUnit(sheet, out CharacterInstance unit)) {
					return false;
				}
			}

			if (attack.Attacker.HasStatus(_achievement.mindControl) == false) {
				return false;
			}

			// Counts recursive kills, so units killed by chained attacks also satisfy the
			// condition.
			using (attack.PoolUnitsKilledRecursive(out List<CharacterInstance> agents)) {
				using (agents.PoolUnitsWithStatus(_status, out List<CharacterInstance> targetsWithStatus)) {
					return targetsWithStatus.Count > 0;
				}
			}
		}
	}
}
