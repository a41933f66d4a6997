/*
 * Records one timed debug entry, of kind service or statement, with a name, an indent level and a
 * growing list of message strings. Callers drive the stopwatch with Start and Stop, and Split
 * reports the milliseconds elapsed so far. Disposal clears the messages and drops the timer and
 * name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Syvatec.Core.Interfaces
{
    public class DebugItem : IDisposable
    {
        public enum EDebugItemType { Service, Statement}

        public List<string> Messages { get; private set; } = new List<string>();
        public EDebugItemType Type { get; private set; }
        public string Name {get; private set; }
        public int Indent { get; private set; }

        Stopwatch timer = new Stopwatch();

        public DebugItem(EDebugItemType type, string name, int indent)
        {
            Type = type;
            Name = name;
            Indent = indent;
            // Reset leaves the new stopwatch stopped at zero, so no time counts until Start is
            // called.
            timer.Reset();
        }

        public void Stop()
        {
            timer.Stop();
        }

        public void Start()
        {
            timer.Start();
        }

        public string Split()
        {
            // Elapsed time is formatted with group separators and no decimals under the current
            // culture, e.g. 1234 ms becomes "1,234" where commas group digits.
            return timer.ElapsedMilliseconds.ToString("#,##0");
        }

        #region Dispose

        bool disposed = false;
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The message list is only cleared on explicit disposal; the finalizer path just
                // drops the references.
                if (disposing)
                {
                    Messages.Clear();
                }

                timer = null;
                Name = null;
                Messages = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DebugItem()
        {
            Dispose(false);
        }
        #endregion
    }
}
