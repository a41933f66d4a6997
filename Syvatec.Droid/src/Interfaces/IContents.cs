/*
 * Contract for a panel that exposes its child ViewGroup, a level, validation context strings, and
 * its parent panel.
 */
using Android.Views;
using System.Collections.Generic;

namespace Syvatec.Droid.Interfaces
{
    public interface IContents
    {
        ViewGroup Contents { get; }
        int Level { get; set; }
        List<string> ValidationContext { get; set; }
        IContents ParentPanel { get; set; }
    }
}
