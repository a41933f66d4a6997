/*
 * Shows a time as read-only text in the user's time format and keeps it in step with one item of
 * the active form. DirectBind carries model changes onto the view through the UI synchronization
 * context, setting Time writes the text and pushes the value back to the bound item, and a touch
 * on the focused field or its dropdown icon opens a 24-hour picker whose result returns through
 * OnTimeSet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using AA = Android.App.Application;
using Mvx = MvvmCross.Mvx;
using Time = Syvatec.Core.Services.DataStore.Time;

namespace Syvatec.Droid
{
    /// <summary>
    /// Read-only time field: a touch opens a time picker, and the picked time is written back to
    /// the bound item. The twin of DatePickerView.
    /// </summary>
    public class TimePickerView : EditTextEx, TimePickerDialog.IOnTimeSetListener, IBindable
    {
        #region Properties
        public Time Time
        {
            get { return _time; }
            set
            {
                // Setting the same value does nothing, so neither the text nor the model is
                // written again.
                if (_time != value)
                {
                    _time = value;
                    Text = _time?.ToString(_timeFormat);
                    InverseBind(EBindingProperties.Time, _time);
                }
            }
        }

        /// <summary>
        /// Today at the shown time, or now when no time is set; the picker starts there.
        /// </summary>
        private DateTime PickerStart => _time == null ? DateTime.Now
            : DateTime.Today.AddHours(int.Parse(_time.ToString("HH"), CultureInfo.InvariantCulture)).AddMinutes(int.Parse(_time.ToString("mm"), CultureInfo.InvariantCulture));
        #endregion


        #region Override and Abstract
        public void DirectBind(EBindingProperties property, object value, bool force)
        {
            // While binding is disabled, model changes are dropped rather than queued.
            if (DynamicController.DisableBind) return;
            Action action = null;
            switch (property)
            {
                case EBindingProperties.Visibility:
                    // Visibility and Enabled values must be bools, and the cast runs here, before
                    // anything is posted; hidden means Gone, so the field takes no room.
                    var visible = (bool)value ? ViewStates.Visible : ViewStates.Gone;
                    if (force || (Visibility != visible))
                        action = () => Visibility = visible;
                    break;
                case EBindingProperties.Enabled:
                    if (force || (Enabled != (bool)value))
                        action = () => Enabled = (bool)value;
                    break;
                case EBindingProperties.Time:
                    // Force applies the value even when the view already shows it.
                    if (force || (Time != value as Time))
                        action = () => Time = value as Time;
                    break;
            }
            if (action == null) return;
            // Sync counts changes still waiting for the UI thread: it goes up before posting and
            // back down after the action, whether or not the action throws.
            DynamicController.Sync++;
            AA.SynchronizationContext.Post(_ =>
            {
                try
                {
                    action();
                }
                catch { }
                DynamicController.Sync--;
            }, null);
        }

        public void SetBind(EBindingProperties property, string bind)
        {
            // Maps a property to the name of a form item; a second call for the same property
            // replaces the name.
            _bind[property] = bind;
        }

        private void InverseBind(EBindingProperties property, object value)
        {
            if (DynamicController.DisableBind) return;
            if (_bind.ContainsKey(property))
            {
                // The item is looked up by name in the current record of the active function's
                // view model.
                var item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                // This skips a write that would change nothing, as when DirectBind has just set
                // this time from the item.
                if (item != null && _time != item.Value as Time)
                    item.Value = _time;
            }
        }
        #endregion


        #region Fields
        private Dictionary<EBindingProperties, string> _bind = new Dictionary<EBindingProperties, string>();
        private string _timeFormat;
        private Time _time;
        #endregion


        #region Constructors
        public TimePickerView(Context context) : base(context)
        {
            Init();
        }

        public TimePickerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }
        #endregion


        #region Redistribution
        private bool disposed;

        protected override void Dispose(bool disposing)
        {
            // The flag makes a second Dispose skip the cleanup, though base.Dispose is still
            // called each time.
            if (!disposed)
            {
                if (disposing)
                {
                    _bind.Clear();
                }
                _bind = null;
                _timeFormat = null;
                _time = null;

                disposed = true;
            }
            base.Dispose(disposing);
        }
        #endregion


        #region Initialize
        private void Init()
        {
            // The format is read once here, so a later change to the user's format does not
            // reformat this field.
            _timeFormat = Mvx.Resolve<ISyvatecService>().UserInfo.timeformat;

            DropdownIcon = Context.GetString(Resource.String.material_design_icons_menu_down);

            SetReadOnly();
        }
        #endregion


        #region EventHandlers
        public override void ShowSoftInput()
        {
            // Focus only: the field is read-only, so no keyboard is shown.
            RequestFocus();
        }

        public class TimePickerDialogFragment : DialogFragment
        {
            private Context _context;
            private DateTime _time;
            private readonly TimePickerDialog.IOnTimeSetListener _listener;

            public TimePickerDialogFragment(Context context, DateTime time, TimePickerDialog.IOnTimeSetListener listener)
            {
                _context = context;
                _time = time;
                _listener = listener;
            }

            /// <summary>
            /// Always a 24-hour picker: the user's time format is made 24-hour when it is read
            /// (jsonUserinfo turns h into H).
            /// </summary>
            public override Dialog OnCreateDialog(Bundle savedState)
            {
                return new TimePickerDialog(_context, _listener, _time.Hour, _time.Minute, true);
            }
        }

        public override void DropDownEvent(object sender, EventArgs e)
        {
            // The dropdown icon opens the picker at PickerStart without the focus step a touch
            // needs.
            new TimePickerDialogFragment(Context, PickerStart, this).Show(SyvatecActivity.Activity?.FragmentManager, null);
        }

        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            // On gaining focus the form's keyboard is hidden, since this field takes no typing.
            if (gainFocus) SyvatecActivity.Activity?.CurrentDynamicFragment?.HideKeyboard();
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return base.OnTouchEvent(e);
            // When BaseEditText.OnTouchEvent returns true, the field takes focus and the touch
            // ends here without opening a picker.
            if (BaseEditText.OnTouchEvent(e))
            {
                RequestFocus();
                return true;
            }
            // The first touch only moves focus; the picker opens on a touch of the focused field.
            if (!HasFocus)
                return base.OnTouchEvent(e);
            // Opening on Down only gives one picker per gesture, not one for each move or lift.
            if (e.Action == MotionEventActions.Down)
                new TimePickerDialogFragment(Context, PickerStart, this).Show(SyvatecActivity.Activity?.FragmentManager, null);
            return base.OnTouchEvent(e);
        }

        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            // Seconds and milliseconds are zero; going through the setter updates the text and the
            // bound item.
            Time = new Time(hourOfDay, minute, 0, 0);
        }
        #endregion
    }
}
