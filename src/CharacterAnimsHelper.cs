/*
 * Builds the names and lookups used to pick character animations on the tactic map, and prepares
 * per-step walking data along a path. FillTables and TryGetWeaponTableId produce animation table
 * names. GetAnim turns an action name into a weapon- or vehicle-specific name with a fallback
 * list, and GetAnimWithFallbacks resolves that list and orients the result. TryAdd filters
 * oriented candidates into a list. GetWalkLineContext fills a pooled WalkLineContext from the
 * path's current position, advancing the path past jumped-over nodes; NextNodeDuration and
 * TryGetSewer give timing and sewer-drain transitions for a line.
 */
using System.Collections.Generic;
using Rentetor.Extensions.StringExt;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Holds one main animation table plus any layered tables; Valid is true as soon as either a
    /// main table or at least one layered table is present.
    /// </summary>
    internal class CharacterAnimContext
    {
        private List<CharacterAnimationsTable> _layeredAnimTables;

        public CharacterAnimationsTable MainAnimsTable;
        /// <summary>
        /// Created lazily with capacity 5, so Clear and Valid can use it without a null check.
        /// </summary>
        public List<CharacterAnimationsTable> LayeredAnimTables => _layeredAnimTables ??= new List<CharacterAnimationsTable>(5);

        public void Clear()
        {
            MainAnimsTable = null;
            LayeredAnimTables.Clear();
        }

        public bool Valid => MainAnimsTable != null || !LayeredAnimTables.IsNullOrEmpty();
    }

    public static class CharacterAnimsHelper
    {
        /// <summary>
        /// Fixed layer slots; ShouldAddGrenade accepts only layer 3.
        /// </summary>
        public static int WeaponLayerIndex => 4;
        public static int GrenadeLayerIndex => 3;

        /// <summary>
        /// Appends seven table names in a fixed under-to-over order, wrapping the prefix tables
        /// with generic FX tables, and never clears the list. A non-empty suffix is used only when
        /// CompareIgnoreCase matches "Mummy"; any other suffix adds nothing. Example: prefix "Hero"
        /// and suffix "Mummy" give MummyFxUL, HeroMummyFxUL, HeroMummyArmUL, HeroMummyBody,
        /// HeroMummyArmOL, HeroMummyFxOL, MummyFxOL.
        /// </summary>
        public static void FillTables(string prefix, string overrideSuffix, List<string> tables)
        {
            if (!overrideSuffix.IsNullOrEmpty())
            {
                if (!overrideSuffix.CompareIgnoreCase("Mummy"))
                {
                    return;
                }
                
                // The suffix is folded into the prefix here, so the five middle names carry both
                // parts, while the outer FX names use the suffix alone.
                prefix += overrideSuffix;
                tables.Add(overrideSuffix + "FxUL");
                tables.Add(prefix + "FxUL");
                tables.Add(prefix + "ArmUL");
                tables.Add(prefix + "Body");
                tables.Add(prefix + "ArmOL");
                tables.Add(prefix + "FxOL");
                tables.Add(overrideSuffix + "FxOL");

                return;
            }

            tables.Add("FxUL");
            tables.Add(prefix + "FxUL");
            tables.Add(prefix + "ArmUL");
            tables.Add(prefix + "Body");
            tables.Add(prefix + "ArmOL");
            tables.Add(prefix + "FxOL");
            tables.Add("FxOL");
        }

        /// <summary>
        /// Rejects a null animation, one without sprites, or one for another orientation. Only
        /// names containing "fx" are filtered further, and all matching is on lowercased ToString
        /// text.
        /// </summary>
        public static void TryAdd(OrientedMsAnimation anim, string orientation, string equippedWeapon, string attackerWeapon, List<OrientedMsAnimation> anims)
        {
            if (ReferenceEquals(anim, null) || anim.Sprites.IsNullOrEmpty() || anim.Orientation != orientation)
            {
                return;
            }

            string animString = anim.ToString().ToLower();
            if (animString.Contains("fx"))
            {
                // A hit effect is kept only when its name contains the attacker's weapon, and an
                // attack effect only when it contains the equipped weapon. The weapon string of
                // whichever check runs must be non-null, because ToLower is called on it.
                if (animString.Contains("hit")
                    && !anim.ToString().ToLower().Contains(attackerWeapon.ToLower()))
                {
                    return;
                }
                
                if (animString.Contains("attack")
                    && !anim.ToString().ToLower().Contains(equippedWeapon.ToLower()))
                {
                    return;
                }
            }

            // Adding through AddNotNullNoDuplicate lets repeated calls with the same animation
            // leave a single entry.
            anims.AddNotNullNoDuplicate(anim);
        }

        public static bool ShouldAddGrenade(string animName, int layerIndex)
        {
            if (layerIndex != GrenadeLayerIndex)
            {
                return false;
            }

            return string.Compare(animName, "attackGrenade", System.StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Resolves in two passes, each trying animName and then the fallbacks in the given order,
        /// and stopping at the first hit. The first pass uses only exact lookups
        /// (GetAnimNoFallback). The second pass, skipped when onlyAuthorizedFallbacks is true,
        /// repeats the same order with GetAnim. A null table or no match returns null.
        /// </summary>
        public static OrientedMsAnimation GetAnimWithFallbacks(CharacterAnimationsTable animsTable, string animName, string orientation, bool onlyAuthorizedFallbacks, params string[] fallbacks)
        {
            if (animsTable == null)
            {
                return null;
            }

            MsAnimation anim = animsTable.GetAnimNoFallback(animName);
            foreach (string fallback in fallbacks)
            {
                if (anim != null)
                {
                    break;
                }

                anim = animsTable.GetAnimNoFallback(fallback);
            }

            if (!onlyAuthorizedFallbacks)
            {
                anim ??= animsTable.GetAnim(animName);
                foreach (string fallback in fallbacks)
                {
                    if (anim != null)
                    {
                        break;
                    }

                    anim = animsTable.GetAnim(fallback);
                }
            }

            return anim?.GetOrientedAnim(orientation, true);
        }

        /// <summary>
        /// Builds the most specific name and a fallback list, comparing the action name
        /// case-insensitively. With attacker "Rifle" and equipped "Pistol": "Hit" looks up
        /// HitRiflePistol, then Hit, then HitRifle. "Death" looks up DeathRifle, then Death, then
        /// DeathRifle. "Enter" with vehicle "Tank" looks up EnterTankPistol, then EnterTank. "Idle"
        /// looks up IdlePistol, then Idle.
        /// </summary>
        public static OrientedMsAnimation GetAnim(CharacterAnimationsTable animsTable, string animName, string equippedWeapon, string attackerWeapon, string vehicle, string direction, bool onlyAuthorizedFallbacks = false)
        {
            if ((animsTable == null) || animName.IsNullOrEmpty())
            {
                return null;
            }

            string newAnimName = animName;
            string[] fallbacks = new string[0];
            string animKey = animName.ToLower();
            if ((animKey == "hit".ToLower()) || (animKey == "death".ToLower()))
            {
                // Add returns a new array here, which is why each result is assigned back to
                // fallbacks.
                fallbacks = fallbacks.Add(animName);
                newAnimName += attackerWeapon;
            }
            else if ((animKey == "exit".ToLower()) || (animKey == "enter".ToLower()))
            {
                newAnimName += vehicle;
            }

            fallbacks = fallbacks.Add(newAnimName);

            // Death names stop at the attacker weapon; every other action also gets the equipped
            // weapon appended.
            if (animKey != "death".ToLower())
            {
                newAnimName += equippedWeapon;
            }

            return GetAnimWithFallbacks(animsTable, newAnimName, direction, onlyAuthorizedFallbacks, fallbacks);
        }

        /// <summary>
        /// Returns a pooled context that the caller must Dispose to give back. The path must be
        /// non-null, since only Owner is read null-safely. The current node is captured before
        /// jumped-over nodes are consumed, while lastJump and nextNode are read afterwards, so they
        /// refer to the node actually landed on.
        /// </summary>
        public static WalkLineContext GetWalkLineContext(this PathContext path, StraightLine line, CharacterMovementConfiguration moveConfiguration)
        {
            WalkLineContext lineContext = StaticPooler<WalkLineContext>.Get();
            lineContext.owner = path?.Owner;
            lineContext.path = path;
            lineContext.line = line;
            lineContext.jump = path.HasHorizontalOrVerticalJump(path.path.CurrentIndex + 1);
            lineContext.jumpOver = path.HasJumpOver(path.path.CurrentIndex + 1, out int nextIndex, out int fromIndex);
            lineContext.current = path.path.Nodes[path.path.CurrentIndex];
            lineContext.duration = path.NextNodeDuration(moveConfiguration);
            if (lineContext.jump)
            {
                // A jump uses a fixed 8-frame duration instead of the speed-based one, and takes
                // its height curve and delta from the configuration when one is given.
                lineContext.duration = 8 * Tick.FrameDuration;
                lineContext.heightCurve = moveConfiguration?.GetJumpCurve(lineContext.path, out lineContext.delta);
            }

            if (lineContext.jumpOver)
            {
                // Calls OnReachedNode until the node after the current one is nextIndex, and adds
                // one frame to the step to cover the skipped nodes.
                while (path.path.CurrentIndex + 1 < nextIndex)
                {
                    path.path.OnReachedNode();
                }

                lineContext.duration += Tick.FrameDuration;
            }

            lineContext.lastJump = lineContext.jump && path.IsLastJump(path.path.CurrentIndex + 1);
            lineContext.nextNode = path.path.NextNode;

            return lineContext;
        }

        /// <summary>
        /// Without a configuration a step lasts 7 frames. Otherwise it lasts the inverse of speed
        /// times modifier; for example, speed 4 and modifier 0.5 give 0.5 seconds. A product of
        /// zero gives infinity under float division.
        /// </summary>
        public static float NextNodeDuration(this PathContext path, CharacterMovementConfiguration moveConfiguration)
        {
            if (!moveConfiguration.IsNotNull())
            {
                return 7 * Tick.FrameDuration;
            }

            return 1f / (moveConfiguration.MoveSpeed * path.SpeedModifier);
        }

        /// <summary>
        /// Matches only a one-step line whose two nodes are more than 1 apart and both carry a
        /// SewerDrain module. The routine comes from the entry drain; the exit drain is only
        /// checked for presence.
        /// </summary>
        public static bool TryGetSewer(this PathContext path, StraightLine line, out System.Collections.IEnumerator routine)
        {
            Pathfinding.Node startNode = path.path.Nodes[line.startIndex];
            Pathfinding.Node endNode = path.path.Nodes[line.endIndex];
            if ((line.endIndex == line.startIndex + 1)
                && (Pathfinding.NodeExtensions.Distance(startNode, endNode) > 1)
                && path.Graph.TryFindPropModule(startNode, out Props.SewerDrain sewerDrainIn)
                && path.Graph.TryFindPropModule(endNode, out Props.SewerDrain sewerDrainOut))
            {
                Pathfinding.Node destination = path.path.Nodes[line.endIndex];
                routine = sewerDrainIn.Run(path.Owner, destination, line.direction);
                return true;
            }

            routine = null;
            return false;
        }

        /// <summary>
        /// Returns false with an empty id for a blank weapon. A blank variant becomes "classic".
        /// Candidates are tried in order and the first existing table wins. Example: "classic" and
        /// "Rifle" give classicRifle and classicrifle; the other two spellings repeat these and are
        /// skipped as duplicates.
        /// </summary>
        public static bool TryGetWeaponTableId(string playerWeapon, string weaponVariant, out string id)
        {
            id = string.Empty;
            if (playerWeapon.IsNullOrWhitespace())
            {
                return false;
            }
            
            if (weaponVariant.IsNullOrWhitespace())
            {
                weaponVariant = "classic";
            }
            
            // The pooled list is returned to its pool when the using block ends, on either return
            // path.
            using (PoolableList<string>.Pool(out List<string> weaponPossibilty))
            {
                string originalWeapon = weaponVariant + playerWeapon;
                string fullLoww = weaponVariant + playerWeapon.ToLower();
                string halfLoww = weaponVariant.ToLower() + playerWeapon;
                string fullLow = originalWeapon.ToLower();
                
                weaponPossibilty.AddNotNullNoDuplicate(originalWeapon);
                weaponPossibilty.AddNotNullNoDuplicate(fullLoww);
                weaponPossibilty.AddNotNullNoDuplicate(halfLoww);
                weaponPossibilty.AddNotNullNoDuplicate(fullLow);
                
                foreach (string weaponTableNamePart in weaponPossibilty)
                {
                    if (!CharacterAnimationsTable.Exists(weaponTableNamePart))
                    {
                        continue;
                    }

                    id = weaponTableNamePart;
                    return true;
                }

                return false;
            }
        }
    }
}
