/*
 * Tutorial condition that holds while its rect provider can produce a world rect. It registers the
 * provider with the reference on success and unregisters it on failure, so the reference exposes
 * the provider only while it has a rect.
 */
using Rentetor.Tools.GUI;
using Rentetor.Tools.Tutorials;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Tutorials
{
	[CreateAssetMenu(fileName = "TutorialRegisterRectCondition.registerRect.asset", menuName = "Rentetor/Tutorials/TutorialRegisterRectCondition")]
	internal class TutorialRegisterRectCondition : TutorialCondition
	{
		[SerializeField] private RectProviderReference _reference;
		/// <summary>
		/// SerializeReference lets the inspector store any IRectProvider implementation, including
		/// plain classes.
		/// </summary>
		[SerializeReference] private IRectProvider _provider;

		protected override bool Compute()
		{
			bool result = _provider.TryGetWorldRect(out _);
			Register(result);
			return result;
		}

		private void Register(bool toggle) => _reference.RegisterObject(_provider, toggle);
	}
}
