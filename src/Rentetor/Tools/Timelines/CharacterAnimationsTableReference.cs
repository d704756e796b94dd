/*
 * Defines a ScriptableObject asset that can be created from the editor's Create menu and wraps a
 * CharacterAnimationsTable through the generic Reference base.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.Tools.Timelines
{
	[CreateAssetMenu(fileName = "CharacterAnimationsTableReference", menuName = "ValleLia/Characters/CharacterAnimationsTableReference")]
	public class CharacterAnimationsTableReference : Reference<CharacterAnimationsTable>
	{
	}
}
