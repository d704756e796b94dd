/*
 * Bundles what one character feedback display needs into a single pooled object: text, icon, world
 * position, camera, feedback pooler and config. ResetElement drops every reference, so an instance
 * waiting in the pool holds none of them.
 */
using System;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	class FeedbackContext : IPoolable, IDisposable
	{
		public string Text { get; private set; }
		public Sprite Icon { get; private set; }
		public Vector3 WorldPosition { get; private set; }
		public Camera Camera { get; private set; }
		public CharacterFeedback.FeedbackPooler Pooler { get; private set; }
		public CharacterFeedbackConfig Config { get; private set; }

		public static FeedbackContext Pool(
			string text,
			Sprite icon,
			Vector3 worldPosition,
			Camera camera,
			CharacterFeedback.FeedbackPooler pooler,
			CharacterFeedbackConfig config)
		{
			var result = StaticPooler<FeedbackContext>.Get();

			// Every field is overwritten on each Pool call, so no value from an earlier use
			// carries over.
			result.Text = text;
			result.Icon = icon;
			result.WorldPosition = worldPosition;
			result.Camera = camera;
			result.Pooler = pooler;
			result.Config = config;

			return result;
		}

		#region IPoolable

		public void Prepare()
		{
		}

		public void ResetElement()
		{
			Text = null;
			Icon = null;
			WorldPosition = default;
			Camera = null;
			Pooler = null;
			Config = null;
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			StaticPooler.Free(this);
		}

		#endregion
	}
}
