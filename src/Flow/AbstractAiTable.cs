/*
 * Base asset for AI behaviour tables, where every hook is virtual so a derived table overrides
 * only the steps it needs. By default the coroutine hooks return null, the predicates return false
 * and Clear does nothing. An unmodified table therefore answers no to every question and supplies
 * no coroutine.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class AbstractAiTable : RentetorScriptableObject
    {
        /// <summary>
        /// Most hooks take the shared AiExecutionContext, while the per-enemy hooks take a
        /// CharacterInstance instead.
        /// </summary>
        public virtual IEnumerator ComputePath    (AiExecutionContext context)    { return null;    }
        public virtual IEnumerator ComputeAttack  (AiExecutionContext context)    { return null;    }
        
        public virtual bool        TryGetDelayedHits     (AiExecutionContext context)    { return false;    }
        public virtual bool        AttackAfterDelayedHit (CharacterInstance  enemy)      { return false;    }
        public virtual bool        TryGetSpecialAction   (AiExecutionContext context)    { return false;    }
        public virtual bool        AttacksBeforeMoving   (CharacterInstance  enemy)      { return false;    }
        public virtual IEnumerator InitEnemy             (CharacterInstance  enemy)      { return null;    }
        public virtual IEnumerator BeforeMove            (AiExecutionContext context)    { return null;    }
        public virtual IEnumerator TurnEnd               (AiExecutionContext context)    { return null;    }

        public virtual void Clear(AiExecutionContext context) {}
    }
}
