/*
 * Carries one progress report while a saved configuration is read: Value out of Max, a message,
 * and a completion flag.
 */
using System;

namespace OBNOVO
{
    /// <summary>Progress of reading a saved configuration into modules.</summary>
    public class BinaryLoadingEventArgs : EventArgs
    {
        public int Max { get; }
        public int Value { get; }
        public string Message { get; }
        public bool IsComplete { get; }

        /// <summary>
        /// The properties have no setters, so a report cannot change after it is raised.
        /// </summary>
        public BinaryLoadingEventArgs(int max, int value, string message, bool isComplete)
        {
            Max = max;
            Value = value;
            Message = message;
            IsComplete = isComplete;
        }
    }
}
