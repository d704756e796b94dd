/*
 * Holds the per-turn state one AI unit reasons with: which tiles count as its own side and which
 * as targets, how the two parties are split, and the path and attack it has chosen. SetupTeams
 * swaps the parties when the unit is mind-controlled, then fills the node lists, tents first and
 * units after, so later checks such as IsAlly(Node) and IsPlayer are plain list lookups. The
 * object is pooled: ResetElement blanks it for reuse and Dispose hands it back to StaticPooler.
 * tacticMap and agent must be assigned before SetupTeams, since filling the lists reads them.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class AiExecutionContext : IPoolable, System.IDisposable
    {
        /// <summary>
        /// Target tiles: the provoker's tiles when provoked, otherwise playerParty's tiles minus
        /// untargettable after-images, plus boss and tower tiles when mind-controlled, with the
        /// agent's own tiles removed.
        /// </summary>
        public List<Node> playerNodes = new List<Node>(20);
        /// <summary>
        /// Tiles of enemyParty's units, which IsAlly treats as the agent's side.
        /// </summary>
        public List<Node> enemyNodes = new List<Node>(20);
        public List<DelayedHit> delayedHits = new List<DelayedHit>(10);
        public SAContext specialActionContext = new SAContext();

        public TacticMapGraph tacticMap;
        
        public CharacterInstance agent;

        public CharacterParty playerParty;
        public CharacterParty enemyParty;
        public CharacterSheet afterImageSheet;
        public Status solidLight;
        public CharacterInstance provoker;
        public AttackScorer attackScorer;

        // Holds the informations on the unit's wanted path
        // If null, means that the AI doesn't want to move
        public PathContext path;
        // Holds the informations on an attack the unit wishes to perform
        public AttackContext attack;

        /// <summary>
        /// Set only through SetupTeams and cleared on reset; when true, SetupParties swaps the two
        /// parties passed in.
        /// </summary>
        public bool mindControlled
        {
            get;
            private set;
        }

        /// <summary>
        /// Both node lists are cleared before refilling, so calling this again on the same context
        /// rebuilds them rather than appending. Tents go in before units, so in the unprovoked case
        /// the final removal of the agent's tile also drops any tent or boss tile it shares.
        /// </summary>
        public void SetupTeams(bool mindControlled, CharacterParty playerParty, CharacterParty enemyParty)
        {
            this.mindControlled = mindControlled;
            SetupParties(playerParty, enemyParty);
            playerNodes.Clear();
            enemyNodes.Clear();
            
            SetupTents();
            SetupNodes();
        }

        public bool CanMove()
        {
            return agent.IsNotNull() && agent.Alive && agent.CanMove();
        }

        /// <summary>
        /// A null path means the AI chose not to move, so this returns false instead of treating it
        /// as an empty walk.
        /// </summary>
        public bool CanPerformComputedPath()
        {
            return agent.IsNotNull() && path != null && agent.CanWalk(path);
        }
        
        public bool CanAttack()
        {
            return agent.IsNotNull() && agent.Alive && agent.CanAttack();
        }

        /// <summary>
        /// CanAttack already rejects a missing or dead agent, so agent.CanAttack(attack) is only
        /// reached for a live one.
        /// </summary>
        public bool CanPerformComputedAttack()
        {
            if (CanAttack() == false) return false;
            return agent.CanAttack(attack);
        }

        /// <summary>
        /// Provocation narrows the target list to the provoker's tiles alone, as SetupNodes shows.
        /// </summary>
        public bool IsProvoked => provoker.IsNotNull();

        public bool IsProvokedBy(CharacterInstance agent)
        {
            return IsProvoked && provoker == agent;
        }

        /// <summary>
        /// Allies are the members of enemyParty as SetupParties left it; for a mind-controlled
        /// agent that is the party passed in as playerParty. With no enemyParty this returns false.
        /// </summary>
        public bool IsAlly(CharacterInstance agent)
        {
            return enemyParty.IsNotNull() && enemyParty.Instances.Contains(agent);
        }
        
        public bool IsAlly(Node node)
        {
            return enemyNodes.Contains(node);
        }
        
        public bool IsPlayer(Node node)
        {
            return playerNodes.Contains(node);
        }

        public override string ToString()
        {
            return $"{agent} Path: {path?.Target} Attack: {attack?.Pivot}";
        }

        /// <summary>
        /// After this, playerParty is always the party whose tiles become targets. A
        /// mind-controlled agent also loses its provoker, so IsProvoked is false and SetupNodes
        /// builds the full target list.
        /// </summary>
        private void SetupParties(CharacterParty playerParty, CharacterParty enemyParty)
        {
            if (mindControlled)
            {
                this.playerParty = enemyParty;
                this.enemyParty = playerParty;
                
                this.provoker = null;
            }
            else
            {
                this.playerParty = playerParty;
                this.enemyParty = enemyParty;
            }
        }

        /// <summary>
        /// enemyNodes gets every enemyParty unit's tile regardless of provocation; only the target
        /// list depends on the provoker.
        /// </summary>
        private void SetupNodes()
        {
            foreach (var enemy in enemyParty.Instances)
            {
                AddNode(enemyNodes, enemy.CurrentNode, add:true);
            }

            if (IsProvoked)
            {
                AddNode(playerNodes, provoker.CurrentNode, true);
            }
            else
            {
                foreach (var player in playerParty.Instances)
                {
                    // After-images without the solid-light status are skipped so the AI never
                    // picks them as targets.
                    if (IsUntargettableAfterImage(player)) continue;
                    AddNode(playerNodes, player.CurrentNode, add:true);
                }
                
                if (mindControlled)
                {
                    List<Node> bossNodes = new List<Node>();
                    using (tacticMap.PoolPropModules(out List<Tower> towers))
                    {
                        if (tacticMap.HasBoss())
                        {
                            tacticMap.Boss.FillNodes(tacticMap, bossNodes);
                        }
                        
                        if (towers.IsNullOrEmpty() == false)
                        {
                            // Only the first tower's nodes are taken, even if the map holds
                            // several.
                            bossNodes.AddRange(towers[0].Nodes);
                        }
                    }
                    foreach (var node in bossNodes)
                    {
                        AddNode(playerNodes, node, true);
                    }
                }
                
                // Passing false removes the agent's tile, and through AddNode every matching tile
                // of a destructible on it, so the agent is not among its own targets.
                AddNode(playerNodes, agent.CurrentNode, false);
            }
        }
        /// <summary>
        /// With add true the node is added once, nulls and duplicates skipped; with false it is
        /// removed. Either way, if the node belongs to a Destructible prop, every prop node that
        /// Match2D reports as matching it gets the same treatment.
        /// </summary>
        private void AddNode(List<Node> party, Node entity, bool add)
        {
            if (add)
            {
                party.AddNotNullNoDuplicate(entity);
            }
            else
            {
                party.Remove(entity);
            }
            // In case of a multi-tile entity, we need to check if the parameter node is on
            // the entity's root node. If not, we find the destructible and find the other root nodes
            if (entity != null && tacticMap.TryFindPropModule(entity, out Destructible destructible))
            {
                foreach (var node in destructible.Nodes)
                {
                    if (entity.Match2D(node))
                    {
                        if (add)
                        {
                            party.AddNotNullNoDuplicate(node);
                        }
                        else
                        {
                            party.Remove(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tent tiles go to playerNodes normally and to enemyNodes when mind-controlled; because
        /// the parties are swapped in that case, tents stay with the side first passed in as
        /// playerParty.
        /// </summary>
        private void SetupTents()
        {
            using (tacticMap.PoolPropModules(out List<CommunicationsTent> tents))
            {
                var party = mindControlled ? enemyNodes : playerNodes;
                foreach (var tent in tents)
                {
                    party.AddRangeNotNullNoDuplicate(tent.Nodes);
                }
            }
        }

        /// <summary>
        /// True only when the after-image sheet and solid-light status are both configured, the
        /// character uses that sheet and lacks the status. Any missing piece yields false, leaving
        /// the unit targetable.
        /// </summary>
        private bool IsUntargettableAfterImage(CharacterInstance character)
        {
            if (character.IsNull() || solidLight.IsNull() || afterImageSheet.IsNull()) return false;
            if (character.Sheet == afterImageSheet && character.HasStatus(solidLight) == false)
            {   
                return true;
            }
            return false;
        }

        public void Prepare()
        {
        }

        /// <summary>
        /// Puts the context back to a blank state for the pool. The attack is disposed before being
        /// dropped, while the path is only dereferenced.
        /// </summary>
        public void ResetElement()
        {
            tacticMap = null;
            
            agent = null;
            playerNodes.Clear();
            enemyNodes.Clear();
            delayedHits.Clear();
            specialActionContext.Reset();
            
            provoker = null;
            mindControlled = false;
            
            attackScorer = null;
            
            if (path != null)
            {
                path = null;
            }
            if (attack != null)
            {
                attack.Dispose();
                attack = null;
            }
        }

        /// <summary>
        /// The instance goes back into the pool for reuse, so callers must not touch it after
        /// disposing.
        /// </summary>
        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
