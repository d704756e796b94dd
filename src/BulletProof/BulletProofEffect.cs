/*
 * Stores one inspector-configured set of values keyed to an Ability: a revive time by mission, a
 * health after revive, a dodge bonus and a feedback string. Each value is exposed read-only. The
 * class is serializable rather than an asset, so a list inside another asset can hold many of
 * them.
 */
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.BulletProof
{
    [System.Serializable]
    public class BulletProofEffect
    {
        // ==============================================================================================================
        #region Inspector
        [SerializeField] private Ability _ability = null;
        
        [SerializeField] private int _reviveTimeByMission = 1;
        [SerializeField] private int _healthAfterRevive = 1;
        [SerializeField] private int _dodgeBonus = 6;
        [SerializeField] private string _feedbackText = "BulletProof";

        #endregion

        // ==============================================================================================================
        #region Accessors

        public Ability Ability => _ability;
        /// <summary>
        /// Nothing in this class writes these fields after deserialization, so each getter returns
        /// the inspector value.
        /// </summary>
        public int ReviveTimeByMission => _reviveTimeByMission;
        public int HealthAfterRevive => _healthAfterRevive;
        public int DodgeBonus => _dodgeBonus;
        public string FeedbackText => _feedbackText;

        #endregion
    }
}
