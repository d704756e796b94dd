/*
 * Scales the skybox in step with the orthographic camera zoom.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
	public class SkyboxResizer : MonoBehaviour {
		[SerializeField] Camera _camera;
		[SerializeField] float _zoomRatio;


		void LateUpdate() {
			SetScaleRatio(_camera.orthographicSize);
		}

		void SetScaleRatio(float cameraZoom) {
			// Camera size 10 with ratio 5 gives a uniform scale of 2.
			transform.localScale = Vector3.one * (cameraZoom / _zoomRatio);
		}
	}
}
