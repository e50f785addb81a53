namespace Bravetec.Commons.Reporting
{
	using System;

    /// <summary>
    /// Evenement d'information au sujet d'un calcul. Connu pour long
    /// </summary>
	public class ProgressionValueEventArgs : EventArgs
	{
		/// <summary>
		/// Position actuelle du calcul
		/// </summary>
		public readonly UInt32 ProgressionValue;

		/// <summary>
		/// Evenement d'information au sujet d'un calcul. Connu pour long
		/// </summary>
		/// <param name="value">Position actuelle du calcul</param>
		public ProgressionValueEventArgs(UInt32 value)
		{
			// The value is fixed at construction, so one instance can be passed to every
			// subscriber without any of them changing it for the others.
			ProgressionValue = value;
		}
	}
}
