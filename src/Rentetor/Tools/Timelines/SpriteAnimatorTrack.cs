/*
 * Yellow Timeline track that holds SpriteAnimatorClip clips bound to a SpriteRenderer.
 * GatherProperties registers the renderer's sprite property with Timeline's property collector, so
 * previewing the track in the editor can restore the original sprite afterward.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.AddressableAssets;
using UnityEngine.Timeline;
using Rentetor.Tools.PropertyDriver;
using Object = UnityEngine.Object;

namespace Rentetor.Tools.Timelines
{
    [TrackColor(255, 255, 0)]
    [TrackClipType(typeof(SpriteAnimatorClip))]
    [TrackBindingType(typeof(SpriteRenderer))]
    public class SpriteAnimatorTrack : TrackAsset
    {
        /// <summary>
        /// Accepts a binding that is either a GameObject or a Component and returns the owning
        /// GameObject. It returns null for a null director, an empty binding or any other object
        /// type.
        /// </summary>
        internal GameObject GetGameObjectBinding(PlayableDirector director)
        {
            if(director == null)
            {
                return null;
            }

            Object binding = director.GetGenericBinding(this);
            
            GameObject gameObject = binding as GameObject;
            if(gameObject != null)
            {
                return gameObject;
            }

            Component component = binding as Component;
            if(component != null)
            {
                return component.gameObject;
            }

            return null;
        }
        
        
		public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
		{
			base.GatherProperties(director, driver);

			GameObject trackBinding = GetGameObjectBinding(director);
 			// Registration is skipped when the bound object has no SpriteRenderer.
 			if (trackBinding.IsNotNull() && trackBinding.TryGetComponent(out SpriteRenderer renderer))
			{
				driver.AddFromName(renderer, UnityPropertyPaths.GetSetterPropertyPath("sprite"));
			}
		}
	}
}
