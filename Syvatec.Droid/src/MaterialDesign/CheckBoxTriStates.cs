/*
 * A check box with a third, undecided state, drawn with its own image, that it starts in until the
 * user first toggles it. A checked-change listener turns every toggle into a State of checked or
 * unchecked. Setting State copies the two definite values into Checked, stores the number and
 * queues a redraw that picks the matching button drawable. Dispose detaches the listener.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Syvatec.Droid.Listeners;

namespace Syvatec.Droid.MaterialDesign
{
   public class CheckBoxTriStates : CheckBox
   {
      private const int UNKNOW = -1;
      private const int UNCHECKED = 0;
      private const int CHECKED = 1;

      /// <summary>
      /// Holds one of UNKNOW, UNCHECKED or CHECKED; any other number is stored as given and drawn
      /// like UNKNOW.
      /// </summary>
      private int _state;

      #region Constructors
      public CheckBoxTriStates(Context context) : base(context)
      {
         init();
      }

      public CheckBoxTriStates(Context context, IAttributeSet attrs) : base(context, attrs)
      {
         init();
      }

      public CheckBoxTriStates(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
      {
         init();
      }
      #endregion

      #region Dispose
      bool disposed;
      protected override void Dispose(bool disposing)
      {
         if (!disposed)
         {
            if (disposing)
            {
               // Clearing the listener drops the lambda that captures this control, so a toggle
               // can no longer reach State.
               this.SetOnCheckedChangeListener(null);
            }

            disposed = true;
         }
         base.Dispose(disposing);
      }

      ~CheckBoxTriStates()
      {
         Dispose(false);
      }
      #endregion

      private void init()
      {
         // Assigned directly rather than through State, so Checked keeps its default and the
         // undecided image is applied at once instead of being posted.
         _state = UNKNOW;
         updateBtn();
         this.SetOnCheckedChangeListener(new OnCheckedChangeListener
         {
            OnCheckedChangeAction = (buttonView, isChecked) =>
            {
               // Any toggle leaves the undecided state for good; only code setting State to UNKNOW
               // brings it back.
               State = isChecked ? CHECKED : UNCHECKED;
            }
         });
      }

      private void updateBtn()
      {
         // After Dispose the native button must not be touched, so a redraw posted earlier does
         // nothing.
         if (disposed)
            return;

         // Preset to the undecided image so that a State outside the three constants still gets a
         // drawable.
         int btnDrawable = Resource.Drawable.checkbox_intermediate;
         switch (State)
         {
            case CheckBoxTriStates.UNKNOW:
               btnDrawable = Resource.Drawable.checkbox_intermediate;
               break;
            case CheckBoxTriStates.UNCHECKED:
               btnDrawable = Resource.Drawable.checkbox_off;
               break;
            case CheckBoxTriStates.CHECKED:
               btnDrawable = Resource.Drawable.checkbox_on;
               break;
         }

         SetButtonDrawable(btnDrawable);
      }

      public int State
      {
         get { return _state; }
         set
         {
            // For UNKNOW, and for any other value, Checked keeps what it was; only the image shows
            // the undecided state.
            switch (value)
            {
               case UNCHECKED: Checked = false; break;
               case CHECKED: Checked = true; break;
            }
            _state = value;
            // The drawable swap is queued on the view's message queue instead of running inside
            // this setter, which may itself be running inside the checked-change callback.
            Post(() => { updateBtn(); });
         }
      }
   }
}
