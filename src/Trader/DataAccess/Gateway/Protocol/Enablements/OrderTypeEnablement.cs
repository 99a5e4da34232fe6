/*
 * Records which duration and execution-instruction modifier combinations one order type allows, as
 * two mirrored indexes. One maps duration to the OR of its modifiers; the other maps modifier to
 * the OR of its durations. AddEnablement is the only write path and updates both, so queries from
 * either side agree. Combine and CombineWithFilter replay another instance's duration index
 * through it. ToString renders the modifier index in the ',durations.modifier' form that
 * ContractEnablement parses.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
	public sealed class OrderTypeEnablement
	{
		#region Storage
		/// <summary>
		/// Keys are individual duration enum values and values are modifier bitmasks; IsSupported
		/// and TradingSupported read this index.
		/// </summary>
		private readonly HybridDictionary _modifiersByDurations = new HybridDictionary();
		private readonly HybridDictionary _durationsByModifiers = new HybridDictionary();
		#endregion
		#region Creation

		public OrderTypeEnablement()
		{
		}

		/// <summary>
		/// With false both indexes stay empty. Otherwise every defined duration maps to the OR of
		/// all modifiers, and every modifier maps to the OR of all durations.
		/// </summary>
		public OrderTypeEnablement(bool allowEverything)
		{
			if (!allowEverything)
			{
				return;
			}

			EnablementsOrderModifier allSetModifiesMask = EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
			foreach (EnablementsOrderModifier modifierValue in EnumHelper<EnablementsOrderModifier>.Values)
			{
				allSetModifiesMask |= modifierValue;
			}

			EnablementsOrderDuration allSetDurationsMask = EnablementsOrderDuration.NONE;
			foreach (EnablementsOrderDuration durationValue in EnumHelper<EnablementsOrderDuration>.Values)
			{
				allSetDurationsMask |= durationValue;
			}

			foreach (EnablementsOrderDuration durationValue in EnumHelper<EnablementsOrderDuration>.Values)
			{
				this._modifiersByDurations.Add(durationValue, allSetModifiesMask);
			}

			foreach (EnablementsOrderModifier modifierValue in EnumHelper<EnablementsOrderModifier>.Values)
			{
				this._durationsByModifiers.Add(modifierValue, allSetDurationsMask);
			}
		}
		#endregion

		public bool TradingSupported
		{
			get { return _modifiersByDurations.Count > 0; }
		}

		/// <summary>
		/// The duration must match a stored key, and keys are only single enum values, so a
		/// combined bitmask that is not an enum value finds nothing. Every bit of modifier must be
		/// allowed for the check to pass.
		/// </summary>
		public bool IsSupported(EnablementsOrderDuration duration, EnablementsOrderModifier modifier)
		{
			object value = this._modifiersByDurations[duration];
			return (value != null) && ((((EnablementsOrderModifier)value) & modifier) == modifier);
		}

		public EnablementsOrderDuration GetDurationsBitMapForModifier(EnablementsOrderModifier modifier)
		{
			if (!_durationsByModifiers.Contains(modifier))
			{
				return EnablementsOrderDuration.NONE;
			}
			return (EnablementsOrderDuration)_durationsByModifiers[modifier];
		}

		public bool HasDurationsBitMapForModifier(EnablementsOrderModifier modifier)
		{
			return _durationsByModifiers.Contains(modifier) && ((EnablementsOrderDuration)_durationsByModifiers[modifier] != EnablementsOrderDuration.NONE);
		}

		/// <summary>
		/// Reads only the source's duration index; this instance's modifier index is rebuilt
		/// through AddEnablement. Null is ignored.
		/// </summary>
		public void Combine(OrderTypeEnablement enablement)
		{
			if (enablement == null)
			{
				return;
			}

			foreach (DictionaryEntry entry in enablement._modifiersByDurations)
			{
				this.AddEnablement((EnablementsOrderDuration)entry.Key,
													 (EnablementsOrderModifier)entry.Value);
			}
		}

		public void CombineWithFilter(OrderTypeEnablement enablement, EnablementsOrderDuration durations)
		{
			if (enablement == null)
			{
				return;
			}
			foreach (DictionaryEntry entry in enablement._modifiersByDurations)
			{
				// This clears the filter bits: key 0x5 with filter 0x4 gives (0x5|0x4)^0x4 = 0x1.
				// A key lying wholly inside the filter leaves nothing and is skipped.
				EnablementsOrderDuration resultDuration = ((EnablementsOrderDuration)entry.Key | durations) ^ durations;
				if (resultDuration != EnablementsOrderDuration.NONE)
				{
					AddEnablement(resultDuration, (EnablementsOrderModifier)entry.Value);
				}
			}
		}

		public void AddEnablement(EnablementsOrderDuration durationSet,
															EnablementsOrderModifier modifierSet)
		{
			fillModifiersByDurationDictionary(durationSet, modifierSet);
			fillDurationsByModifierDictionary(durationSet, modifierSet);
		}

		/// <summary>
		/// Emits one ',durations' item per modifier key, appending '.modifier' only for a non-zero
		/// modifier. Example: key 0x4 with durations 0x1 renders ",1.4".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (DictionaryEntry entry in this._durationsByModifiers)
			{
				int modifierBitmap = (int)entry.Key;
				int durationsBitmap = (int)entry.Value;
				sb.Append(",").Append(durationsBitmap.ToString("X"));
				if (modifierBitmap != 0)
				{
					sb.Append(".").Append(modifierBitmap.ToString("X"));
				}
			}
			return sb.ToString();
		}

		private void fillDurationsByModifierDictionary(EnablementsOrderDuration durationSet,
																									 EnablementsOrderModifier modifierSet)
		{
			foreach (EnablementsOrderModifier iterModifier in EnumHelper<EnablementsOrderModifier>.Values)
			{
				// A modifier member whose value is zero passes this test for any modifierSet, so
				// it collects every added duration.
				bool isModifierSet = ((modifierSet & iterModifier) == iterModifier);
				if (!isModifierSet)
				{
					continue;
				}
				object currentDurations = this._durationsByModifiers[iterModifier];
				if (currentDurations != null)
				{
					this._durationsByModifiers[iterModifier] =
							(EnablementsOrderDuration)currentDurations | durationSet;
				}
				else
				{
					this._durationsByModifiers.Add(iterModifier, durationSet);
				}
			}
		}

		private void fillModifiersByDurationDictionary(EnablementsOrderDuration durationSet,
																								   EnablementsOrderModifier modifierSet)
		{
			// Each defined duration other than NONE whose bits all lie in durationSet gets
			// modifierSet OR-ed in. The loop stops at a value equal to durationSet, so adding a
			// single duration updates just that entry.
			foreach (EnablementsOrderDuration iterDuration in EnumHelper<EnablementsOrderDuration>.Values)
			{
				if (iterDuration == EnablementsOrderDuration.NONE)
				{
					continue;
				}
				bool isDurationSet = ((durationSet & iterDuration) == iterDuration);
				if (!isDurationSet)
				{
					continue;
				}
				object currentModifier = this._modifiersByDurations[iterDuration];
				if (currentModifier != null)
				{
					this._modifiersByDurations[iterDuration] =
							(EnablementsOrderModifier)currentModifier | modifierSet;
				}
				else
				{
					this._modifiersByDurations.Add(iterDuration, modifierSet);
				}
				if (durationSet == iterDuration)
				{
					break;
				}
			}
		}
	}
}
