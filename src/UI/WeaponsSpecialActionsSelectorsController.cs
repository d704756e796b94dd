/*
 * Shows either the vehicle weapon selector, or the character weapon and special action selectors,
 * for the current character, and fills their lists on setup. Two shared bool values are involved.
 * The vehicle-mode value, together with whether the character is in a vehicle, decides which
 * selectors show. The attack-mode value is stored per character, so setup restores it when the
 * character changes. Awake hides all selectors, resets both values and starts listening; OnDestroy
 * stops listening and resets them again.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.TacticMap.Weapons.UI;
using Rentetor.Tools;
using Rentetor.Tools.References;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
	internal class WeaponsSpecialActionsSelectorsController : CharacterInstanceUiElement
	{
		[SerializeField] private BoolValue _isInAttackMode;
		[SerializeField] private bool _isInAttackModeDefault = true;

		[SerializeField] private BoolValue _isInVehicleMode;

		// Vehicule
		[SerializeField] private WeaponInstanceSelector _vehicleWeaponSelector;
		[SerializeField] private WeaponInstanceList _vehicleWeapons;

		// Character
		[SerializeField] private CharacterWeaponSelector _characterWeaponSelector;
		[SerializeField] private WeaponInstanceList _characterWeapons;
		
		[SerializeField] private SpecialActionSelector _specialActionSelector;
		[SerializeField] private SpecialActionProxyList _specialActions;
		
		private Action OnAttackModeChangeCallback => _onAttackModeChangeCallback ??= () => OnAttackModeChange();
		private Action _onAttackModeChangeCallback;
		
		private Action OnVehicleModeChangeCallback => _onVehicleModeChangeCallback ??= () => OnVehicleModeChange();
		private Action _onVehicleModeChangeCallback;
		
		/// <summary>
		/// Attack mode per character, created on first use.
		/// </summary>
		private Dictionary<CharacterInstance, bool> States => _states ??= new Dictionary<CharacterInstance, bool>(3);
		private Dictionary<CharacterInstance, bool> _states;

		private void Awake()
		{
			_vehicleWeaponSelector.Show(false);
			_characterWeaponSelector.Show(false);
			_specialActionSelector.Show(false);
			// The values are reset before listening starts, so these writes do not reach this
			// component's handlers.
			_isInAttackMode.Set(_isInAttackModeDefault);
			_isInVehicleMode.Set(true);
			Show();

			Register(true);
		}

		private void OnDestroy()
		{
			Register(false);
			_isInAttackMode.Set(_isInAttackModeDefault);
			_isInVehicleMode.Set(true);
		}

		private void Register(bool toggle)
		{
			_isInAttackMode.Listen(this, OnAttackModeChangeCallback, toggle);
			_isInVehicleMode.Listen(this, OnVehicleModeChangeCallback, toggle);
		}

		protected override void SetUp(CharacterInstance instance)
		{
			// With no character all three lists are cleared instead of filled.
			if (instance != null)
			{
				// Character weapon
				SetupWeapons(instance, EWeaponInstanceFilter.EquippedSelf, _characterWeapons);

				// Vehicule weapon
				SetupVehicleWeapons(instance, _vehicleWeapons);

				// Special action
				SetupSpecialActions(instance, _specialActions);
				
				// States
				SetupState(instance);
			}
			else
			{
				_characterWeapons.Clear();
				_vehicleWeapons.Clear();
				_specialActions.Clear();
			}
			
			// Visibility is refreshed in both branches, so a null character hides every selector.
			Show();
		}

		private void SetupVehicleWeapons(CharacterInstance instance, WeaponInstanceList list)
		{
			if (instance.IsInVehicle())
			{
				SetupWeapons(instance, EWeaponInstanceFilter.Equipped, list);
			}
			else
			{
				// A character outside a vehicle gets an empty vehicle weapon list.
				list.Clear();
			}
		}

		private void SetupWeapons(CharacterInstance instance, EWeaponInstanceFilter filter, WeaponInstanceList list)
		{
			// The pooled temporary list returns to the pool when the method exits, after its
			// contents are handed to ReplaceIfNotIdentical.
			using var _ = PoolableList<WeaponInstance>.Pool(out var tmp);
			instance.FillWeapons(tmp, filter);
			list.ReplaceIfNotIdentical(tmp);
		}

		private void SetupSpecialActions(CharacterInstance instance, SpecialActionProxyList specialActions)
		{
			instance.FillSpecialActions(specialActions, true);
		}
		
		private void SetupState(CharacterInstance instance)
		{
			var dic = States;
			// A character seen for the first time starts in the default attack mode, and that mode
			// is stored so later setups find it.
			if (!dic.TryGetValue(instance, out var state))
			{
				state = _isInAttackModeDefault;
			}
			_isInAttackMode.SafeSetIfValueChanged(state);
			dic[instance] = state;
		}
		
		private void OnAttackModeChange()
		{
			var current = Current;
			// The new mode is recorded only when there is a current character, so changes made
			// with no character selected are not kept.
			if (current)
			{
				States[current] = _isInAttackMode.SafeGetValue();
			}
			Show();
		}
		
		private void OnVehicleModeChange()
		{
			Show();
		}
		
		private void Show()
		{
			var current = Current;
			var curIsNotNull = current != null;
			// The vehicle selector needs both a character in a vehicle and vehicle mode on. For
			// example, a character in a vehicle with vehicle mode off shows the character weapons
			// and special actions instead.
			var inVehicle = current.IsInVehicle() && _isInVehicleMode.SafeGetValue();
			
			_vehicleWeaponSelector.Show(curIsNotNull && inVehicle);
			_characterWeaponSelector.Show(curIsNotNull && !inVehicle);
			_specialActionSelector.Show(curIsNotNull && !inVehicle);
		}
	}
}
