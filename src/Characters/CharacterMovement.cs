/*
 * Tracks a character's movement budget: action points, each spent by one move, a pool of movement
 * points that path costs draw on, and a queue of bonus movements used once action points run out.
 * SetPath charges the path cost, spends one point or bonus, then plays the walk on the view. Spent
 * bonuses are kept so RevertBonusMovement can put the latest back at the front.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions.Logging;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Characters
{
    public class CharacterMovement : MonoBehaviour
    {
        [SerializeField] private CharacterInstanceView _view;

        private int _movementActionPoints;
        private int _movementPoints;
        /// <summary>
        /// Bonuses are used from the front; spent ones move to ConsumedBonuses.
        /// </summary>
        private List<int> _bonusMovements;
        private List<int> _consumedBonuses;
        private List<int> BonusMovements => _bonusMovements ??= new List<int>(10);
        private List<int> ConsumedBonuses => _consumedBonuses ??= new List<int>(10);

        public int ActionPoints => _movementActionPoints;

        /// <summary>
        /// With 0 action points and bonuses [3, 2], the budget is 3 whatever the movement points
        /// hold.
        /// </summary>
        public int MovementPoints =>
            _movementActionPoints <= 0 && !BonusMovements.IsNullOrEmpty()
                ? BonusMovements[0]
                : _movementPoints; //if there's no action point, but there's bonus movement, get the bonus

        public bool HasBonusMovement => !BonusMovements.IsNullOrEmpty();
        public IReadOnlyList<int> BonusMovementPoints => BonusMovements;

        public void SetNode(Node node)
        {
            _view.SetNode(node, true);
        }

        public bool CanMove()
        {
            // Any positive bonus allows a move even with no action points left.
            foreach (int bonus in BonusMovements)
            {
                if (bonus > 0) return true; //if there's any bonus, let's move
            }

            if (_movementActionPoints <= 0) return false;
            return MovementPoints > 0; //if you dont have movement points, you cant move
        }

        public bool CanWalk(PathContext path)
        {
            // A path is refused when null, negative in distance, unaffordable, or when no action
            // point or bonus is left.
            if (path == null || path.Distance < 0 || (_movementActionPoints <= 0 && BonusMovements.IsNullOrEmpty()) || MovementPoints < path.Cost)
            {
                return false; //0 is allowed for self selection
            }

            if (path.Distance == 0) //Revert or stay in place
            {
                // A zero-distance path is accepted only when it changes facing.
                EDirection endDir = path.GetFinalDirection();
                EDirection startDir = path.GetStartDirection();
                if (endDir == startDir) return false;
            }

            return true;
        }

        public void ConsumeMovementPoint()
        {
            // Bonuses are spent only after action points reach zero.
            if (_movementActionPoints <= 0 && !BonusMovements.IsNullOrEmpty())
            {
                int bonus = BonusMovements.RemoveAtAndGet(0);
                ConsumedBonuses.Add(bonus);
                return;
            }

            _movementActionPoints--;
        }

        public void SetMovementActionPoints(int movementActionPoints)
        {
            _movementActionPoints = movementActionPoints;
        }
        
        public void SetMovementPoints(int movementActionPoints, int movementPoints)
        {
            _movementActionPoints = movementActionPoints;
            _movementPoints = movementPoints;
        }

        public void ClearBonuses()
        {
            BonusMovements.Clear();
            ConsumedBonuses.Clear();
        }

        public void RevertBonusMovement()
        {
            if(ConsumedBonuses.IsNullOrEmpty()) return;
            // Undo is last-in first-out: bonuses [3, 2], spend gives [2], revert gives [3, 2]
            // again.
            int bonus = ConsumedBonuses.RemoveAndGetLast();
            BonusMovements.Insert(0, bonus);
        }

        public void AddBonusMovement(int bonus)
        {
            BonusMovements.Add(bonus);
        }

        public IEnumerator SetPath(PathContext path)
        {
            // The cost always comes off the movement points, even when a bonus pays for the step.
            _movementPoints -= path.Cost;
            ConsumeMovementPoint();
            yield return _view.WalkPath(path);
        }
    }
}
