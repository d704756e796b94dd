/*
 * Plays frame-by-frame sprite animations on a SpriteRenderer from a Timeline clip.
 * SpriteAnimatorClip picks the sprite source. It is either a character animation table, reached
 * through a SpriteAnimHandler whose table id may be overridden from an exposed reference, or an
 * Addressables sprite list with its own frame duration. CreatePlayable hands that source to a
 * SpriteAnimatorBehaviour. The behaviour loads the sprites synchronously, may append a frozen
 * frame and trim leading frames, and then picks a sprite each frame from the ticks elapsed since
 * playback began. It releases the table or Addressables handle when reloaded or destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Characters;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using Object = UnityEngine.Object;

namespace Rentetor.Tools.Timelines
{
	[Serializable]
	public class SpriteAnimHandler : OrientedAnimHandle
	{
		[SerializeField] private string _tableID = "";
		
		/// <summary>
		/// Identifier of asset that client should request with Addressables to retrieve CharacterAnimationsTable.
		/// </summary>
		public string TableID
		{
			get => _tableID;
			protected set => _tableID = value;
		}
		
		/// <summary>
		/// Has no SerializeField, so it lives only at runtime. While it is null, GetTableId falls
		/// back to the serialized TableID.
		/// </summary>
		private string _overrideTable;

		/// <summary>
		/// Resets table id to default table id.
		/// </summary>
		public SpriteAnimHandler ClearOverrideTableID()
		{
			return OverrideTableID(null);
		}

		/// <summary>
		/// Sets runtime override table id.
		/// </summary>
		/// <param name="overrideTableId">new table id</param>
		public SpriteAnimHandler OverrideTableID(string overrideTableId)
		{
			_overrideTable = overrideTableId;
			// RefreshTable runs after the field changes, so the handle works from the id that
			// GetTableId now returns.
			RefreshTable();
			return this;
		}
        
		internal SpriteAnimHandler Setup(string tableID, string anim, string orientation)
		{
			TableID = tableID;
			Id = anim;
			Orientation = orientation;
			return this;
		}

		protected override string GetTableId()
		{
			// Only null falls back here. An empty-string override still takes precedence over
			// TableID.
			return _overrideTable ?? TableID;
		}

		private System.Collections.IEnumerable GetTableIds()
		{
			return CharacterAnimationsTable.GetValueDropdownPrefixTable();
		}
	}

    /// <summary>
    /// Keeps a private copy of the sprite sheet. It counts DTT ticks from the first processed frame
    /// to choose which sprite the bound renderer shows.
    /// </summary>
    [Serializable]
    public class SpriteAnimatorBehaviour : PlayableBehaviour
    {
        private SpriteAnimHandler _anim;
        private CharacterAnimationsTable _table;
        private List<Sprite> _sheet;
        private SpriteRenderer _renderer;
		private int FrameAtStart { get; set; }
		private float _frameDuration;
		private bool _firstFrame = false;
		private bool _freezeAtFrame;
		
		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Values.SpriteListValue> _spritesOperation;

		public void SetData(SpriteAnimHandler handler, bool freezeAtFrame, int frame, int startAtFrame)
		{
			// Releases whatever an earlier SetData loaded before it loads again, so repeated calls
			// do not leave the table or handle held.
			ReleaseRessources();
			_anim = handler;
			// WaitForCompletion blocks until the table is loaded. With a null handler or a missing
			// table the method stops here and leaves the sheet cleared, and ProcessFrame then
			// draws nothing.
			_table = _anim?.LoadTable().WaitForCompletion();
			if(_table.IsNull())
			{
				return;
			}
			
			var charAnim = handler.GetOrientedAnim();
			
			_sheet = _sheet.Synchronize(charAnim?.Sprites);
			
			_frameDuration = _table.FrameDuration;
			_firstFrame = false;
			_freezeAtFrame = freezeAtFrame;
			FrameAtStart = DTT.Utils.Tick.CurrentFrame;
			// The chosen sprite is appended after the whole sheet, so `frame` indexes the
			// untrimmed sheet. The appended sprite also survives ResizeAnim, which only trims from
			// the front.
			if(freezeAtFrame)
			{
				var f = _sheet.SafeGet(frame);
				_sheet.Add(f);
			}

			ResizeAnim(_sheet, startAtFrame);
		}


		public void SetData(Values.SpriteListAAReference spritesReference, float frameDuration, bool freezeAtFrame, int frame, int startAtFrame)
		{
			ReleaseRessources();
			// The handle is stored so that ReleaseRessources can hand it back to Addressables
			// later.
			_spritesOperation = spritesReference.LoadAssetAsync();
			var sprites = _spritesOperation.WaitForCompletion();
			_sheet = _sheet.Synchronize(sprites.SafeGetValue());
			_frameDuration = frameDuration;
			_firstFrame = false;
			_freezeAtFrame = freezeAtFrame;
			FrameAtStart = DTT.Utils.Tick.CurrentFrame;
			if (freezeAtFrame)
			{
				var f = _sheet.SafeGet(frame);
				_sheet.Add(f);
			}
			ResizeAnim(_sheet, startAtFrame);
		}
		
		public override void OnPlayableDestroy(Playable playable)
		{
			base.OnPlayableDestroy(playable);
			// Destroying the playable frees the loaded table or sprite list.
			ReleaseRessources();
		}

		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
			_renderer = (SpriteRenderer)playerData;
			// Restarting the count here makes tick 0 the moment the clip first plays, not the
			// moment its data was set.
			if(!_firstFrame)
			{
				FrameAtStart = DTT.Utils.Tick.CurrentFrame;
				_firstFrame = true;
			}
			int frame = GetCurrentFrame(playable);
			// An empty sheet leaves the renderer's current sprite untouched.
			if (_sheet.IsNullOrEmpty())
			{
				return;
			}
			int modulo = frame;
			if (frame >= _sheet.Count)
			{
				// Holds the appended frozen sprite when freezing; otherwise wraps the frame onto the
				// sheet; e.g. frame 11 on a 4-sprite sheet shows index 3.
				modulo = _freezeAtFrame ? _sheet.Count - 1 : frame % _sheet.Count;
			}
			_renderer.SafeSetSprite(_sheet.SafeGet(modulo));
		}

		private void ReleaseRessources()
		{
			_sheet?.Clear();
			_table = null;
			_anim?.ReleaseTable();
			// Resetting the handle to default makes IsValid false, so a second release call skips
			// Addressables.Release.
			if (_spritesOperation.IsValid())
			{
				UnityEngine.AddressableAssets.Addressables.Release(_spritesOperation);
				_spritesOperation = default;
			}
		}

		private void ResizeAnim(List<Sprite> anim, int startAt)
		{
			// Drops the first startAt sprites, for example a 6-sprite sheet with startAt 2 keeps
			// 4. A startAt larger than the count removes nothing.
			if(anim.Count >= startAt)
			{
				anim.RemoveRange(0, startAt);
			} 
		}

		/// <summary>
		/// Each sprite shows for _frameDuration seconds, rounded to whole ticks (one at least).
		/// </summary>
		private int GetCurrentFrame(Playable playable)
		{
			// If a tick lasted 1/60 s, a 0.1 s frame duration rounds to 6 ticks per sprite, so 13
			// elapsed ticks give frame 2.
			return (DTT.Utils.Tick.CurrentFrame - FrameAtStart) / Mathf.Max(1, Mathf.RoundToInt(_frameDuration / Tick.FrameDuration));
		}
	}

	public class SpriteAnimatorClip : PlayableAsset, ITimelineClipAsset
    {
        public ClipCaps clipCaps { get { return (ClipCaps)(-1); } }

		[SerializeField] private bool _characterTable = false;
		[SerializeField] private bool _freezeAtFrame = false;
		[SerializeField] private int _frame = 0;
		
		[SerializeField] private bool _reference;
		[SerializeField] private SpriteAnimHandler _anim;
		[SerializeField] public Values.FloatValueRef _frameDuration;

		[SerializeField] private Values.SpriteListAAReference _sprites;
		
		public ExposedReference<CharacterAnimationsTableReference> TableReference;
		[SerializeField] private int _startAtFrame = 0;


        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<SpriteAnimatorBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            // Character-table mode takes its sprites from the handler. OverrideTableID and
            // ClearOverrideTableID both change the serialized handler owned by this clip asset.
            if(_characterTable)
            {
	            if(_reference)
	            {
		            // Resolves the exposed reference through the graph's resolver, so the table
		            // can differ for each director binding.
		            CharacterAnimationsTable realTable = TableReference.Resolve(graph.GetResolver()).SafeGetObject();
		            behaviour.SetData(_anim.OverrideTableID(realTable.Id), _freezeAtFrame, _frame, _startAtFrame);
	            }
	            else
	            {
		            behaviour.SetData(_anim.ClearOverrideTableID(), _freezeAtFrame, _frame, _startAtFrame);
	            }
	            
            }
            else
            {
	            // Sprite-list mode takes its frame duration from the clip's own float reference,
	            // not from a table.
	            behaviour.SetData(_sprites, _frameDuration, _freezeAtFrame, _frame, _startAtFrame);
            }
            return playable;
		}
    }
}
