/*
 * Shows a unit's shadow sprite and controls its tint. SetUp is a coroutine: it releases any
 * earlier sprite, looks up the sheet's shadow in _shadowTable and loads it through Addressables,
 * hiding the renderer's object when no entry exists. The loaded handle is released on the next
 * SetUp or on destroy. Tints come from GetColor, scaled by the table's Alpha, and Set and the fade
 * methods share the _hidden and _alphad flags.
 */
using System.Collections;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
	public class CharacterShadow : MonoBehaviour
	{
		[SerializeField] private SpriteRenderer _renderer;
		[SerializeField] private ShadowConfigTable _shadowTable;

		private bool _alphad;
		private bool _hidden;
		private WaitForRentetorCoroutine _routine;
		private AsyncOperationHandle<Sprite> _shadowSpriteLoadOperation;
		private Sprite _shadowSprite;

		private void OnDestroy()
		{
			ReleaseShadowSprite();
		}

		internal IEnumerator SetUp(CharacterSheet sheet)
		{
			ReleaseShadowSprite();
			if (ApplicationUtility.IsEditorNotPlaying()) yield break;

			// With no shadow entry for the sheet, the renderer's GameObject is switched off and
			// nothing is loaded.
			if (_shadowTable.TryGetShadow(sheet, out var reference) == false)
			{
				_renderer.SafeSetGameobjectActive(false);
				yield break;
			}

			_shadowSpriteLoadOperation = Addressables.LoadAssetAsync<Sprite>(reference.RuntimeKey);
			yield return _shadowSpriteLoadOperation;
			_shadowSprite = _shadowSpriteLoadOperation.Result;
			_renderer.SafeSetSprite(_shadowSprite);
			_renderer.SafeSetGameobjectActive(true);
		}

		internal void Show(bool toggle)
		{
			_renderer.SafeSetEnabled(toggle);
		}

		/// <summary>
		/// While the shadow is hidden, the new tint is only stored; the next Fade(false) picks it
		/// up through GetColor.
		/// </summary>
		internal void Set(bool alphad)
		{
			_alphad = alphad;
			if (_hidden) return;
			_renderer.SafeSetColor(GetColor());
		}

		/// <summary>
		/// Multiplies the given alpha by the table alpha: a color with alpha 0.5 and a table Alpha
		/// of 0.6 ends at 0.3.
		/// </summary>
		internal void ForceSetColor(Color color)
		{
			float alpha = _shadowTable.Alpha;
			_renderer.SafeSetColor(color.SetAlpha(color.a * alpha));
		}

		/// <summary>
		/// Maps range 0 to 1 onto alpha 0 to the table Alpha while keeping the current RGB: range
		/// 0.5 with Alpha 0.6 gives 0.3.
		/// </summary>
		public void SetColorAlpha(float range)
		{
			float alpha = Mathf.Lerp(0, _shadowTable.Alpha, range);
			var color = _renderer.IsNull() ? Color.clear : _renderer.color;
			_renderer.SafeSetColor(color.SetAlpha(alpha));
		}

		internal IEnumerator Fade(bool hide)
		{
			return Fade(hide, _shadowTable.JumpFadeDuration);
		}

		internal IEnumerator Fade(bool hide, float duration)
		{
			var color = hide ? Color.clear : GetColor();
			// _hidden is set before the lerp starts, so Set calls made during a hide fade do not
			// change the color.
			_hidden = hide;
			yield return _renderer.Lerp(color, duration);
		}

		internal void FadeAsync(bool hide)
		{
			// Stops any running fade first, so two lerps never drive the renderer at once.
			_routine.SafeStopIfRunning();
			_routine = CoroutineHelper.StartCoroutine(Fade(hide));
		}

		private void ReleaseShadowSprite()
		{
			if (_shadowSprite != null)
			{
				Addressables.Release(_shadowSpriteLoadOperation);
				_shadowSprite = null;
			}
		}

		private Color GetColor()
		{
			float alpha = _shadowTable.Alpha;
			Color color = Color.white;

			// Halves the table alpha when _alphad is set: an Alpha of 0.6 gives 0.3.
			if (_alphad)
				color = color.SetAlpha(alpha / 2f);
			else
				color = color.SetAlpha(alpha);

			return color;
		}
	}
}
