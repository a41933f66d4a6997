/*
 * Forwards the three text-change stages to optional delegates. INoCopySpan keeps Android from
 * copying this watcher span into new text made by slicing or copying the text it is attached to.
 */
namespace Syvatec.Droid.Listeners
{
  using System;
  using Android.Text;
  using Java.Lang;

  public class TextWatcher : Java.Lang.Object, ITextWatcher, INoCopySpan
  {
    public Action<ICharSequence, int, int, int> BeforeTextChangedAction;
    /// <summary>
    /// Arguments pass in Android's order: start, before, count, which differs from
    /// BeforeTextChanged's start, count, after.
    /// </summary>
    public Action<ICharSequence, int, int, int> OnTextChangedAction;
    public Action<IEditable> AfterTextChangedAction;

    public void AfterTextChanged(IEditable s)
    {
      AfterTextChangedAction?.Invoke(s);
    }

    public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
    {
      BeforeTextChangedAction?.Invoke(s, start, count, after);
    }

    public void OnTextChanged(ICharSequence s, int start, int before, int count)
    {
      OnTextChangedAction?.Invoke(s, start, before, count);
    }
  }
}
