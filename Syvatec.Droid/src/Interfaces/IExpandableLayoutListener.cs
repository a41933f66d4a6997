/*
 * Callbacks for an expandable layout's animation start and end and its open and close stages.
 */
namespace Syvatec.Droid.Interfaces
{
    public interface IExpandableLayoutListener
    {
        void OnAnimationStart();

        void OnAnimationEnd();

        void OnPreOpen();

        void OnPreClose();

        void OnOpened();

        void OnClosed();
    }
}
