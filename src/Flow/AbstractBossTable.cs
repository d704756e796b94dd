/*
 * Base asset for boss behaviour. It has virtual coroutine hooks for set-up (Init), reloading
 * (Restore), preparation, turn zero, and the start and end of each turn, plus IsBoss and Save.
 * Every default returns null, false or default, so a derived table overrides only what its boss
 * needs.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Characters;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class AbstractBossTable : RentetorScriptableObject
    {
        public virtual IEnumerator Init(AiController aiController, TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            return null;
        }

        public virtual IEnumerator Restore(AiController aiController, TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            return null;
        }

        public virtual IEnumerator Prepare(BossInstance boss)
        {
            return null;
        }

        public virtual IEnumerator Turn0(BossInstance boss)
        {
            return null;
        }
        
        public virtual IEnumerator TurnStart(AiController aiController, TacticMapGraph tacticMap, BossInstance boss)
        {
            return null;
        }

        public virtual IEnumerator TurnEnd(AiController aiController, TacticMapGraph tacticMap, BossInstance boss)
        {
            return null;
        }

        public virtual bool IsBoss(CharacterInstance unit)
        {
            return false;
        }

        /// <summary>
        /// Save produces a BossData and Restore accepts one; this base version returns the default
        /// value without reading the map or the boss.
        /// </summary>
        public virtual BossData Save(TacticMapGraph tacticMap, BossInstance boss)
        {
            return default;
        }
    }
}
