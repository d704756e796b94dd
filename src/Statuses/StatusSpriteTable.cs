/*
 * Maps statuses to their icon sprites. The dictionary is serialized as key–value pairs, so entries
 * can be edited in the inspector while the base sprite table reads them as a plain dictionary.
 */
using Rentetor.Tools;
using Rentetor.Tools.Tables;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [CreateAssetMenu(fileName = "StatusSpriteTable", menuName = "ValleLia/Statuses/StatusSpriteTable")]
	public class StatusSpriteTable : SpriteTable<Status>
	{
		[Serializable]
		private class StatusSpritePair : Pair<Status, Sprite> { }
		[Serializable]
		private class SerializedStatusSpriteDictionary : SerializedDictionary<Status, Sprite, StatusSpritePair> { }

		[SerializeField] private SerializedStatusSpriteDictionary _entries;

		protected override IDictionary<Status, Sprite> Dictionary => _entries;
	}
}
