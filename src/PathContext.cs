/*
 * Describes a movement path on the tactic map: the node list, plus segments recorded as node
 * indices into it, namely straight lines, jumps, climbs and drops. Cost is the path cost minus the
 * sum of jump bonuses, and Surge adds momentum unless surge gain has been blocked. Per-index
 * queries such as HasJumpOver or IsLastJump let movement code pick the animation for each node.
 * Pop and Trim shorten the path from its end and shrink or free the last segment of each kind.
 * Segments and contexts come from StaticPooler, and Dispose returns the context itself to the
 * pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DTTools;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;
using static Rentetor.ValleLia.TacticMap.PathContextExtensions;

namespace Rentetor.ValleLia.TacticMap
{
	/// <summary>
	/// A run of nodes from startIndex to endIndex in one direction; length counts tiles, including
	/// the gaps between nodes that are not adjacent.
	/// </summary>
	public class StraightLine : IPoolable
	{
		public int startIndex;
		public int endIndex;
		public EDirection direction;
		public int length;

		public override string ToString()
		{
			return $"{startIndex} -> {endIndex} {direction}";
		}

		public void Prepare()
		{

		}

		public void ResetElement()
		{
			// The -1 indices mark a pooled segment as unused until its creator fills them in.
			startIndex = -1;
			endIndex = -1;
			direction = EDirection.none;
			length = 0;
		}
	}

	public class Climb : IPoolable
	{
		public int from;
		public int to;
		public int delta;

		public override string ToString()
		{
			return $"{from} -> {to} ({delta})";
		}

		public void Prepare()
		{
			
		}

		public void ResetElement()
		{
			from = -1;
			to = -1;
			delta = 0;
		}
	}

	public class Drop : IPoolable
	{
		public int from;
		public int to;
		public int delta;

		public override string ToString()
		{
			return $"{from} -> {to} ({delta})";
		}

		public void Prepare()
		{
			
		}

		public void ResetElement()
		{
			from = -1;
			to = -1;
			delta = 0;
		}
	}

	public class Jump : IPoolable
	{
		public int from;
		public int to;
		/// <summary>
		/// Cost refund for this jump; PathContext.Bonus adds these up and Cost subtracts the total.
		/// </summary>
		public int bonus;

		public override string ToString()
		{
			return $"{from} -> {to} ({bonus})";
		}

		public void Prepare()
		{
			
		}

		public void ResetElement()
		{
			from = -1;
			to = -1;
			bonus = -1;
		}
	}

	/// <summary>
	/// Frame counts and an optional animation name for one phase of a jump; Reset brings every
	/// field back to zero or null.
	/// </summary>
	public class JumpAnimOverride
	{
		public int waitBefore = 0;
		public string animationOverride = null;
		public int waitAfterJumpEnd = 0;
		public int skipJumpFramesStart = 0;
		public int skipJumpFramesEnd = 0;

		public void Reset()
		{
			waitBefore = 0;
			animationOverride = null;
			waitAfterJumpEnd = 0;
			skipJumpFramesStart = 0;
			skipJumpFramesEnd = 0;
		}
	}

	public class JumpAnimationContext : IPoolable
	{
		public JumpAnimOverride before = new JumpAnimOverride();
		public JumpAnimOverride jumpAnimOverride = new JumpAnimOverride();
		public JumpAnimOverride after = new JumpAnimOverride();

		public void Prepare()
		{
			
		}

		public void ResetElement()
		{
			before.Reset();
			jumpAnimOverride.Reset();
			after.Reset();
		}
	}

	public class PathContext : IPoolable, IDisposable
	{
		/// <summary>
		/// Preallocated for 100 nodes; Reset clears this list instead of replacing it, so a pooled
		/// context reuses its storage.
		/// </summary>
		public NodePath path = new NodePath(new List<Node>(100));
		private TacticMapGraph _graph;

		private List<StraightLine> _lines;
		private List<Climb> _climbs;
		private List<Drop> _drops;
		private List<Jump> _jumps;

		public Node Origin => path?.Nodes?.SafeGet(0);
		public Node Target => path?.Nodes?.Last();
		public CharacterInstance Owner { get; private set; }
		public TacticMapGraph Graph => _graph;

		public int Bonus
		{
			get
			{
				int bonus = 0;
				foreach (Jump jump in Jumps)
				{
					bonus += jump.bonus;
				} 

				return bonus;
			}
		}
		
		public int Momentum { get; private set; } = 0;
		
		public bool IsBonusMovement { get; private set; }

		/// <summary>
		/// E.g. a path cost of 7 with one jump of bonus 2 gives a Cost of 5; with no path, Cost is
		/// minus the bonus.
		/// </summary>
		public int Cost => (path?.Cost ?? 0) - Bonus;

		public int Distance => path?.Distance ?? 0;

		public List<StraightLine> Lines
		{
			get 
			{
				// The segment lists are created on first access, so these properties never return
				// null.
				return _lines ??= new List<StraightLine>(10);
			}
		}

		public List<Climb> Climbs
		{
			get 
			{
				return _climbs ??= new List<Climb>(10);
			}
		}

		public List<Drop> Drops
		{
			get 
			{
				return _drops ??= new List<Drop>(10);
			}
		}

		public List<Jump> Jumps
		{
			get 
			{
				return _jumps ??= new List<Jump>(10);
			}
		}

		public bool IgnoreAnimations { get; private set; }
		public float SpeedModifier { get; private set; } = 1f;

		/// <summary>
		/// E.g. a bonus of 2 and a momentum of 3 give a Surge of 5, or 0 once PreventSurgeGain has
		/// run.
		/// </summary>
		public int Surge => NoSurge ? 0 : Bonus + Momentum;

		public bool NoSurge { get; private set; }

		public bool SpecialAction { get; set; }

		/// <summary>
		/// Returns every field to its default so a pooled context carries nothing from its last
		/// use; the segment lists are emptied through FreeAndClear.
		/// </summary>
		internal void Reset()
		{
			Owner = null;
			_graph = null;
			Lines.FreeAndClear();
			Climbs.FreeAndClear();
			Drops.FreeAndClear();
			Jumps.FreeAndClear();
			path.Clear();
			IgnoreAnimations = false;
			SpeedModifier = 1f;

			Momentum = 0;
			NoSurge = false;
			SpecialAction = false;
		}

		internal IEnumerator PostProcess()
		{
			return _graph.PostProcess(this);
		}
		
		public void SetOwner(CharacterInstance character)
		{
			Owner = character;
			// IsBonusMovement is fixed when the owner is set; a null owner gives false.
			IsBonusMovement = Owner.IsNotNull() && Owner.IsBonusMove();
		}

		public void SetGraph(TacticMapGraph graph)
		{
			_graph = graph;
		}

		public void AddLine(int start, int end, EDirection direction)
		{
			StraightLine line = StaticPooler<StraightLine>.Get();
			line.startIndex = start;
			line.endIndex = end;
			line.direction = direction;

			// Length starts at the node count and adds each gap beyond one tile, e.g. start 2 and
			// end 4 give 3, and if nodes 3 and 4 are 2 apart the length becomes 4.
			int length = end - start + 1;
			for (int i = start; i < end; i++)
			{
				Node current = path.Nodes[i];
				Node next = path.Nodes[i + 1];
				int distance = current.Distance(next) - 1;
				length += distance;
			} 

			line.length = length;

			Lines.Add(line);
		}

		internal void AddJump(int start, int end, int bonus)
		{
			Jump jump = StaticPooler<Jump>.Get();
			jump.from = start;
			jump.to = end;
			jump.bonus = bonus;

			Jumps.Add(jump);
		}

		internal void AddClimb(int start, int end, int delta)
		{
			Climb climb = StaticPooler<Climb>.Get();
			climb.from = start;
			climb.to = end;
			climb.delta = delta;

			Climbs.Add(climb);
		}

		internal void AddDrop(int start, int end, int delta)
		{
			Drop drop = StaticPooler<Drop>.Get();
			drop.from = start;
			drop.to = end;
			drop.delta = delta;

			Drops.Add(drop);
		}

		internal int GetMaxClimb()
		{
			int max = 0;
			// Starts at 0, so a path with no climbs, or only negative deltas, reports 0.
			for (int i = 0, c = Climbs.Count; i < c; i++)
			{
				max = Mathf.Max(max, _climbs[i].delta);
			}

			return max;
		}

		internal bool HasJumpOver(int nodeIndex, out int to, out int from)
		{
			foreach (Jump jump in Jumps)
			{
				// A jump covers every index strictly between its ends, e.g. a jump from 3 to 6
				// covers 4 and 5.
				if(jump.from < nodeIndex && jump.to > nodeIndex)
				{
					to = jump.to;
					from = jump.from;
					return true;
				}

				// A one-step jump has no index strictly inside it, so its landing index counts
				// instead: a jump from 3 to 4 matches index 4.
				if(jump.to - jump.from == 1 && jump.from < nodeIndex && jump.to == nodeIndex)
				{
					to = jump.to;
					from = jump.from;
					return true;
				}
			}

			// Both outputs are zero when no jump matches.
			to = from = 0;
			return false;
		}

		internal bool HasHorizontalOrVerticalJump(int nodeIndex)
		{
			if (HasJumpOver(nodeIndex, out _, out _)) return true;

			foreach (Drop drop in Drops)
			{
				if(drop.to == nodeIndex) return true;
			}

			foreach (Climb climb in Climbs)
			{
				if(climb.to == nodeIndex) return true;
			}

			return false;
		}

		internal bool TryGetAnimationContext(int nodeIndex, out JumpAnimationContext animationContext)
		{
			animationContext = null;

			// When several segments match, the last match wins, and a matching climb replaces a
			// drop's context.
			foreach (Drop drop in Drops)
			{
				if(drop.to == nodeIndex
				&& path.Nodes.TryGet(drop.to, out var node)
				&& Graph.TryFindPropModuleGeneric(node, out IDrop dropProp))
				{
					animationContext = dropProp.GetJumpAnimationContext();
				}
			}
			
			foreach (Climb climb in Climbs)
			{
				// A climb matches when it starts at the previous index and takes its prop from
				// that start node, while a drop takes its prop from the node it lands on.
				if(climb.from == nodeIndex - 1 
				&& path.Nodes.TryGet(climb.from, out var node)
				&& Graph.TryFindPropModuleGeneric(node, out IClimb climbProp))
				{
					animationContext = climbProp.GetJumpAnimationContext();
				}
			}

			return animationContext != null;
		}
		
		internal bool HasVerticalJumpTo(int nodeIndex)
		{
			foreach (Drop drop in Drops)
			{
				if(drop.to == nodeIndex) return true;
			}

			foreach (Climb climb in Climbs)
			{
				if(climb.to == nodeIndex) return true;
			}

			return false;
		}

		internal bool HasJumpFrom(int nodeIndex, out int jumpLength)
		{
			foreach (Jump jump in Jumps)
			{
				if(jump.from == nodeIndex)
				{
					jumpLength = jump.to - jump.from;
					return true;
				}
			}

			jumpLength = 0;
			return false;
		}

		internal bool HasJumpTo(int nodeIndex)
		{
			foreach (Jump jump in Jumps)
			{
				if(jump.to == nodeIndex) return true;
			}
			
			// An index also counts as a jump target when a drop or climb lands on it.
			return HasVerticalJumpTo(nodeIndex);
		}

		/// <summary>
		/// True when no drop or climb lands after nodeIndex and no jump starts at or after it, e.g.
		/// with a jump from 5, index 5 gives false and index 6 gives true.
		/// </summary>
		internal bool IsLastJump(int nodeIndex)
		{
			foreach (Drop drop in Drops)
			{
				if(drop.to > nodeIndex) return false;
			}

			foreach (Climb climb in Climbs)
			{
				if(climb.to > nodeIndex) return false;
			}

			foreach (Jump jump in Jumps)
			{
				if(jump.from >= nodeIndex) return false;
			}
			
			return true;
		}

		/// <summary>
		/// True if any climb ends at nodeIndex, whatever its position among the climbs.
		/// </summary>
		internal bool IsLastClimb(int nodeIndex)
		{
			foreach (Climb climb in Climbs)
			{
				if(climb.to == nodeIndex) return true;
			}

			return false;
		}

		internal void SetMomentum(int momentum)
		{
			Momentum = momentum;
		}

		/// <summary>
		/// Sets NoSurge and returns its new value, which is always true.
		/// </summary>
		internal bool PreventSurgeGain() => NoSurge = true;

		public int GetTotalDrop()
		{
			int drop = 0;
			foreach (Drop d in Drops)
			{
				drop += d.delta;
			}

			return drop;
		}

		public void Pop()
		{
			// After the removal the node count equals the old last index, e.g. with 6 nodes index
			// 5 goes and removedIndex is 5; each helper below compares it with its own segment's
			// end.
			path.Nodes.RemoveLast();
			path.ComputeCost();
			int removedIndex = path.Nodes.Count;
			PopLastLine(removedIndex);
			PopLastJump(removedIndex);
			PopLastClimb(removedIndex);
			PopLastDrop(removedIndex);
		}

		public void Trim()
		{
			// Pops nodes until Cost is within the owner's movement points and not negative, or
			// until the path is empty; Owner must be set before calling.
			while((Cost > Owner.MovementPoints || Cost < 0)
			&& !path.Nodes.IsNullOrEmpty())
			{
				Pop();
			}
		}

		public void SetIgnoreAnimations()
		{
			IgnoreAnimations = true;
		}

		public void SetSpeedModifer(float modifier)
		{
			SpeedModifier = modifier;
		}

		public override string ToString()
		{
			return $"Owner: {Owner} | Target: {path?.Nodes?.Last()} | Distance: {Distance}";
		}

		private void PopLastLine(int removedIndex)
		{
			// The last line always loses one end index and recomputes its length as AddLine does;
			// a line shrunk to a single index is removed and returned to the pool.
			var line = Lines.Last();
			if (line != null)
			{
				line.endIndex--;
				int length = line.endIndex - line.startIndex + 1;
				for (int i = line.startIndex; i < line.endIndex; i++)
				{
					length += path.Nodes[i].Distance(path.Nodes[i + 1]) - 1;
				}
				line.length = length;
				if (line.startIndex == line.endIndex)
				{
					Lines.RemoveLast();
					StaticPooler.Free(line);
				}
			}
		}

		private void PopLastJump(int removedIndex)
		{
			var jump = Jumps.Last();
			if (jump != null && removedIndex == jump.to)
			{
				jump.to--;
				// Each landing step removed also takes one point of bonus, never going below zero.
				if (jump.bonus > 0) jump.bonus--;
				if (jump.to == jump.from)
				{
					Jumps.RemoveLast();
					StaticPooler.Free(jump);
				}
			}
		}

		private void PopLastClimb(int removedIndex)
		{
			var climb = Climbs.Last();
			if (climb != null && removedIndex == climb.to)
			{
				climb.to--;
				if (climb.to == climb.from)
				{
					Climbs.RemoveLast();
					StaticPooler.Free(climb);
				}
			}
		}

		private void PopLastDrop(int removedIndex)
		{
			var drop = Drops.Last();
			if (drop != null && removedIndex == drop.to)
			{
				drop.to--;
				if (drop.to == drop.from)
				{
					Drops.RemoveLast();
					StaticPooler.Free(drop);
				}
			}
		}

		public void Prepare()
		{
			
		}

		public void ResetElement()
		{
			Reset();
		}

		/// <summary>
		/// Hands this context back to StaticPooler, so the caller must not use it afterwards.
		/// </summary>
		public void Dispose()
		{
			StaticPooler.Free(this);
		}
	}

	public static class PathContextExtensions
	{
		public static bool HasAnyJump(this PathContext path)
		{
			if(path == null) return false;
			return !path.Jumps.IsNullOrEmpty()
				|| !path.Climbs.IsNullOrEmpty()
				|| !path.Drops.IsNullOrEmpty();
		}

		public static PathContext PoolCopy(this PathContext path)
		{
			// Builds a pooled copy with every segment copied into a new pooled object, so freeing
			// the copy leaves the source's segments alone.
			PathContext copy = StaticPooler<PathContext>.Get();
			// IsBonusMovement is recomputed from the owner; IgnoreAnimations, SpeedModifier,
			// NoSurge and SpecialAction are not copied and keep their defaults.
			copy.SetOwner(path.Owner);
			copy.SetGraph(path.Graph);
			copy.path.Nodes.AddRangeNotNullNoDuplicate(path.path.Nodes);

			foreach (StraightLine line in path.Lines)
			{
				copy.Lines.Add(line.PoolCopy());
			}

			foreach (Climb c in path.Climbs)
			{
				copy.Climbs.Add(c.PoolCopy());
			}

			foreach (Jump jump in path.Jumps)
			{
				copy.Jumps.Add(jump.PoolCopy());
			}

			foreach (Drop drop in path.Drops)
			{
				copy.Drops.Add(drop.PoolCopy());
			}

			copy.SetMomentum(path.Momentum);
			// Cost has the bonus already taken off, so adding Bonus back stores the raw cost, e.g.
			// a source Cost of 5 with bonus 2 stores 7, and the copied jumps bring copy.Cost back
			// to 5.
			copy.path.SetCost(path.Cost + path.Bonus);
			return copy;
		}

		public static StraightLine PoolCopy(this StraightLine line)
		{
			StraightLine copy = StaticPooler<StraightLine>.Get();
			copy.startIndex = line.startIndex;
			copy.endIndex = line.endIndex;
			copy.direction = line.direction;
			copy.length = line.length;
			return copy;
		}

		public static Climb PoolCopy(this Climb climb)
		{
			Climb copy = StaticPooler<Climb>.Get();
			copy.from = climb.from;
			copy.to = climb.to;
			copy.delta = climb.delta;
			return copy;
		}

		public static Jump PoolCopy(this Jump jump)
		{
			Jump copy = StaticPooler<Jump>.Get();
			copy.from = jump.from;
			copy.to = jump.to;
			copy.bonus = jump.bonus;
			return copy;
		}

		public static Drop PoolCopy(this Drop drop)
		{
			Drop copy = StaticPooler<Drop>.Get();
			copy.from = drop.from;
			copy.to = drop.to;
			copy.delta = drop.delta;
			return copy;
		}

		public static EDirection GetFinalDirection(this PathContext path)
		{
			if(path == null) return EDirection.none;
			// Uses the last line's direction first, then the direction from the second-last node
			// to the last node, and finally the owner's facing.
			var lastStraightLine = path.Lines.Last();
			if(lastStraightLine != null) return lastStraightLine.direction;
			
			Node maybeTarget = path.path.Nodes.Last();
			Node maybeOrigin = path.path.Nodes.SafeGet(path.path.Nodes.SafeCount() - 2);
			if(maybeTarget != null && maybeOrigin != null && maybeTarget != maybeOrigin) 
			{
				return maybeTarget.DirectionFromNotAligned(maybeOrigin);
			}

			return GetStartDirection(path);
		}

		public static EDirection GetFirstDirection(this PathContext path)
		{
			if (path == null || path.Lines.IsNullOrEmpty() || path.Lines[0] == null) return GetStartDirection(path);
			return path.Lines[0].direction;
		}

		public static EDirection GetStartDirection(this PathContext path)
		{
			if(path == null || path.Owner.IsNull()) return EDirection.none;
			return path.Owner.CurrentDirection;
		}
		
		public static void SetFinalDirection(this PathContext path, EDirection direction)
		{
			if (path.GetFinalDirection() == direction) return;
			var lastStraightLine = path.Lines.Last();
			
			// A new line is added unless the last line covers a single index, so a facing change
			// is stored without altering the direction of a real run.
			if (lastStraightLine == null || lastStraightLine.startIndex != lastStraightLine.endIndex)
			{
				lastStraightLine = StaticPooler<StraightLine>.Get();
				path.Lines.Add(lastStraightLine);
			}
			lastStraightLine.direction = direction;
		}
		
		public static IEnumerator Focus(this PathContext path)
		{
			// The nodes go to the graph's flow as focus targets inside a using block, so whatever
			// Pool returns is disposed once the focus coroutine finishes.
			using (path.path.Nodes.Pool(out var targets))
			{
				yield return path.Graph.Flow.FocusMultipleTargets(targets, false);
			}
		}
	}
}
