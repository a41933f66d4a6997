/*
 * Declares events a source raises to ask for an alert or for hiding the soft keyboard.
 */
using System;


namespace Syvatec.Core.Interfaces
{
    public interface IDisplayDialogSource
    {
        event AsyncDisplayEventHandler DisplayedAlert;
        event EventHandler HideSoftKeyboard;
    }
}
