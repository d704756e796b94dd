/*
 * Keeps a shared list of path previews with at most one per owner, for other code to read, replace
 * and clear. Previews are pooled copies owned by the list. Storing a new preview for a unit
 * disposes that unit's old copy, adds the copy and raises the change event. The extension class
 * checks the reference for null before each call, so callers may hold an unassigned reference.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.References;
using Sirenix.OdinInspector;
using UnityEngine.Rendering;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "PathContextReference", menuName = nameof(ValleLia) + "/" + nameof(TacticMap) + "/Path" + "/PathContextReference")]
	public class PathContextReference : Reference
	{
		private List<PathContext> _previews;
		private List<PathContext> Previews => _previews ??= new List<PathContext>(100);
		
		/// <summary>
		/// Ignores null paths and paths without an owner. Stores a copy, so later changes to the
		/// caller's path do not reach the preview.
		/// </summary>
		public void Preview(PathContext path)
		{
			if (path == null || path.Owner.IsNull())
				return;

			if (TryGetPath(path.Owner, out var unitPath))
			{
				unitPath.Dispose();
				Previews.Remove(unitPath);
			}

			PathContext copy = path.PoolCopy();
			Previews.Add(copy);
			CallOnPathChange();
		}

		/// <summary>
		/// Afterwards only this path's preview remains. A null path leaves the list empty and
		/// raises no change event.
		/// </summary>
		public void SetObject(PathContext path)
		{
			ClearAll();
			Preview(path);
		}

		public void ClearAll()
		{
			Previews.FreeAndClear();
		}

		public bool TryGetPath(CharacterInstance unit, out PathContext unitPath)
		{
			unitPath = null;
			if (unit.IsNull())
				return false;
			
			foreach (PathContext context in Previews)
			{
				if (context.Owner == unit)
				{
					unitPath = context;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only the first entry is checked. If it lacks an owner or target, or has zero distance,
		/// the result is false even when later entries are valid.
		/// </summary>
		public bool TryGetFirstPath(out PathContext path)
		{
			if (Previews.IsNullOrEmpty())
			{
				path = null;
				return false;
			}
			path = Previews[0];
			if (path.Owner.IsNull() || path.Target == null || path.Distance <= 0)
			{
				path = null;
				return false;
			}
			return true;
		}

		public void CallOnPathChange()
		{
			InvokeOnChanged();
		}

		public void FillPaths(List<PathContext> paths)
		{
			paths.AddRangeNotNullNoDuplicate(Previews);
		}

		public void Clear(CharacterInstance unit)
		{
			if (TryGetPath(unit, out var path))
				Previews.Remove(path);
		}

		public override void Reset()
		{
			ClearAll();
		}

		/// <summary>
		/// True when at least one preview is stored.
		/// </summary>
		public override bool HasValue => !Previews.IsNullOrEmpty();
	}

	public static class PathContextReferenceExtensions
	{
		public static bool SafeTryGetPath(this PathContextReference reference, CharacterInstance unit, out PathContext path)
		{
			if (reference.IsNull())
			{
				path = null;
				return false;
			}

			return reference.TryGetPath(unit, out path);
		}

		public static PathContext SafeGetPath(this PathContextReference reference, CharacterInstance unit)
		{
			if (reference.SafeTryGetPath(unit, out var path))
				return path;
			return null;
		}

		/// <summary>
		/// Reports a target only when the path has one and a positive distance, the same rule
		/// TryGetFirstPath uses.
		/// </summary>
		public static bool SafeTryGetPathTarget(this PathContextReference reference, CharacterInstance unit, out Node target)
		{
			if (reference.SafeTryGetPath(unit, out var path) && path.Target != null && path.Distance > 0)
			{
				target = path.Target;
				return true;
			}

			target = null;
			return false;
		}

		public static bool SafeTryGetFirstPath(this PathContextReference reference, out PathContext path)
		{
			if (reference.IsNull())
			{
				path = null; 
				return false;
			}
			return reference.TryGetFirstPath(out path);
		}

		public static void SafeSetObject(this PathContextReference reference, PathContext path)
		{
			if (reference.IsNotNull())
				reference.SetObject(path);
		}

		/// <summary>
		/// The caller must dispose the returned poolable. When the reference is null, the list
		/// stays empty.
		/// </summary>
		public static PoolableList<PathContext> PoolPaths(this PathContextReference reference, out List<PathContext> paths)
		{
			PoolableList<PathContext> poolable = PoolableList<PathContext>.Pool(out paths);
			if (reference.IsNotNull())
				reference.FillPaths(paths);
			return poolable;
		}

		public static int Count(this PathContextReference reference)
		{
			using (reference.PoolPaths(out var paths))
				return paths.Count;
		}
	}
}
