/*
 * Fills a health-bar damage preview: numeric targets receive the health, damage and reduction
 * values, and stacked RectTransform segments are placed along the bar through their anchors. Setup
 * moves a running health value down through damage, synchronized-attack damage and damage
 * reduction, then back up through the cover and surge amounts. Each step's segment spans from the
 * previous value to the new one. DrawBar turns such a value interval into normalized horizontal
 * anchors.
 */
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class DamagePreviewView : MonoBehaviour
    {
        [SerializeField]
        private IntTarget _health;
        [SerializeField]
        private IntTarget _maxHealth;
        [SerializeField]
        private IntTarget _finalHealth;
        [SerializeField]
        private RectTransform _ratioHealthBar;

        [SerializeField]
        private BoolTarget _willDie;
        [SerializeField]
        private BoolTarget _isFirstHit;

        [SerializeField]
        private BoolTarget _hasDamage;
        [SerializeField]
        private IntTarget _damage;
        [SerializeField]
        private RectTransform _ratioDamageBar;

        [SerializeField]
        private BoolTarget _hasSyncDamage;
        [SerializeField]
        private IntTarget _syncDamage;
        [SerializeField]
        private RectTransform _ratioMergedSyncsDamageBar;
        
        [SerializeField]
        private BoolTarget _hasDamageReduction;
        [SerializeField]
        private IntTarget _reduction;
        [SerializeField]
        private RectTransform _ratioReductionBar;

        [SerializeField]
        private IntTarget _coverReduction;
        [SerializeField]
        private BoolTarget _hasCoverDamageReduction;
        [SerializeField]
        private RectTransform _ratioReductionCoverBar;

        [SerializeField]
        private BoolTarget _hasSurgeDamageReduction;
        [SerializeField]
        private IntTarget _surgeReduction;
        [SerializeField]
        private RectTransform _ratioReductionSurgeBar;

        public void Clear()
        {
        }

        public void Setup(int current, int max, AttackDamagePreview.SAttackDamagePreview damagePreview)
        {
            // old and newValue track the running health, and each segment covers the range between
            // them. Example with max 100, current 80, damage 30, sync 10, damageReduction 0, cover
            // 5 and surge 0: health 0–0.8, damage 0.5–0.8, sync 0.4–0.5, an empty reduction
            // segment at 0.4, cover 0.4–0.45, an empty surge segment at 0.45, and a final health
            // of 45.
            int old = 0;
            int newValue = current;
            _health.SafeSetValueIfChange(current);
            _maxHealth.SafeSetValueIfChange(max);
            DrawBar(_ratioHealthBar, 0, max, old, newValue);

            old = newValue;
            newValue -= damagePreview.damage;

            _hasDamage.SafeSetValueIfChange(damagePreview.damage > 0);
            _damage.SafeSetValueIfChange(damagePreview.damage);
            DrawBar(_ratioDamageBar, 0, max, old, newValue);

            old = newValue;
            newValue -= damagePreview.syncAttacksDamage;

            _hasSyncDamage.SafeSetValueIfChange(damagePreview.syncAttacksDamage > 0);
            _syncDamage.SafeSetValueIfChange(damagePreview.syncAttacksDamage);
            DrawBar(_ratioMergedSyncsDamageBar, 0, max, old, newValue);

            old = newValue;
            newValue -= damagePreview.damageReduction;

            _hasDamageReduction.SafeSetValueIfChange(damagePreview.damageReduction > 0);
            _reduction.SafeSetValueIfChange(damagePreview.damageReduction);
            DrawBar(_ratioReductionBar, 0, max, old, newValue);

            old = newValue;
            // Cover and surge amounts are added rather than subtracted, so their segments extend
            // to the right of the point reached after the reduction step.
            newValue += damagePreview.damageReductionCover;

            _hasCoverDamageReduction.SafeSetValueIfChange(damagePreview.damageReductionCover > 0);
            _coverReduction.SafeSetValueIfChange(damagePreview.damageReductionCover);
            DrawBar(_ratioReductionCoverBar, 0, max, old, newValue);

            old = newValue;
            newValue += damagePreview.damageReductionSurge;

            _hasSurgeDamageReduction.SafeSetValueIfChange(damagePreview.damageReductionSurge > 0);
            _surgeReduction.SafeSetValueIfChange(damagePreview.damageReductionSurge);
            DrawBar(_ratioReductionSurgeBar, 0, max, old, newValue);

            _willDie.SafeSetValueIfChange(damagePreview.willDie);
            _isFirstHit.SafeSetValueIfChange(damagePreview.isFirstHit);

            // Intermediate values may fall outside 0..max, and only the reported final health is
            // clamped. For example, 20 health minus 35 damage gives -15, which is shown as 0.
            newValue = Mathf.Clamp(newValue, 0, max);
            _finalHealth.SafeSetValueIfChange(newValue);
        }

        /// <summary>
        /// Sets the bar's horizontal anchors to the span between from and to, normalized over
        /// min..max and clamped to 0..1, while the vertical anchors cover the full height. from and
        /// to may come in either order: from 80 to 50 on 0..100 gives anchors 0.5 to 0.8.
        /// </summary>
        public static void DrawBar(RectTransform bar, int min, int max, int from, int to)
        {
            // An unassigned bar is skipped without error.
            if (bar.IsNull())
            {
                return;
            }

            // Stored as a float so the ratios below use floating-point division.
            float max2Min = max - min;

            // An empty range would divide by zero, so the bar fills its whole parent instead.
            if (max2Min == 0)
            {
                bar.SafeSetAnchorMin(new Vector2(0f, 0f));
                bar.SafeSetAnchorMax(new Vector2(1f, 1f));
                return;
            }

            int sortedFrom = Mathf.Min(from, to);
            int sortedTo = Mathf.Max(from, to);

            float ratioMin = Mathf.Clamp01((sortedFrom - min) / max2Min);
            float ratioMax = Mathf.Clamp01((sortedTo - min) / max2Min);
            bar.SafeSetAnchorMin(new Vector2(ratioMin, 0));
            bar.SafeSetAnchorMax(new Vector2(ratioMax, 1));
        }
    }
}
