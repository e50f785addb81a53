using System;
using System.Collections;
using System.Collections.Generic;

namespace Bravetec.Commons.Utils
{
	/// <summary>
	/// Class handling sets of IntEnums type elements.
	/// 
	/// This is an IEnumerable similarly to List, but it can be filled with
	/// different sorts of IntEnums (i.e. NAK, DING, etc ...) but not with
	/// elements not derrived from the enum of its creation.
	/// 
	/// For runtime type checking purpose in this class, it needs a defaultValue
	/// that will be used for reflective check of the appropriate type.
	/// 
	/// IntEnumSet can then construct C type IntEnums element and can then
	/// be filled bit by bit. Its Fill methods let it be filled from a bitfield value.
	/// </summary>
	public class IntEnumSet : IEnumerable<Enum>
	{
		#region enum handling helper methods

		/// <summary>
		/// Utility function hanlding the conversion from int to the Enum with the type
		/// got from the default value.
		/// </summary>
		/// <param name="value">value to convert to the enum type.</param>
		/// <returns>Typed enum.</returns>
		private Enum intToEnum(int value)
		{
			// Values that are not defined members of the enum are still converted without error.
			return (Enum)Enum.ToObject(defaultValue.GetType(), value);
		}

		#endregion enum handling helper methods

		#region private members

		/// <summary>
		/// Only its runtime type is used, to check every value passed in and to build values in
		/// Fill.
		/// </summary>
		private Enum defaultValue;

		/// <summary>
		/// A List, so Add keeps duplicates, and Count and the array conversions count each one.
		/// </summary>
		private List<Enum> set = new List<Enum>();

		#endregion private members

		#region constructor

		/// <summary>
		/// Constructor with the 'default' value used to know which Enum it should handled
		/// (type checking purpose).
		/// </summary>
		/// <param name="defaultValue">Value with the wanted type specialization.</param>
		public IntEnumSet(Enum defaultValue)
		{
			this.defaultValue = defaultValue;
		}

		#endregion constructor

		#region public accessors

		/// <summary>
		/// The number of elements in this set.
		/// </summary>
		public int Count
		{
			get
			{
				return set.Count;
			}
		}

		/// <summary>
		/// Test if this set counains value.
		/// 
		/// value must be of the same type as the initial value, it throws an InvalidCastException
		/// otherwise.
		/// </summary>
		/// <param name="value">object to test the containment of.</param>
		/// <returns>true if value's in the set.</returns>
		public bool Contains(Enum value)
		{
			if (value.GetType() != defaultValue.GetType())
			{
				throw new InvalidCastException("Type of argument [" + value.GetType() + "] doesn't correspond to set type [" + defaultValue.GetType() + "]");
			}
			// Because of the type check above, value must not be null.
			return set.Contains(value);
		}

