namespace Bravetec.Commons.Reporting
{
	using System;

    /// <summary>
    /// Evenement d'information au sujet d'un calcul. Pour les messages reçus en cours de calcul.
    /// </summary>
	public class InProgressMessageEventArgs : EventArgs
	{
		/// <summary>
		/// Message à envoyer
		/// </summary>
		public readonly string Message;
		
		/// <summary>
		/// Degré de criticié du message.
		/// </summary>
		public readonly MessageCriticity Criticity;

		/// <summary>
		/// Evenement d'information au sujet d'un calcul. Pour les messages reçus en cours de calcul.
		/// </summary>
		/// <param name="message">Message à envoyer</param>
		/// <param name="criticity">Degré de criticié du message.</param>
		public InProgressMessageEventArgs(string message, MessageCriticity criticity)
		{
			// The message is kept as given, including null or empty; the console writes it as is
			// after the prefix.
			Message = message;
			// The console picks its colour and prefix from this value and drops Debug unless its
			// debug mode is on.
			Criticity = criticity;
		}
	}
}
