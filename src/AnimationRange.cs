/*
 * Chooses tile animations from neighbor rules. Each AnimationRule pairs a NeighborRule with the
 * animations it adds, and AnimationRange tests every rule in list order against a NeighborsCache.
 * AnimationRangeValue wraps a range as a value asset.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
	[Serializable]
	internal class SAnimation {
		public string animation;
		public Color color;
		public bool flipX;
		public bool flipY;
	}

	[Serializable] internal class AnimationRule {
		[SerializeField] NeighborRule _rule;
		[SerializeField] SAnimation[] _animations;
		public bool TryRule(NeighborsCache cache)
		{
			return _rule.TryRule(cache);
		}

		public void FillAnimations(List<SAnimation> sprites)
		{
			sprites.AddRange(_animations);
		}
		
		public NeighborRule Rule => _rule;
	}

	[Serializable]
	internal class AnimationRange{
		[SerializeField] List<AnimationRule> _rules;

		/// <summary>
		/// The caller's list is appended to, never cleared, so every matching rule stacks its
		/// animations in rule order, and existing entries stay ahead of them.
		/// </summary>
		public void FillAnimations(NeighborsCache cache, List<SAnimation> animations) {
			foreach (AnimationRule rule in _rules) {
				if (rule.TryRule(cache)) {
					rule.FillAnimations(animations);
				}
			}
		}
	}

	[CreateAssetMenu(fileName = "AnimationRangeValue.value.asset", menuName = "ValleLia/TacticMap/View/AnimationRangeValue")]
	internal class AnimationRangeValue : Value<AnimationRange> { }
}
