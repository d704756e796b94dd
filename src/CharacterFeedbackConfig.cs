/*
 * Holds editor-set timing and placement values for character feedback and exposes them read-only.
 * FeedbackContext carries one instance alongside each feedback's text, icon and position.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "CharacterFeedbackConfig", menuName = "ValleLia/TacticMap/CharacterFeedbackConfig")]
	public class CharacterFeedbackConfig : RentetorScriptableObject
	{
		[SerializeField] private float _verticalOffset = 2;
		[SerializeField] private float _fixedDisplayDuration = 1.5f;
		[SerializeField] private float _gradientLerpDuration = 1.5f;
		[SerializeField] private float _positionLerpDuration = 0.1f;
		/// <summary>
		/// Has no initializer, so it stays 0 unless it is set in the asset.
		/// </summary>
		[SerializeField] private float _delayBeforeFadeOut;
		/// <summary>
		/// Defaults to one unit up along the world Y axis.
		/// </summary>
		[SerializeField] private Vector3 _positionLerpOffset = Vector3.up;
		[SerializeField] private float _blockingDuration = 0.5f;

		public float VerticalOffset => _verticalOffset;
		public float FixedDisplayDuration => _fixedDisplayDuration;
		public float GradientLerpDuration => _gradientLerpDuration;
		public float PositionLerpDuration => _positionLerpDuration;
		public float DelayBeforeFadeOut => _delayBeforeFadeOut;
		public Vector3 PositionLerpOffset => _positionLerpOffset;
		public float BlockingDuration => _blockingDuration;
	}
}
