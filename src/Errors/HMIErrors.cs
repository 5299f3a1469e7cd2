using System;
using System.Collections;
using System.Collections.Generic;

namespace HMI.Errors
{
    /// <summary>
    /// Represents an error condition that can occur when a control is operated, or part of the application is working.
    /// An application will have a number of <see cref="ErrorChannel">ErrorChannels</see> that the Error can be logged to.
    /// Each Error contains the information about the error.
    /// </summary>
    public class Error : IComparable
    {
        /// <summary>
        /// A collection of <see cref="IErrorListener">IErrorListeners</see> currently monitoring the Error.
        /// </summary>
        protected List<IErrorListener> Listeners;

        /// <summary>
        /// Gets or sets the time that the error occurred.
        /// </summary>
        /// <value>The time.</value>
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the time the operator acknowledged the error.
        /// </summary>
        /// <value>The acknowledge time.</value>
        public DateTime AcknowledgeTime { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the context in which the error occured. This can be used if the context of the error may
        /// have multiple meanings.
        /// </summary>
        /// <value>The context.</value>
        public string Context { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Error"/> is acknowledged.
        /// </summary>
        /// <value><c>true</c> if this instance is acknowledged; otherwise, <c>false</c>.</value>
        public bool IsAcknowledged { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Error"/> is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the severity of the error.
        /// </summary>
        /// <value>The severity.</value>
        public int Severity { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Error"/> class.
        /// The time of the error is automatically populated with DateTime.Now
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="context">The context.</param>
        public Error(int errorCode, int severity = 0, string context = null)
        {
            // IsAcknowledged stays false until Acknowledge is called. Time uses the local clock.
            ErrorCode = errorCode;
            Context = context;
            IsActive = true;
            Severity = severity;
            Time = DateTime.Now;
            Listeners = new List<IErrorListener>();
        }

        /// <summary>
        /// Acknowledges this instance.
        /// </summary>
        public void Acknowledge()
        {
            // Only sets the fields. No listener is called from here.
            AcknowledgeTime = DateTime.Now;
            IsAcknowledged = true;
        }

        /// <summary>
        /// Adds the listener to be notified about the error when it changes.
        /// </summary>
        /// <param name="listener">The listener.</param>
        public void AddListener(IErrorListener listener)
        {
            Listeners.Add(listener);
        }

        /// <summary>
        /// Removes the listener from the listener collection.
        /// </summary>
        /// <param name="listener">The listener.</param>
        public void RemoveListener(IErrorListener listener)
        {
            Listeners.Remove(listener);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // The listeners, a channel that logged it among them, are told so that it recounts.
            IsActive = false;
            NotifyCleared();
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>System.Int32.</returns>
        public int CompareTo(object obj)
        {
            // The arguments are reversed so that newer errors sort first, e.g. 10:05 before 10:00.
            // Errors with equal Time compare as 0, and a non-Error argument throws.
            return DateTime.Compare(((Error)obj).Time, this.Time);
        }

        /// <summary>
        /// Notifies listeners that the error has been cleared.
        /// </summary>
        protected void NotifyCleared()
        {
            foreach (IErrorListener listener in Listeners)
            {
                listener.OnErrorCleared(this);
            }
        }

        /// <summary>
        /// Notifies the listeners that the error has been acknowledged.
        /// </summary>
        protected void NotifyAcknowledged()
        {
            foreach (IErrorListener listener in Listeners)
            {
                listener.OnErrorAcknowledged(this);
            }
        }
    }

    /// <summary>
    /// Represents a channel for HMI errors. Generates Events when new errors are added or errors are cleared.
    /// Monitors errors if it is registered with them.
    /// Provides access to a sorted list of the errors -- registered controls should have access to the error list
    /// so that when the control is displayed, it can display any errors on the channels that it monitors.
    /// </summary>
    public class ErrorChannel : IErrorChannel, IErrorListener
    {
        /// <summary>
        /// The number of errors that have not been cleared.
        /// </summary>
        private int activeErrorCount = 0;

        /// <summary>
        /// The sorted list of errors.
        /// </summary>
        public SortedList Errors;

        /// <summary>
        /// The listeners monitoring this channel.
        /// </summary>
        protected List<IErrorChannelListener> Listeners;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Returns the count of active (ie, not cleared) errors.
        /// </summary>
        /// <value>The active error count.</value>
        public int ActiveErrorCount
        {
            get
            {
                return activeErrorCount;
            }

            private set
            {
                activeErrorCount = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorChannel"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public ErrorChannel(string name)
        {
            Name = name;
            Errors = new SortedList();
            Listeners = new List<IErrorChannelListener>();
        }

        /// <summary>
        /// Adds the listener.
        /// </summary>
        /// <param name="listener">The listener.</param>
        public void AddListener(IErrorChannelListener listener)
        {
            Listeners.Add(listener);
        }

        /// <summary>
        /// Removes the listener.
        /// </summary>
        /// <param name="listener">The listener.</param>
        public void RemoveListener(IErrorChannelListener listener)
        {
            Listeners.Remove(listener);
        }

        /// <summary>
        /// Returns true if there are any errors on the channel that have not yet been cleared.
        /// </summary>
        /// <returns><c>true</c> if this instance is in error; otherwise, <c>false</c>.</returns>
        public bool IsInError()
        {
            return ActiveErrorCount > 0;
        }

        /// <summary>
        /// Returns the latest error in the channel.
        /// </summary>
        /// <returns>Error.</returns>
        public Error LastError()
        {
            // Index 0 holds the newest error because of the reversed CompareTo. An empty channel
            // returns null.
            if (Errors.Count > 0)
            {
                return (Error)Errors.GetByIndex(0);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the count of errors in the channel.
        /// </summary>
        /// <value>The total error count.</value>
        public int TotalErrorCount
        {
            get
            {
                return Errors.Count;
            }
        }

        /// <summary>
        /// Gets the <see cref="HMI.Errors.Error"/> at the specified index.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <returns>HMI.Errors.Error.</returns>
        public Error this[int i]
        {
            // Index 0 is the newest error. An index outside 0..TotalErrorCount-1 throws.
            get
            {
                return (Error)Errors.GetByIndex(i);
            }
        }

        /// <summary>
        /// Marks all of the errors in the Errors collection as cleared.
        /// </summary>
        /// <param name="clearMessage">The clear message.</param>
        public void Clear(string clearMessage = null)
        {
            // Log an error with code 0 to indicate the channel has been cleared.
            Error error = new Error(0, 0, clearMessage);
            // Keys are unique by Time, so an error stamped no later than the newest one held
            // (the same clock tick) is moved just after it.
            Error lastError = LastError();
            if (lastError != null && error.Time <= lastError.Time)
                error.Time = lastError.Time.AddTicks(1);
            Errors.Add(error,error);

            // The code-0 marker just added is cleared here as well. Each logged error tells this
            // channel, whose listeners hear of it.
            foreach (var error_one in Errors.Values)
            {
                ((Error)error_one).Clear();
            }

            // Set directly, because Error.Clear does not trigger a recount.
            ActiveErrorCount = 0;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Errors dropped here keep this channel as their listener. Channel listeners are not
            // notified.
            Errors = new SortedList();
            ActiveErrorCount = 0;
        }

        /// <summary>
        /// Acknowledges all.
        /// </summary>
        public void AcknowledgeAll()
        {
            // Acknowledges cleared errors too, and sends no notifications.
            foreach (var error in Errors.Values)
            {
                ((Error)error).Acknowledge();
            }
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="context">The context.</param>
        public void LogError(int errorCode, int severity = 0, string context = null)
        {
            Error lastError = LastError();

            // Suppresses only a repeat of the newest error's code while it is active. Codes 5,5,7,5
            // log as 5,7,5. After Clear the newest code is 0, so the pre-clear code logs again.
            if (lastError != null && lastError.ErrorCode == errorCode && lastError.IsActive)
            {
                return;
            }

            Error error = new Error(errorCode, severity, context);
            // Keys are unique by Time: one stamped no later than the newest goes just after it.
            if (lastError != null && error.Time <= lastError.Time)
                error.Time = lastError.Time.AddTicks(1);
            Errors.Add(error, error);

            // Allow the error to tell us when it's been cleared
            error.AddListener(this);

            // Listeners run before the recount, so ActiveErrorCount does not yet include this
            // error while they execute.
            NotifyErrorAdded(error);
            UpdateActiveErrorCount();
        }

        /// <summary>
        /// Called when [error acknowledged].
        /// </summary>
        /// <param name="error">The error.</param>
        public void OnErrorAcknowledged(Error error)
        {
        }

        /// <summary>
        /// Called when [error cleared]. Updates the error count.
        /// </summary>
        /// <param name="error">The error.</param>
        public void OnErrorCleared(Error error)
        {
            // The recount happens first, so cleared-listeners see the updated ActiveErrorCount.
            UpdateActiveErrorCount();
            NotifyErrorCleared(error);
        }

        /// <summary>
        /// Notifies the listeners that an error was added.
        /// </summary>
        /// <param name="error">The error.</param>
        protected void NotifyErrorAdded(Error error)
        {
            foreach (IErrorChannelListener listener in Listeners)
            {
                listener.OnErrorAdded(error);
            }
        }

        /// <summary>
        /// Notifies the listeners when an error is cleared.
        /// </summary>
        /// <param name="error">The error.</param>
        protected void NotifyErrorCleared(Error error)
        {
            foreach (IErrorChannelListener listener in Listeners)
            {
                listener.OnErrorCleared(error);
            }
        }

        /// <summary>
        /// Notifies the listeners that an error was acknowledged.
        /// </summary>
        /// <param name="error">The error.</param>
        protected void NotifyErrorAcknowledged(Error error)
        {
            foreach (IErrorChannelListener listener in Listeners)
            {
                listener.OnErrorAcknowledged(error);
            }
        }

        /// <summary>
        /// Updates the active error count.
        /// </summary>
        protected void UpdateActiveErrorCount()
        {
            var count = 0;

            foreach (var error_temp in Errors.Values)
            {
                var error = (Error)error_temp;

                if (error.IsActive)
                {
                    count += 1;
                }
            }

            ActiveErrorCount = count;
        }

    }

    /// <summary>
    /// Class ErrorChannelGroup.
    /// A convenient way of breaking out and storing errors on different channels.
    /// </summary>
    class ErrorChannelGroup
    {
    }
}
