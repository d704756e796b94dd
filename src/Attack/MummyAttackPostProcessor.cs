/*
 * Applies a mummify effect after an attack that carries one of the configured abilities, using the
 * first StatusByAbility entry whose ability matches. Each hit miner is killed and replaced by a
 * mummy enemy spawned on its node. Each eligible living character gets the entry's status, or has
 * its remaining duration extended if it already has it. MummyFx spawns the paired effects and
 * sound and returns their running coroutines, so callers play the animation first and wait on the
 * effects afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Narration;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;
using Coroutines = Rentetor.Helpers.Coroutines;
using EnemySheet = Rentetor.ValleLia.LevelBuilding.EnemySheet;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "MummyAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/MummyAttackPostProcessor")]
    public class MummyAttackPostProcessor : AttackPostProcessor
    {
        /// <summary>
        /// Settings for one mummifying ability: which targets are skipped, the status and duration
        /// to give, the extra turns when the target already has it, the animation suffix, and
        /// whether the hit must have dealt damage.
        /// </summary>
        [Serializable]
        public class StatusByAbility
        {
            [SerializeField] public Ability Ability;
            [SerializeField] public List<Ability> ExcludeTargetWith;
            [SerializeField] public List<CharacterSheet> ExcludedSheets;
            [SerializeField] public Status Status;
            [SerializeField] public string FeedbackText;
            [SerializeField] public string AnimationSuffix = "Mummy";
            [SerializeField] public int DurationInTurn = 1;
            [SerializeField] public int AdditionalDurationInTurn = 1;
            [SerializeField] public bool MustDoDamage = true;
        }

        [SerializeField] private TacticMapFactory _tacticMapFactory;
        [SerializeField] private EnemySheet _mummySheet;
        [SerializeField] private List<StatusByAbility> _abilities;
        [SerializeField] private EquipWeapon _equipWeapon;
        [SerializeField] private FxHandle _fxUL;
        [SerializeField] private FxHandle _fx;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _mummifySfx;
        [SerializeField] private CharacterNarrationFactory _narration;
        [SerializeField] private MargaretReaction _reaction;

        public void MummyFx(CharacterInstance unit, out Coroutines.WaitForRentetorCoroutine playFx, out Coroutines.WaitForRentetorCoroutine playFxUL)
        {
            MummyFx(unit.View, out playFx, out playFxUL);
        }
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            if (TryGetValidBonus(attack, out var status))
            {
                postProcess = PostProcess(attack, status);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The first match wins, so the order of _abilities decides which entry applies when an
        /// attack has several of these abilities.
        /// </summary>
        private bool TryGetValidBonus(AttackContext attack, out StatusByAbility status)
        {
            foreach (var s in _abilities)
            {
                if (attack.HasAbility(s.Ability))
                {
                    status = s;
                    return true;
                }
            }
            status = null;
            return false;
        }

        /// <summary>
        /// Miners are handled before any character check, so excluded abilities and sheets never
        /// spare a miner. Characters that are null, dead, carry an excluded ability or use an
        /// excluded sheet are skipped.
        /// </summary>
        private IEnumerator PostProcess(AttackContext attack, StatusByAbility status)
        {
            using TargetList targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.Hit);
            
            foreach (var target in targets)
            {
                if (target.TryGetMinerTarget(out var miner))
                {
                    yield return Miner(attack, miner);
                    continue;
                }

                var unit = target.GetCharacterTarget();
                if (unit == null || !unit.Alive || unit.HasAnyAbility(status.ExcludeTargetWith) || status.ExcludedSheets.Contains(unit.Sheet))
                {
                    continue;
                }
                
                yield return Unit(attack.Attacker, status, target, unit);
            }

            targets.Free();
        }
    
        /// <summary>
        /// With MustDoDamage set, a target that took 0 damage gets nothing, not even the feedback.
        /// </summary>
        private IEnumerator Unit(CharacterInstance mummy, StatusByAbility status, Target target, CharacterInstance unit)
        {
            if (status.MustDoDamage && target.Damage <= 0)
            {
                yield break;
            }

            yield return CharacterFeedback.FeedbackStatus(status.FeedbackText, unit, status.Status);

            // Extends the status instead of reapplying it. Example: with 1 turn left and
            // AdditionalDurationInTurn 1, the status is overridden to 2 turns and no effect or
            // animation plays.
            if (unit.HasStatus(status.Status) && unit.TryGetStatus(status.Status, out var duration) && duration > 0)
            {
                unit.OverrideLimitedTimeStatus(status.Status, duration + status.AdditionalDurationInTurn);
                yield break;
            }
            
            // Without a view, the status is still added, only without any visuals.
            if (unit.View.IsNotNull())
            {
                MummyFx(unit, out var fx, out var fxUL);
                
                // Waits two frames after the effects start before the status and the animation
                // change.
                yield return Tick.WaitForFrames(2);
            
                unit.AddStatus(mummy, status.Status, status.DurationInTurn);
                yield return unit.View.OverrideAnimation(unit.Sheet.Prefix, status.AnimationSuffix, unit.CurrentDirection, status.AnimationSuffix);

                yield return fxUL;
                yield return fx;
                yield break;
            }
            
            unit.AddStatus(mummy, status.Status, status.DurationInTurn);
        }
    
        /// <summary>
        /// The miner is removed at once, and a mummy enemy is spawned on the same node facing
        /// opposite to the attack direction. The new unit is then looked up on the graph by that
        /// node. Narration plays only when the reaction yields a line.
        /// </summary>
        private IEnumerator Miner(AttackContext attack, MinerInstance miner)
        {
            MummyFx(miner.View, out var fx, out var fxUL);
            
            yield return Tick.WaitForFrames(2);
            
            miner.KillImmediate();
            yield return _tacticMapFactory.SpawnEnemy(attack.Graph, _mummySheet, miner.CurrentNode, attack.Direction.Reverse(), false);

            var mummy = attack.Graph.GetCharacterOnNode(miner.CurrentNode);
            mummy.Show();
            yield return mummy.View.OverrideAnimation("miner", "Mummy", mummy.CurrentDirection, "Mummy");
            
            yield return fx;
            yield return fxUL;
            
            if (_reaction.TryGetLine(out var line))
            {
                yield return _narration.PlayMargaretText(mummy, line);
            }
        }

        /// <summary>
        /// Both handles are null when the view is null. The two effects sit 0.01 units above and
        /// below the unit's position, use the renderer's sorting layer and face the unit's
        /// direction. Both start immediately, so the caller only has to wait on the returned
        /// handles.
        /// </summary>
        public void MummyFx(CharacterInstanceView unit, out Coroutines.WaitForRentetorCoroutine playFx, out Coroutines.WaitForRentetorCoroutine playFxUL)
        {
            if (unit.IsNull())
            {
                playFx = null;
                playFxUL = null;
                return;
            }
            
            bool flip = CharacterInstanceView.GetFlip(unit.CurrentDirection);

            var renderer = unit.Renderer;
            var offset = new Vector3(0, 0.01f, 0);
            var spawnPositionUL = unit.transform.position + offset;
            var spawnPosition = unit.transform.position - offset;
            
            var fxConfigUL = _fxUL.Get(spawnPositionUL, flip, 0, renderer.sortingLayerName);
            var fxConfig = _fx.Get(spawnPosition, flip, 0, renderer.sortingLayerName);

            _audioPlayer.SafePlay(_mummifySfx, unit.transform);

            playFxUL = Coroutines.CoroutineHelper.StartCoroutine(FxPlayer.Play(fxConfigUL));
            playFx = Coroutines.CoroutineHelper.StartCoroutine(FxPlayer.Play(fxConfig));
        }
    }
}
