/*
 * Builds paths for a unit on a tactic map graph. First the graph is reset and each graph computer
 * is applied for the agent and target. Then the navigation graph finds a node path from the
 * agent's current node, each path computer processes the context, and the path cost is computed.
 * GraphCacheScope marks a span in which graph computers keep a computed cache. While the cache is
 * on, resetting the graph only clears vertical offsets and leaves edge and node blocks and
 * temporary connections in place.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Path;
using UnityEngine;
using UnityEngine.Serialization;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	/// <summary>
	/// Pool switches caching on for a graph and agent. ResetElement switches it off for the same
	/// pair, which fully resets the graph, and then drops the references.
	/// </summary>
	public class GraphCacheScope : IPoolable, IDisposable
	{
		PathFactory Factory { get; set; }
		TacticMapGraph Graph { get; set; }
		CharacterInstance Agent { get; set; }
		
		public static GraphCacheScope Pool(PathFactory factory, TacticMapGraph graph, CharacterInstance unit)
		{
			GraphCacheScope scope = StaticPooler<GraphCacheScope>.Get();
			scope.Factory = factory;
			scope.Graph = graph;
			scope.Agent = unit;
			factory.Cache(graph, unit, true);
			return scope;
		}

		public void Prepare()
		{
		}

		public void ResetElement()
		{
			Factory.Cache(Graph, Agent, false);
			Factory = null;
			Graph = null;
			Agent = null;
		}

		public void Dispose()
		{
			StaticPooler.Free(this);
		}
	}

	[CreateAssetMenu(fileName = "PathFactory", menuName = nameof(ValleLia) + "/" + nameof(TacticMap) + "/Path" + "/"  + nameof(PathFactory))]
	public class PathFactory : RentetorScriptableObject
	{
		[SerializeField]
		GraphComputer[] _graphComputers;
		[SerializeField, FormerlySerializedAs("_computers")]
		PathComputer[] _pathComputers;

		/// <summary>
		/// One context is reused by every internal GetPath call, so each call overwrites the result
		/// of the previous one.
		/// </summary>
		PathContext _context;
		PathContext Context => _context ??= new PathContext();
		TacticMapGraph _graph;
		CharacterInstance _agent;
		Node _target;
		
		enum ECheckRecompute { NeedRecompute, ChangeTargetOnly, NoChange }
		private bool ComputedCache { get; set; }

		#region properties

		public PathContext CurrentPath => Context;

		#endregion

		public void Clear()
		{
			foreach (GraphComputer computer in _graphComputers)
				computer.Clear();
		}
		
		/// <summary>
		/// Returns the shared context, which holds valid data only until the next call. CreatePath
		/// instead gives the caller its own pooled context.
		/// </summary>
		internal PathContext GetPath(TacticMapGraph graph, CharacterInstance agent, Node target)
		{
			GetPath(Context, graph, agent, target);
			return Context;
		}
		
		public PathContext CreatePath(TacticMapGraph graph, CharacterInstance agent, Node target)
		{
			PathContext newContext = StaticPooler<PathContext>.Get();
			GetPath(newContext, graph, agent, target);
			return newContext;
		}
		
		public void ComputeGraph(TacticMapGraph graph, CharacterInstance selectedAgent, Node target = null)
		{
			ResetGraph(graph);
			ApplyComputers(graph, selectedAgent, target);
		}

		public void FindAndProcessPath(PathContext pathContext, TacticMapGraph graph, CharacterInstance agent, Node target)
		{
			// Resetting first means that a null target, a null agent or an agent off the graph
			// leaves an empty context.
			pathContext.Reset();
			if (target == null || agent.IsNull() || agent.CurrentNode == null)
				return;

			Node origin = agent.CurrentNode;
			NodePath path = pathContext.path;
			// The context's own node path object is filled in place and then assigned back.
			graph.NavigationGraph.FindPath(path, origin, target);
			pathContext.path = path;
			pathContext.SetOwner(agent);
			pathContext.SetGraph(graph);
			for (int i = 0, count = _pathComputers.Length; i < count; i++)
				_pathComputers[i].Apply(pathContext);
		}

		public void ResetCache()
		{
			_graph = null;
			_agent = null;
			_target = null;
		}
		
		/// <summary>
		/// The flag is set before the computers are told, so ResetGraph below runs in uncached
		/// mode. That clears blocks and temporary connections as well as offsets.
		/// </summary>
		public void Cache(TacticMapGraph graph, CharacterInstance agent, bool toggle)
		{
			ComputedCache = toggle;
			foreach (GraphComputer computer in _graphComputers)
				computer.ComputeCache(graph, agent, toggle);

			if (ComputedCache)
				return;
			
			ResetCache();
			ResetGraph(graph);
		}

		private void GetPath(PathContext pathContext, TacticMapGraph graph, CharacterInstance agent, Node target)
		{
			ComputeGraph(graph, agent, target);
			FindAndProcessPath(pathContext, graph, agent, target);
			// The cost is computed only after every path computer has run.
			pathContext?.path?.ComputeCost();
		}

		void ResetGraph(TacticMapGraph graph)
		{
			if (!ComputedCache)
			{
				foreach (Edge edge in graph.Edges)
					edge.Block(false);
			}

			foreach (Node tile in graph.NodesHash)
			{
				tile.SetVerticalOffset(0);
				if (!ComputedCache)
				{
					tile.BlockNode(false);
					tile.ClearTempConnexion();
				}
			}
		}

		void ApplyComputers(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
		{
			for (int i = 0, count = _graphComputers.Length; i < count; i++)
				_graphComputers[i].Apply(graph, selectedAgent, target);
		}
	}
}
