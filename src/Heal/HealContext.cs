/*
 * A pooled record of a pending heal, pairing a target character with an amount. Pool takes an
 * instance from StaticPooler and fills it, and Dispose hands it back. ResetElement clears both
 * fields to null and zero.
 */
using System;
using JetBrains.Annotations;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Heal
{
    public class HealContext : IPoolable, IDisposable
    {
        public int HealAmount { get; private set; }
        public CharacterInstance Target { get; private set; }
        
        public static HealContext Pool(CharacterInstance target, int healAmout)
        {
            HealContext healContext = StaticPooler<HealContext>.Get();
            healContext.Reset(target, healAmout);
            return healContext;
        }
        
        public void Reset()
        {
            Target = null;
            HealAmount = 0;
        }

        public void Reset(CharacterInstance target, int healAmount)
        {
            Target = target;
            HealAmount = healAmount;
        }

        public void Prepare() { }
        public void ResetElement() => Reset();
        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
