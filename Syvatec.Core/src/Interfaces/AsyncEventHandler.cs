using System;
using System.Threading.Tasks;

namespace Syvatec.Core.Interfaces
{
    /// <summary>
    /// Event handler whose work the raiser can await.
    /// </summary>
    public delegate Task AsyncEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Dialog request handler; it writes the user's answer into the arguments before its Task
    /// completes.
    /// </summary>
    public delegate Task AsyncDisplayEventHandler(object sender, DisplayDialogArgs e);
}
