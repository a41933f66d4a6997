/*
 * Contract for a view that can be shown, optionally at an X/Y translation, and hidden.
 */
namespace Syvatec.Droid.Interfaces
{
    public interface IAnimatedFab
    {
        void Show();

        void Show(float translationX, float translationY);

        void Hide();
    }
}
