/*
 * Keeps a character's modifiers in one Modifiers aggregate, with two side lists that record which
 * entries were added with a charge budget and which were added as previews. Every add path ends in
 * Add(Modifiers) and every removal in Remove(Modifiers), so limited and preview entries sit in the
 * aggregate alongside plain ones. ConsumeCharge counts limited entries down and takes them out of
 * the aggregate when they run out. ContainsIgnorePreview briefly pulls preview entries out of the
 * aggregate to answer its query.
 */
using System.Linq;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// A modifier bundle tied to a charge type; chargeCount is mutable and is counted down in place
    /// by CharacterModifiers.ConsumeCharge.
    /// </summary>
    public class LimitedModifiers
    {
        public Modifiers mods;
        public EChargeType chargeType;
        public int chargeCount;

        public LimitedModifiers(Modifiers modifiers, EChargeType type, int charges)
        {
            mods = modifiers;
            chargeType = type;
            chargeCount = charges;
        }
    }

    public class CharacterModifiers : IModifiers
    {
        private class PreviewModifiers
        {
            public Modifiers mods;

            public PreviewModifiers(Modifiers modifiers)
            {
                mods = modifiers;
            }
        }
        private System.Collections.Generic.List<LimitedModifiers> _limitedMods;
        private System.Collections.Generic.List<PreviewModifiers> _previewMods;
        /// <summary>
        /// Both side lists are created lazily on first use.
        /// </summary>
        private System.Collections.Generic.List<LimitedModifiers> LimitedMods => _limitedMods ??= new System.Collections.Generic.List<LimitedModifiers>();
        private System.Collections.Generic.List<PreviewModifiers> PreviewMods => _previewMods ??= new System.Collections.Generic.List<PreviewModifiers>();
        internal Modifiers Modifiers { get; private set; }

        public CharacterModifiers()
        {
            Modifiers = new Modifiers();
        }
        /// <summary>
        /// Walks backwards so RemoveAt does not skip the following entry, and decrements every
        /// entry of the given type, not only the first. An entry added with 2 charges goes 2→1 on
        /// the first call and 1→0 on the second, where it leaves both the list and the aggregate.
        /// An entry added with 0 or fewer charges goes on the first call.
        /// </summary>
        public void ConsumeCharge(EChargeType chargeType)
        {
            for (int i = LimitedMods.Count - 1; i >= 0; i--)
            {
                LimitedModifiers limitedMod = LimitedMods[i];
                if (limitedMod.chargeType == chargeType)
                {
                    limitedMod.chargeCount--;
                    if (limitedMod.chargeCount <= 0)
                    {
                        LimitedMods.RemoveAt(i);
                        Remove(limitedMod.mods);
                    }
                }
            }
        }
        public void Add(Modifiers mods)
        {
            Modifiers.Add(mods);
        }
        public void Remove(Modifiers mods)
        {
            Modifiers.Remove(mods);
        }

        public void Add(Modifiers modifiers, EChargeType chargeType, int chargeCount)
        {
            LimitedModifiers limitedMod = new LimitedModifiers(modifiers, chargeType, chargeCount);
            LimitedMods.Add(limitedMod);
            Add(limitedMod.mods);
        }

        public void AddPreview(Modifiers modifiers)
        {
            PreviewModifiers previewMod = new PreviewModifiers(modifiers);
            PreviewMods.Add(previewMod);
            Add(previewMod.mods);
        }

        /// <summary>
        /// Searching from the end, only the most recently added entry matching both the instance
        /// and the charge type is removed; with no match nothing changes.
        /// </summary>
        public void Remove(Modifiers modifiers, EChargeType chargeType)
        {
            System.Collections.Generic.List<LimitedModifiers> limitedMods = LimitedMods;
            for (int i = limitedMods.Count - 1; i >= 0; i--)
            {
                LimitedModifiers limitedMod = limitedMods[i];
                if (limitedMod.mods == modifiers && limitedMod.chargeType == chargeType)
                {
                    limitedMods.RemoveAt(i);
                    Remove(modifiers);
                    return;
                }
            }
        }

        /// <summary>
        /// As with limited entries, only the latest matching preview entry is removed, and a miss
        /// changes nothing.
        /// </summary>
        public void RemovePreview(Modifiers modifiers)
        {
            System.Collections.Generic.List<PreviewModifiers> previewMods = PreviewMods;
            for (int i = previewMods.Count - 1; i >= 0; i--)
            {
                PreviewModifiers previewMod = previewMods[i];
                if (previewMod.mods == modifiers)
                {
                    previewMods.RemoveAt(i);
                    Remove(modifiers);
                    return;
                }
            }
        }

        /// <summary>
        /// The limited list is checked by reference first, so a limited entry counts as present
        /// here regardless of what the aggregate reports.
        /// </summary>
        public bool Contains(Modifiers modifiers)
        {
            foreach (LimitedModifiers limitedMod in LimitedMods)
            {
                if (limitedMod.mods == modifiers)
                {
                    return true;
                }
            }
            if (Modifiers.Contains(modifiers))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Preview entries leave the aggregate, the check runs, and they are re-added; the removal
        /// and re-adding must stay paired, or preview modifiers would be lost or doubled.
        /// </summary>
        public bool ContainsIgnorePreview(Modifiers modifiers)
        {
            ExcludePreview();
            bool contains = Contains(modifiers);
            IncludePreview();
            return contains;
        }

        public void FillLimitedModifiers(System.Collections.Generic.List<LimitedModifiers> limitedModifiers)
        {
            limitedModifiers.AddRange(LimitedMods);
        }

        /// <summary>
        /// The returned PoolableList wraps the out list, so dispose it, as with a using block, once
        /// done. The list holds the live LimitedModifiers objects, so later charge changes show
        /// through it.
        /// </summary>
        public PoolableList<LimitedModifiers> PoolLimitedModifiers(out System.Collections.Generic.List<LimitedModifiers> modifiers)
        {
            var poolable = PoolableList<LimitedModifiers>.Pool(out modifiers);
            FillLimitedModifiers(modifiers);
            return poolable;
        }

        public void FillModifiers(System.Collections.Generic.List<CharacteristicModifier> modifiers)
        {
            Modifiers.Fill(modifiers);
        }

        public PoolableList<CharacteristicModifier> PoolModifiers(out System.Collections.Generic.List<CharacteristicModifier> modifiers)
        {
            var poolable = PoolableList<CharacteristicModifier>.Pool(out modifiers);
            FillModifiers(modifiers);
            return poolable;
        }

        private void IncludePreview()
        {
            foreach (PreviewModifiers mod in PreviewMods)
            {
                Add(mod.mods);
            }
        }
        private void ExcludePreview()
        {
            foreach (PreviewModifiers mod in PreviewMods)
            {
                Remove(mod.mods);
            }
        }
    }
}
