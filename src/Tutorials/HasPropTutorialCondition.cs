/*
 * Tutorial condition that looks for an active prop whose tile carries every listed prop module.
 * When it finds one, it publishes a rect provider outlining that prop on screen so the tutorial
 * can highlight it. The published provider is cleared at the start of each check and set again
 * only when a match yields a rect. A single provider object is reused across checks and pointed at
 * the prop that was found.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Tutorials;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
	[CreateAssetMenu(fileName = "HasPropTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/HasPropTutorialCondition")]
	internal class HasPropTutorialCondition : TutorialCondition
	{
		/// <summary>
		/// Computes the screen rect of the prop's nodes within a screen area. It uses the
		/// configured screen rect when one is available and the device safe area otherwise, and
		/// fails when the prop is missing or inactive.
		/// </summary>
		private class PropRectProvider : IRectProvider
		{
			[SerializeField] private IRectProvider _screen;
			[SerializeField] private Prop _prop;

			public IRectProvider ScreenRect { get => _screen; set => _screen = value; }
			public Prop Prop { get => _prop; set => _prop = value; }

			public bool TryGetWorldRect(out Rect rect)
			{
				if (_prop == null || !_prop.Active)
				{
					rect = Rect.zero;
					return false;
				}

				if (ScreenRect == null || !ScreenRect.TryGetWorldRect(out Rect screenRect))
				{
					screenRect = Screen.safeArea;
				}

				Camera camera = CameraUtility.main;
				rect = Prop.Nodes.GetScreenPositionRect(camera, screenRect);
				return true;
			}
		}


		[SerializeField] private TacticMapFlowManager _flow;
		[SerializeField, FormerlySerializedAs("_module")] private List<PropModuleConfig> _modules;
		[SerializeField] private RectProviderReference _screenRect;
		[SerializeField] private RectProviderReference _rectProvider;
		private PropRectProvider _provider;


		/// <summary>
		/// Created on first use and then reused.
		/// </summary>
		private PropRectProvider Provider => _provider ?? (_provider = new PropRectProvider());

		protected override bool Compute()
		{
			// Cleared first, so a failed check never leaves an earlier prop highlighted.
			_rectProvider.SetObject(null);

			TacticMapGraph map = _flow?.TacticMap;
			if (map == null) return false;

			foreach (Prop prop in map.Props)
			{
				if (!prop.Active) continue;

				// The first active prop that has all modules and yields a rect wins, and later
				// props are not checked.
				if (HasAllModules(prop, _modules))
				{
					PropRectProvider provider = Provider;
					provider.ScreenRect = _screenRect;
					provider.Prop = prop;

					if (provider.TryGetWorldRect(out Rect rect))
					{
						_rectProvider.SetObject(provider);

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Requires every listed module on the prop's tile. A prop without a tile never matches,
		/// while an empty module list matches any prop that has a tile.
		/// </summary>
		private bool HasAllModules(Prop prop, IEnumerable<PropModuleConfig> modules)
		{
			MsTile tile = prop?.Tile;
			if (tile.IsNull()) return false;

			foreach (PropModuleConfig module in _modules)
			{
				if (!tile.HasProp(module)) return false;
			}
			return true;

		}
	}

}
