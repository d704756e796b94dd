// Stand-in for UnityEngine.EventSystems.Physics2DRaycaster: on a camera, finds for the event system the 2D colliders
// under a screen point (Physics2D along the camera's ray through it); each result takes the sorting of the renderer on
// the collider's object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(Camera))]
    public class Physics2DRaycaster : BaseRaycaster
    {
        private readonly RaycastHit2D[] _hits = new RaycastHit2D[32];

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var ray = GetComponent<Camera>().ScreenPointToRay(eventData.position);
            var count = Physics2D.GetRayIntersectionNonAlloc(ray, _hits);
            for (int i = 0; i < count; i++)
            {
                var hit = _hits[i];
                var renderer = hit.collider.GetComponent<Renderer>();
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.collider.gameObject,
                    module = this,
                    distance = hit.distance,
                    worldPosition = hit.point,
                    index = resultAppendList.Count,
                    sortingLayer = renderer != null ? renderer.sortingLayerID : 0,
                    sortingOrder = renderer != null ? renderer.sortingOrder : 0,
                });
            }
        }
    }
}