		/// <summary>
		/// Test if this set contains all of the values in the subset set.
		/// 
		/// subset must be of the same type than this set, InvalidCastException thrown
		/// otherwise.
		/// </summary>
		/// <param name="subset">Subset to test the containment of.</param>
		/// <returns>true if all of subset type in this set.</returns>
		public bool ContainsAll(IntEnumSet subset)
		{
			if (subset.defaultValue.GetType() != defaultValue.GetType())
			{
				throw new InvalidCastException("Type of argument [" + subset.defaultValue.GetType() + "] doesn't correspond to set type [" + defaultValue.GetType() + "]");
			}
			// Duplicates in the subset are checked as many times as they appear.
			foreach (Enum val in subset)
			{
				if (!set.Contains(val))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Compute the set that is the intersection of this set with otherSet.
		/// </summary>
		/// <param name="otherSet">The set to intersect with.</param>
		/// <returns>the intersection set.</returns>
		public IntEnumSet IntersectionWith(IntEnumSet otherSet)
		{
			if (otherSet.defaultValue.GetType() != defaultValue.GetType())
			{
				throw new InvalidCastException("Type of argument [" + otherSet.defaultValue.GetType() + "] doesn't correspond to set type [" + defaultValue.GetType() + "]");
			}
			// The result keeps this set's order and duplicates for each value also found in
			// otherSet.
			IntEnumSet res = new IntEnumSet(defaultValue);
			foreach (Enum val in this.set)
			{
				if (otherSet.set.Contains(val))
				{
					res.set.Add(val);
				}
			}
			return res;
		}

		#endregion public accessors

		#region mutation methods

		/// <summary>
		/// Remove the value from this set.
		/// 
		/// value must be of the same type as the initial value, throws InvalidCastException
		/// otherwise.
		/// </summary>
		/// <param name="value">value to remove from this set.</param>
		/// <returns>true if value was in the set and removed.</returns>
		public bool Remove(Enum value)
		{
			if (value.GetType() != defaultValue.GetType())
			{
				throw new InvalidCastException("Type of argument [" + value.GetType() + "] doesn't correspond to set type [" + defaultValue.GetType() + "]");
			}
			// Removes one occurrence only; any duplicates stay.
			return set.Remove(value);
		}

		/// <summary>
		/// Add a new value to this set.
		/// 
		/// It must be of the same type as the initial value.
		/// </summary>
		/// <param name="value"></param>
		public void Add(Enum value)
		{
			if (value.GetType() != defaultValue.GetType())
			{
				throw new InvalidCastException("Type of argument [" + value.GetType() + "] doesn't correspond to set type [" + defaultValue.GetType() + "]");
			}
			// No check against existing entries, so the same value can be added more than once.
			set.Add(value);
		}

		#endregion mutation methods

		#region conversion methods

		/// <summary>
		/// Get an array of ints of all the IntEnum elements in this set.
		/// </summary>
		/// <returns>The array of the IntEnum values.</returns>
		public int[] ToIntArray()
		{
			int[] res = new int[set.Count];
			int i = 0;
			foreach (Enum element in set)
			{
				res[i++] = Convert.ToInt32(element);
			}
			return res;
		}

		/// <summary>
		/// Get an array of shorts of all the IntEnum elements in this set.
		/// </summary>
		/// <returns>The array of the IntEnum values.</returns>
		public short[] ToShortArray()
		{
			short[] res = new short[set.Count];
			int i = 0;
			foreach (Enum element in set)
			{
				// Throws OverflowException for values outside the short range.
				res[i++] = Convert.ToInt16(element);
			}
			return res;
		}

		/// <summary>
		/// Get a bit field where value at <code>1 &lt;&lt; (enum value)</code> is 1 if the IntEnum
		/// is contained in this set.
		/// </summary>
		/// <returns>The integer chain of bits.</returns>
		public int ToInt()
		{
			int res = 0;
			foreach (Enum element in set)
			{
				int val = Convert.ToInt32(element);
				// Only values 0 to 30 become bits, so the result is never negative; for example
				// {0, 3} gives 9.
				if (val >= 0 && val < 31)
				{
					// Value too high or negative not handled.
					res |= 1 << val;
				}
			}
			return res;
		}

		/// <summary>
		/// Fill the set with values decoded in the given integer.
		/// </summary>
		/// <param name="value">Integer to decode.</param>
		public void Fill(int value)
		{
			set.Clear();
			// A negative value leaves the set empty, matching ToInt, which never sets bit 31.
			if (value < 0)
			{
				return;
			}
			// Adds values in increasing order, for example 9 gives {0, 3}.
			for (int i = 0; i < 31; i++)
			{
				if ((value & (1 << i)) == 1 << i)
				{
					set.Add(intToEnum(i));
				}
			}
		}

		/// <summary>
		/// Fill this set with the values contained in the given array
		/// 
		/// Can be filled with null or empty array (note that string for example
		/// are byte arrays).
		/// </summary>
		/// <param name="values">the array of short to fill the set with.</param>
		public void Fill(short[] values)
		{
			// The set is always cleared, even when the array is null or empty.
			set.Clear();
			if (values == null || values.Length == 0)
			{
				return;
			}
			foreach (short sVal in values)
			{
				set.Add(intToEnum(sVal));
			}
		}

		/// <summary>
		/// Fill this set with the values contained in the given array
		/// 
		/// Can be filled with null or empty array (note that string for example
		/// are byte arrays).
		/// </summary>
		/// <param name="values">the array of int to fill the set with.</param>
		public void Fill(int[] values)
		{
			set.Clear();
			if (values == null || values.Length == 0)
			{
				return;
			}
			foreach (int val in values)
			{
				set.Add(intToEnum(val));
			}
		}

		#endregion conversion methods

		#region IEnumerable interface implementation

		IEnumerator<Enum> IEnumerable<Enum>.GetEnumerator()
		{
			return set.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return set.GetEnumerator();
		}

		#endregion IEnumerable interface implementation
	}
}
