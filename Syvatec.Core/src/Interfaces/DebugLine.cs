/*
 * Appends one line to a DebugItem's message list according to its kind and remembers where it was
 * added. Header and Continue lines add nothing, a Message adds the given text, and a Footer adds
 * the item's elapsed time taken from Split.
 */
using System;

namespace Syvatec.Core.Interfaces
{
    public class DebugLine : IDisposable
    {
        public enum EDebugLineType { Header, Message, Footer, Continue}

        public DebugItem Item { get; private set; }
        public EDebugLineType Type { get; private set; }
        public int Index { get; private set; }

        public DebugLine(DebugItem item, EDebugLineType type, string message = null)
        {
            Item = item;
            Type = type;
            // Index is read before any append, so for a Message or Footer it is the position of
            // the string just added; with three messages already present it is 3.
            Index = Item.Messages.Count;

            switch (Type)
            {
                case EDebugLineType.Message:
                    Item.Messages.Add(message);
                    break;
                case EDebugLineType.Footer:
                    Item.Messages.Add($"Elasped: {item.Split()} ms");
                    break;
            }
        }

        #region Dispose

        bool disposed = false;
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Disposing the line also disposes the item it points to, which clears and
                    // drops that item's messages for every other line sharing the same item.
                    Item.Dispose();
                }
                
                Item = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DebugLine()
        {
            Dispose(false);
        }

        #endregion
    }
}
