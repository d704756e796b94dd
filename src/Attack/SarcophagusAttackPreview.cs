/*
 * Previews the enemy a sarcophagus would release. DrawAttack returns early if the config says the
 * attack prevents spawning. Otherwise, for each sarcophagus hit by the attack that reports a spawn
 * position, a pooled unit view is loaded with the sheet for the alert level's minimum enemy level,
 * then placed, outlined and shown. Views are filed as path-triggered or attack-triggered so that
 * ClearPath and OnClear release only their own group. The pooled collections are created on first
 * use and freed on destroy.
 */
using Rentetor.ValleLia.Alert;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;

using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
	[AddComponentMenu("ValleLia/TacticMap/View/SarcophagusAttackPreview")]
	internal class SarcophagusAttackPreview : AttackView
	{
		[SerializeField]
		private AlertLevelContext _alertLevel;
		[SerializeField]
		private Props.PropModuleConfigTable _configTable;
		[SerializeField]
		private UnitViewPooler _unitPooler;

		private PoolableDictionary<CharacterInstanceView, WaitForRentetorCoroutine> _initRoutines;
		private PoolableList<CharacterInstanceView> _pathTriggered;
		private PoolableList<CharacterInstanceView> _attackTriggered;

		private PoolableDictionary<CharacterInstanceView, WaitForRentetorCoroutine> InitRoutines => _initRoutines ??= PoolableDictionary<CharacterInstanceView, WaitForRentetorCoroutine>.Pool();
		private PoolableList<CharacterInstanceView> PathTriggered => _pathTriggered ??= PoolableList<CharacterInstanceView>.Pool();
		private PoolableList<CharacterInstanceView> AttackTriggered => _attackTriggered ??= PoolableList<CharacterInstanceView>.Pool();
		private void OnDestroy()
		{
			_initRoutines?.Free();
			_pathTriggered?.Free();
			_attackTriggered?.Free();
		}

		public void SetUpPreview(Props.Sarcophagus sarcophagus, Node spawnNode, EDirection direction, bool isPath)
		{
			CharacterInstanceView view = _unitPooler.Get();
			// The view stays inactive while SetUp loads its sheet, so it only appears once it is
			// placed.
			view.SafeSetGameobjectActive(false);
			var ROUTINE = CoroutineHelper.StartCoroutine(SetUp(sarcophagus, view, spawnNode, direction));

			// The routine handle lets Clear stop set-up when the preview is removed before loading
			// ends.
			InitRoutines.Dictionary[view] = ROUTINE;
			if (isPath)
				PathTriggered.List.Add(view);
			else
				AttackTriggered.List.Add(view);
		}
		public void ClearPath() => Clear(PathTriggered.List);

		internal override void DrawAttack(AttackContext attack)
		{
			if (_configTable.SarcophagusConfig.PreventsSpawn(attack))
				return;

			using PoolableList<Target> POOL = PoolableList<Target>.Pool(out var targets);
			{
				attack.TargetsContext.FillTargets(targets, TargetsContext.ETargetFilter.Hit, ETargetType.Destructible);
				foreach (Target target in targets)
				{
					if (target.Destructible is Props.Sarcophagus s && s.GetSpawnPosition(attack, out Node spawnNode, out var direction))
						SetUpPreview(s, spawnNode, direction, false);
				}
			}
		}
		protected override void OnClear()
		{
			Clear(AttackTriggered.List);
		}

		private IEnumerator SetUp(Props.Sarcophagus sarcophagus, CharacterInstanceView view, Node spawnNode, EDirection direction)
		{
            CharacterSheet sheet = sarcophagus.EnemyToSpawn.GetSheet(_alertLevel.MinEnemyLevel());
			yield return view.SetSheet(sheet, direction, null, false);

			view.SafeSetGameobjectActive(true);
			view.SetNode(spawnNode, true);
			view.Depth.ForceOutline(true);
			view.Show();
		}
		private void Clear(List<CharacterInstanceView> views)
		{
			foreach (CharacterInstanceView view in views)
			{
				// Stopped before the view returns to the pool, otherwise the routine could still
				// activate and place a view that was freed or handed out again.
				if (InitRoutines.Dictionary.TryGetValue(view, out var handle))
				{
                    handle.SafeStopIfRunning();
					InitRoutines.Dictionary.Remove(view);
				}
				_unitPooler.Free(view);
			}
			views.Clear();
		}
	}
}
