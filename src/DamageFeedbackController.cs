/*
 * Shows damage numbers through a scene-wide controller that the static FeedbackHit entry points
 * find and cache. A new hit first tries to merge into a feedback item that is still accumulating,
 * and otherwise takes a pooled item. That item stays in the accumulating list while its cumul
 * routine runs, and is then hidden and freed independently. Area damage that also hits
 * destructibles gets a second, pooled damage copy, cached per damage context and shown after the
 * main feedback starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class DamageFeedbackController : MonoBehaviour
    {
        [Serializable] private class DamageFeedbackPooler : BehaviourPooler<DamageFeedbackControllerItem>
        {
            public DamageFeedbackPooler(int count) : base(count) { }
        }

        [SerializeField] private DamageFeedbackPooler _pooler;
        private static DamageFeedbackController _instance;
        
        /// <summary>
        /// Searches the scene only while no instance is cached, and keeps the first controller
        /// found.
        /// </summary>
        private static DamageFeedbackController Instance
        {
            get
            {
                return _instance != null 
                    ? _instance 
                    : _instance = UnityEngine.Object.FindObjectOfType<DamageFeedbackController>();
            }
        }

        private List<DamageFeedbackControllerItem> CumulFeedbacks => _cumulFeedbacks ??= new List<DamageFeedbackControllerItem>(5);
        private List<DamageFeedbackControllerItem> _cumulFeedbacks;

        private Dictionary<DamageContext, DamageContext> Destructibles => _destructibles ??= new Dictionary<DamageContext, DamageContext>(10);
        private Dictionary<DamageContext, DamageContext> _destructibles;

        /// <summary>
        /// Returns null when no controller exists, so callers must tolerate a null routine.
        /// </summary>
        public static IEnumerator FeedbackHit(DamageContext damage)
        {
            DamageFeedbackController instance = Instance;
            if (instance == null)
            {
                return null;
            }
            return instance.Feedback(damage);
        }

        public static IEnumerator FeedbackHit(SEntity entity, int damage)
        {
            DamageFeedbackController instance = Instance;
            if (instance == null)
            {
                return null;
            }
            return instance.Feedback(entity, damage);
        }

        private IEnumerator Feedback(SEntity entity, int damage)
        {
            return PlayFeedback(entity, damage);
        }
        
        /// <summary>
        /// The main feedback starts immediately, while the destructible part is played and awaited
        /// in sequence. Its cache entry is then removed and its copy freed before the main feedback
        /// is awaited.
        /// </summary>
        private IEnumerator Feedback(DamageContext damage)
        {
            WaitForRentetorCoroutine feedback = CoroutineHelper.StartCoroutine(Feedback(damage, false));

            if (TryGetDestructibleDamage(damage, out DamageContext destructibleDamage))
            {
                yield return Feedback(destructibleDamage, true);
                Destructibles.Remove(damage);
                StaticPooler.Free(destructibleDamage);
            }

            yield return feedback;
        }

        /// <summary>
        /// A merged hit only waits for the existing item to stop playing and creates no new item.
        /// </summary>
        private IEnumerator Feedback(DamageContext damage, bool destructible)
        {
            if (TryCumulFeedback(damage, destructible, out DamageFeedbackControllerItem cumulFeedback))
            {
                return WaitingFeedback(cumulFeedback);
            }

            return PlayFeedback(damage, destructible);
        }

        /// <summary>
        /// The first accumulating item that accepts the damage takes it, so the list order decides
        /// which label grows.
        /// </summary>
        private bool TryCumulFeedback(DamageContext damage, bool destructible, out DamageFeedbackControllerItem cumulFeedback)
        {
            foreach (DamageFeedbackControllerItem feedbackItem in CumulFeedbacks)
            {
                if (feedbackItem.TryCumulDamage(damage, destructible))
                {
                    cumulFeedback = feedbackItem;
                    return true;
                }
            }

            cumulFeedback = null;
            return false;
        }

        private IEnumerator WaitingFeedback(DamageFeedbackControllerItem feedback)
        {
            while (feedback.IsPlaying)
            {
                yield return null;
            }
        }

        private IEnumerator PlayFeedback(SEntity entity, int damage)
        {
            DamageFeedbackControllerItem feedback = _pooler.Get();
            feedback.SetDamage(entity, damage);

            // Being listed during CumulRoutine is what lets later hits merge into this item; it is
            // unlisted before hiding starts.
            List<DamageFeedbackControllerItem> cumuls = CumulFeedbacks;
            cumuls.Add(feedback);
            yield return feedback.CumulRoutine();
            cumuls.Remove(feedback);
            
            // Hiding runs detached, so the returned routine ends before the label has faded and
            // been returned to the pool.
            CoroutineHelper.StartCoroutine(Hide(feedback));
        }

        private IEnumerator PlayFeedback(DamageContext damage, bool destructible)
        {
            DamageFeedbackControllerItem feedback = _pooler.Get();
            feedback.SetDamage(damage, destructible);

            List<DamageFeedbackControllerItem> cumuls = CumulFeedbacks;
            cumuls.Add(feedback);
            yield return feedback.CumulRoutine();
            cumuls.Remove(feedback);
            
            CoroutineHelper.StartCoroutine(Hide(feedback));
        }

        private IEnumerator Hide(DamageFeedbackControllerItem feedback)
        {
            yield return feedback.HideRoutine();
            _pooler.Free(feedback);
        }

        /// <summary>
        /// A cached copy is reused for the same damage context. Otherwise a copy is created only
        /// when the current target is not itself destructible yet still carries positive
        /// destructible damage.
        /// </summary>
        private bool TryGetDestructibleDamage(DamageContext damage, out DamageContext destructibleDamage)
        {
            if (Destructibles.TryGetValue(damage, out destructibleDamage))
            {
                return true;
            }

            // This condition allows to display the destructible part of an aoe damage.
            Attack.Target target = damage.CurrentTarget;
            if (target.TargetType != Attack.ETargetType.Destructible 
                && target.DestructibleDamage > 0)
            {
                destructibleDamage = DamageContext.Pool(damage);
                Destructibles[damage] = destructibleDamage;
                return true;
            }

            return false;
        }
    }
}
