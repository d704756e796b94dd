/*
 * Shows who made a delayed hit. When the attacker is the boss's dummy character, it fills the boss
 * UI and takes the boss module weapon matching the hit's sheet. Otherwise it uses the attacker's
 * equipped weapon. The unit UI is filled while that weapon is temporarily overridden.
 */
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    internal class DelayedHitAttackerView : DelayedHitUiElement
    {
        [SerializeField]
        private TacticMapFlowManager _flow;

        [SerializeField]
        private CharacterInstanceUI _unitUi;

        [SerializeField]
        private BossInstanceUI _bossUi;

        protected override void SetUp(DelayedHit instance)
        {
            // A null hit leaves whatever was shown before.
            if (instance == null) return;

            Get(instance, out var boss, out var weapon);

            if (_unitUi.IsNotNull())
            {
                // The override is disposed right after SetInstance, so it lasts only while the UI
                // reads the attacker.
                using (OverrideWeaponScope.Pool(instance.attacker, weapon))
                {
                    _unitUi.SetInstance(instance.attacker);
                }
            }

            if (_bossUi.IsNotNull())
            {
                _bossUi.SetInstance(boss);
            }
        }

        private void Get(DelayedHit instance, out BossInstance boss, out WeaponInstance weapon)
        {
            if (_flow.TacticMap.HasBoss() && _flow.TacticMap.Boss.DummyCharacter == instance.attacker)
            {
                boss = _flow.TacticMap.Boss;
                weapon = boss.MainModule.GetWeapon(instance.weaponSheet);
            }
            else
            {
                boss = null;
                weapon = instance.attacker.EquippedWeapon;
            }
        }
    }
}
