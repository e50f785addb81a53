namespace Bravetec.Commons.Reporting
{
	using System;

	/// <summary>
	/// Delegue qui permet d'être informé du degé d'avancement d'une opération
	/// </summary>
	public delegate void ProgressionValueEventHandler(object sender, ProgressionValueEventArgs e);

	/// <summary>
	/// Message remonté pendant le déroulement d'un calcul
	/// </summary>
	public delegate void InProgressMessageHandler(object sender, InProgressMessageEventArgs e);


    /// <summary>
    /// Degré de criticié du messagemessage pour le programmeur. Le niveau modulable.
    /// </summary>
	public enum MessageCriticity
	{
        /// <summary>
        /// Message à remonter
        /// </summary>
        Error,
        /// <summary>
        /// Message à remonter
        /// </summary>
        Warning,
        /// <summary>
        /// Message à remonter
        /// </summary>
        Information,
        /// <summary>
        /// Message à remonter, informant d'un appel à une méthode
        /// </summary>
		InfoIn,
        /// <summary>
        /// Message à remonter, informant d'une sortie d'une méthode
        /// </summary>
        InfoOut,
        /// <summary>
        /// Message à remonter, pour un niveau de débug poussé.
        /// </summary>
        Debug
	}

	/// <summary>
	/// Représente une opération dont on veut monitorer ou recevoir les information d'état d'avancement.
	/// </summary>
	public abstract class OperationInProgress
	{
		/// <summary>
		/// Private delegate fields rather than field-like events, so setObjectToForward can hook
		/// directly onto another instance's fields.
		/// </summary>
		private ProgressionValueEventHandler evInitProgression;   
		private ProgressionValueEventHandler evProgression;
		private InProgressMessageHandler evInProgressMessage;

        /// <summary>
        /// Evenement remontant le début de la progression
        /// </summary>
		public event ProgressionValueEventHandler InitProgression
		{
			add
			{
				// Plain delegate combination with no lock, so subscribing from several threads at
				// once is not protected here.
				evInitProgression += value;
			}
			remove
			{
				evInitProgression -= value;
			}
		}

        /// <summary>
        /// Evenement remontant une progression en cours du calcul
        /// </summary>
        public event ProgressionValueEventHandler Progression
        {
            add
            {
                evProgression +=value;
            }
            remove
            {
                evProgression -=value;
            }
        }

        /// <summary>
        /// Evenement remontant un message de progression
        /// </summary>
        public event InProgressMessageHandler InProgressMessage
        {
            add
            {
                evInProgressMessage += value;
            }
            remove
            {
                evInProgressMessage -= value;
            }
        }
        
        /// <summary>
        /// Méthode définissant le début du calcul. Permet à l'observateur d'initialiser sa progression.
        /// </summary>
        /// <param name="maxProgression">Valeur de progression maximale.</param>
		protected virtual void initProgression(UInt32 maxProgression)
		{
			try
			{
				// Checking for null avoids a NullReferenceException when nobody has subscribed;
				// with no subscriber the call does nothing.
				if (this.evInitProgression != null)
				{
					// The argument carries the maximum, not a position; observers treat later
					// Progression values as positions out of this total.
					evInitProgression(this, new ProgressionValueEventArgs(maxProgression));
				}
			}
			catch (Exception ex)
			{
				// A subscriber that throws is logged to file and swallowed, so the reporting
				// operation keeps running, but handlers after it in the list are skipped for this
				// call.
				BasicLog.LogException(ex, "initProgression");
			}
		}

        /// <summary>
        /// Méthode définissant la progression en cours du calcul. Permet à l'observateur de connaitre l'avancement du calcul.
        /// </summary>
        /// <param name="position">Position actuelle du calcul</param>
		protected virtual void progression(UInt32 position)
		{   
			try
			{
				if (this.evProgression != null)
				{
					// Handlers run on the caller's thread; a UI observer has to marshal the call
					// itself, as ConsoleManager does.
					evProgression(this, new ProgressionValueEventArgs(position));
				}
			}
			catch (Exception ex)
			{
				// Swallowing the exception here means a faulty observer can never abort the
				// computation it watches.
				BasicLog.LogException(ex, "progression");
			}
		}

        /// <summary>
        /// Méthode pour remonter un message d'erreur
        /// </summary>
        /// <param name="message">Message à remonter</param>
        protected virtual void sendInProgressErrorMessage(string message)
        {
            // All the severity helpers go through sendInProgressMessage, so overriding that one
            // method changes how every level is raised.
            this.sendInProgressMessage(MessageCriticity.Error, message);
        }

        /// <summary>
        /// Méthode pour remonter un message d'alerte 
        /// </summary>
        /// <param name="message">Message à remonter</param>
        protected virtual void sendInProgressWarningMessage(string message)
        {
            this.sendInProgressMessage(MessageCriticity.Warning, message);
        }

        /// <summary>
        /// Méthode pour remonter un message d'information
        /// </summary>
        /// <param name="message">Message à remonter</param>
        protected virtual void sendInProgressInformationMessage(string message)
        {
            this.sendInProgressMessage(MessageCriticity.Information, message);
        }

        /// <summary>
        /// Méthode pour remonter un message d'entrée dans une fonction
        /// </summary>
        /// <param name="message">Message à remonter</param>
        protected virtual void sendInProgressInfoInMessage(string message)
        {
            this.sendInProgressMessage(MessageCriticity.InfoIn, message);
        }

        /// <summary>
        /// Méthode pour remonter un message de sortie de fonction
        /// </summary>
        /// <param name="message">Message à remonter</param>
        protected virtual void sendInProgressInfoOutMessage(string message)
        {
            this.sendInProgressMessage(MessageCriticity.InfoOut, message);
        }

        /// <summary>
        /// Méthode pour remonter un message de débug.
        /// </summary>
        /// <param name="message">Message à remonter</param>
        protected virtual void sendInProgressDebugMessage(string message)
        {
            this.sendInProgressMessage(MessageCriticity.Debug, message);
        }

        /// <summary>
        /// Envoi d'un message de degré de criticité générique
        /// </summary>
        /// <param name="criticity">Degré de criticié du message</param>
        /// <param name="message">Message à remonter</param>
        protected virtual void sendInProgressMessage(MessageCriticity criticity, string message)
        {
            try
            {
                if (this.evInProgressMessage != null)
                {
                    // Handlers run synchronously on the caller's thread, so a slow observer slows
                    // the operation down.
                    evInProgressMessage(this, new InProgressMessageEventArgs(message, criticity));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from observers are written to log.txt and not rethrown; if writing
                // the log fails too, that exception escapes.
                BasicLog.LogException(ex, "sendInProgressMessage");
            }
        }

        /// <summary>
        /// Remontée d'information du début de progression.
        /// </summary>
        /// <param name="sender">Objet remontant l'information</param>
        /// <param name="e">arguments d'entré pour le message remontant</param>
		private void OnInitProgression(object sender, ProgressionValueEventArgs e)
		{
			try
			{
				if (this.evInitProgression != null)
				{
					// The original sender is passed on rather than this, so observers further up
					// can still tell which inner operation reported.
					evInitProgression(sender, e);
				}
			}
			catch (Exception ex)
			{
				BasicLog.LogException(ex, "OnInitProgression");
			}            	
		}
        /// <summary>
        /// Remontée d'information de progression en cours de calcul.
        /// </summary>
        /// <param name="sender">Objet remontant l'information</param>
        /// <param name="e">arguments d'entrée pour le message remontant</param>
        private void OnProgression(object sender, ProgressionValueEventArgs e)
        {
            try
            {
                if (this.evProgression != null)
                {
                    // The position is passed on unchanged, so it refers to the inner operation's
                    // own maximum and not to the outer one.
                    evProgression(sender, e);
                }
            }
            catch (Exception ex)
            {
                BasicLog.LogException(ex, "OnProgression");
            }            	
        }
        /// <summary>
        /// Remontée d'information de message remonté en cours de calcul.
        /// </summary>
        /// <param name="sender">Objet remontant l'information</param>
        /// <param name="e">arguments d'entré pour le message remontant</param>
        private void OnInProgressMessage(object sender, InProgressMessageEventArgs e)
        {
            try
            {
                if (this.evInProgressMessage != null)
                {
                    // Relayed messages keep their original criticity; any filtering happens in the
                    // observer.
                    evInProgressMessage(sender, e);
                }
            }
            catch (Exception ex)
            {
                BasicLog.LogException(ex, "OnInProgressMessage");
            }
        }

        /// <summary>
        /// Attache un evenement à un autre de meme signature. Les message remontant en cours de calcul son donc retransmit.
        /// </summary>
        /// <param name="forwarded">Objet où l'on souhaite relayer l'information</param>
        protected void setObjectToForward(OperationInProgress forwarded)
        {
			// This subscribes this instance to the inner operation's events, so whatever the inner
			// one reports is raised again on this instance's own events.
			forwarded.evInitProgression +=new ProgressionValueEventHandler(OnInitProgression);     
            // Calling this twice for the same inner object adds the handlers twice, and every
            // event is then relayed twice.
            forwarded.evProgression += new ProgressionValueEventHandler(OnProgression);         
            // The inner operation keeps a reference to this instance until removeObjectToForward
            // is called.
            forwarded.evInProgressMessage +=new InProgressMessageHandler(OnInProgressMessage);
        }

        /// <summary>
        /// Détache les evenements du calcul d'un objet cible.
        /// </summary>
        /// <param name="forwarded">Objet dont on retire l'attachement</param>
        protected void removeObjectToForward(OperationInProgress forwarded)
        {
            // Removal works with a new delegate because delegates on the same method and target
            // compare equal; one call removes one subscription.
            forwarded.evInitProgression -= new ProgressionValueEventHandler(OnInitProgression);
            forwarded.evProgression -= new ProgressionValueEventHandler(OnProgression);
            forwarded.evInProgressMessage -= new InProgressMessageHandler(OnInProgressMessage);
        }

	}

	/// <summary>
	/// Représente un observateur d'une opération dont on veut monitorer ou recevoir les information d'état d'avancement.
	/// </summary>
	public abstract class OperationInProgressListener
	{
        /// <summary>
        /// Evenement bouclé su la methode de début de progression
        /// </summary>
        /// <param name="sender">Objet remontant l'information</param>
        /// <param name="e">arguments d'entrée pour le message remontant</param>
        protected abstract void OnInitProgression(object sender, ProgressionValueEventArgs e);
        /// <summary>
        /// Evenement bouclé su la methode de progression en cours
        /// </summary>
        /// <param name="sender">Objet remontant l'information</param>
        /// <param name="e">arguments d'entrée pour le message remontant</param>
        protected abstract void OnProgression(object sender, ProgressionValueEventArgs e);
        /// <summary>
        /// Evenement bouclé su la methode de l'envoi d'un message pendant le calcul
        /// </summary>
        /// <param name="sender">Objet remontant l'information</param>
        /// <param name="e">arguments d'entrée pour le message remontant</param>
        protected abstract void OnInProgressMessage(object sender, InProgressMessageEventArgs e);

        /// <summary>
        /// Attache les evenements de message de l'objet à un observateur concret
        /// </summary>
        /// <param name="listened">Objet dont on veut surveiller les remontées de message</param>
        protected void setObjectToListen(OperationInProgress listened)
        {
			// Uses the public events, so the listener gets the same invocation and exception
			// handling as any other subscriber.
			listened.InitProgression += new ProgressionValueEventHandler(OnInitProgression);
            listened.Progression     += new ProgressionValueEventHandler(OnProgression);
            // The operation then holds a reference to the listener until removeObjectToListen is
            // called, which keeps the listener alive.
            listened.InProgressMessage += new InProgressMessageHandler(OnInProgressMessage);
        }
        
        /// <summary>
        /// Détache les evenements de message de l'objet à son observateur concret
        /// </summary>
        /// <param name="listened">Objet possédant les evenements à détacher</param>
        protected void removeObjectToListen(OperationInProgress listened)
        {
			// Removing a handler that was never added is allowed and does nothing.
			listened.InitProgression -= new ProgressionValueEventHandler(OnInitProgression);
            listened.Progression     -= new ProgressionValueEventHandler(OnProgression);
            listened.InProgressMessage -= new InProgressMessageHandler(OnInProgressMessage);
        }
	}

}
