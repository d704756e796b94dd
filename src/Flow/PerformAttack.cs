/*
 * Runs a prepared attack as a flow transition. GetRun reads the attack context from the shared
 * reference, executes it through the attack manager, post-processes it and then tries to reveal
 * the next room. RunAttack and PostProcess are internal, so PerformSpecialAction can drive attacks
 * in separate steps and clean its action up between them. Post-process dependencies are loaded in
 * Start and released in OnDestroy. After the transition the attack context is disposed and the
 * reference is emptied, so the next attack starts from a cleared slot.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class PerformAttack : TransitionView
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] protected CharacterInstanceReference _selectedCharacter;
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackContextReference _attack;
        [SerializeField] private AttackManager _manager;
        [SerializeField] private AttackPostProcess _postProcess;

        private IEnumerator Start()
        {
            yield return _postProcess.LoadDependencies();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _postProcess.ReleaseDependencies();
        }

        internal IEnumerator RunAttack(AttackContext attack)
        {
            // Only the selected character's attack runs. A null attacker also ends the coroutine
            // here, yet GetRun still calls PostProcess afterwards.
            if (_selectedCharacter.Object != attack.Attacker || attack.Attacker == null)
            {
                yield break;
            }
            // Iterates backwards so that removing an entry does not shift the indices still to be
            // visited. Synchronization complements go back to the pool and leave the list before
            // the attack runs.
            for (int i = attack.ComplementaryAttacks.Count - 1; i >= 0; i--)
            {
                AttackContext complementaryAttack = attack.ComplementaryAttacks[i];
                if (complementaryAttack.AttackType == EAttackType.Synchronization)
                {
                    StaticPooler.Free(complementaryAttack);
                    attack.ComplementaryAttacks.Remove(complementaryAttack);
                }
            }
            SynchronizationView.Reset();
            yield return _manager.Attack(attack);
        }

        internal IEnumerator PostProcess(AttackContext attack)
        {
            yield return _postProcess.PostProcess(attack);

            // Reset comes after post-processing, so the post-process still sees the attack's
            // results.
            attack.Reset();

            yield return _flow.TryRevealNextRoom();
        }

        protected override IEnumerator GetRun()
        {
            // A plain attack is run and post-processed back to back, with nothing in between.
            AttackContext attack = _attack.SafeGetObject();
            yield return RunAttack(attack);
            yield return PostProcess(attack);
        }

        protected override void AfterTransition()
        {
            // Disposes the context and then clears the reference, so a later transition does not
            // find the same attack again.
            _attack.SafeGetObject()?.Dispose();
            _attack.SafeSetObject(null);
        }
    }
}
