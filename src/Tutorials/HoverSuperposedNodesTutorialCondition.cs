/*
 * Tutorial condition on node selection that has two modes. One mode holds while the node selector
 * reports a superposition and then highlights the hovered node. The other mode only returns
 * whether the selector has cycled. The highlight comes from a reused rect provider that maps the
 * hovered node into a screen area, or into the device safe area when no screen rect is given.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Tutorials;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Tutorials
{
	[CreateAssetMenu(fileName = "HoverSuperposedNodesTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/HoverSuperposedNodesTutorialCondition")]
	internal class HoverSuperposedNodesTutorialCondition : TutorialCondition
	{
		private class NodeRectProvider : IRectProvider
		{
			[SerializeField] private IRectProvider _screen;
			[SerializeField] private Node _node;

			public IRectProvider ScreenRect { get => _screen; set => _screen = value; }
			public Node Node { get => _node; set => _node = value; }

			/// <summary>
			/// Fails, leaving a zero rect, when the node is missing or deactivated or when no main
			/// camera is available.
			/// </summary>
			public bool TryGetWorldRect(out Rect rect)
			{
				if (_node == null || _node.Deactivated)
				{
					rect = Rect.zero;
					return false;
				}

				if (ScreenRect == null || !ScreenRect.TryGetWorldRect(out Rect screenRect))
				{
					screenRect = Screen.safeArea;
				}

				Camera camera = CameraUtility.main;
				if (camera == null)
				{
					rect = Rect.zero;
					return false;
				}

				rect = Node.GetScreenPositionRect(camera, screenRect);
				return true;
			}
		}

		/// <summary>
		/// Unity stores enum fields by their numeric value, so these numbers must stay stable for
		/// saved assets.
		/// </summary>
		private enum ECheck
		{
			HasSuperposition = 0,
			PerformedCycle = 1
		}

		[SerializeField] private ECheck _check;
		[SerializeField] private NodeReference _hoveredNode;
		[SerializeField] private RectProviderReference _screenRect;
		[SerializeField] private RectProviderReference _rectProvider;
		private NodeRectProvider _provider;

		private bool ShowRects => _check == ECheck.HasSuperposition;
		private NodeRectProvider Provider => _provider ?? (_provider = new NodeRectProvider());

		protected override bool Compute()
		{
			switch (_check)
			{
				case ECheck.HasSuperposition:
				{
					if (NodeSelector.Superposition == false) return false;
					break;
				}
				// Any value other than HasSuperposition, such as PerformedCycle, returns the cycle
				// flag directly and never touches the rect provider.
				default:
				{
					return NodeSelector.Cycled;
				}
			}

			NodeRectProvider provider = Provider;
			provider.ScreenRect = _screenRect;
			provider.Node = _hoveredNode.Object;

			// When the rect cannot be computed, the published provider is not cleared and keeps
			// whatever was set before.
			if (!provider.TryGetWorldRect(out Rect rect))
			{
				return false;
			}
			else _rectProvider.SetObject(provider);

			return true;
		}
	}
}
