using System;
using System.Collections.Generic;
using System.Threading;
using Bravetec.Commons.Reporting;

namespace Bravetec.Commons.Utils
{
	public class QueueEventArgs<T> : EventArgs
	{
		private T t;
		public T Item { get { return t; } }
		public QueueEventArgs(T t)
		{
			this.t = t;
		}
	}

	/// <summary>
	/// A simple thread safe queue processing thread.
	/// 
	/// Enqueue element with Add() then object in queue sent in
	/// a QueueEventHandler.
	/// 
	/// It removes objects when they are dequeued.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class ConcurrentQueueThread<T>
	{
		#region BeanMessageEventHandler members

		/// <summary>
		/// Event occuring for each element outgoing the queue.
		/// </summary>
		public event QueueEventHandler<T> Dequeued;

		#endregion BeanMessageEventHandler members

		#region private members

		/// <summary>
		/// Should stop the thread??
		/// </summary>
		private bool stopRequested;

		/// <summary>
		/// The thread safe queue.
		/// </summary>
		private Queue<T> queue = new Queue<T>();

		/// <summary>
		/// Protects only the queue; stopRequested is read without the lock.
		/// </summary>
		private object queueLock = new object();

		/// <summary>
		/// Used to know how long to sleep when nothing in the queue.
		/// </summary>
		int waitAfterEmptyRead = 100;

		#endregion private members

		#region enqueuer

		/// <summary>
		/// Enqueue an element in the queue.
		/// 
		/// </summary>
		/// <param name="t"></param>
		public void Add(T t)
		{
			lock (queueLock)
			{
				queue.Enqueue(t);
			}
		}

		#endregion enqueuer

		#region stop request

		/// <summary>
		/// Sent by RequestStop
		/// </summary>
		public void RequestStop()
		{
			stopRequested = true;
		}

		#endregion stop request

		#region Thread entry point method

		public void Execute()
		{
			try
			{
				while (!stopRequested)
				{
					T item = default(T);
					bool nonEmptyList = false;
					// atomic pop
					lock (queueLock)
					{
						if (queue.Count > 0)
						{
							// The dequeue and the empty check are done under the same lock, so two
							// consumers never take the same item.
							item = queue.Dequeue();
							nonEmptyList = true;
						}
					}
					if (nonEmptyList)
					{
						try
						{
							// Handler exceptions are logged per item so one failing item does not
							// stop the loop.
							if (Dequeued != null)
							{
								Dequeued(this, new QueueEventArgs<T>(item));
							}
						}
						catch (Exception e)
						{
							BasicLog.LogException(e, "Enqueued item process error");
						}
					}
					else
					{
						// A stop request seen here skips the sleep so the thread exits straight
						// away.
						if (!stopRequested)
						{
							Thread.Sleep(waitAfterEmptyRead);
						}
					}
				}
			}
			catch (Exception e)
			{
				BasicLog.LogException(e, "Concurrent queue thread execution loop");
			}
		}

		public void StartInThread()
		{
			(new Thread(new ThreadStart(Execute))).Start();
		}

		#endregion Thread entry point method
	}
}
