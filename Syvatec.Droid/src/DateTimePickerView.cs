/*
 * Provides a field that picks a date and then a time through two chained dialogs, shows the result
 * as text, and keeps it in sync with a view-model item. A tap on the focused field or the dropdown
 * opens the date dialog, and OnDateSet opens the time dialog with this view as the listener.
 * OnTimeSet combines the two parts and assigns DateTime. The DateTime setter rewrites Text with
 * the user's date and time formats and calls InverseBind, which writes the value back to the bound
 * item. DirectBind goes the other way, posting model changes onto the UI synchronization context.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using System;
using System.Collections.Generic;
using Android.Views;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using MvvmCross;
using Syvatec.Droid.Utils;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Kernel;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Services;
using Java.Lang;

namespace Syvatec.Droid
{
    public class DateTimePickerView : EditTextEx, DatePickerDialog.IOnDateSetListener, TimePickerDialog.IOnTimeSetListener, IBindable
    {
        #region Constructors

        public DateTimePickerView(Context context) : base(context)
        {
            Init();
        }

        public DateTimePickerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        #endregion

        #region Methods

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The binding map is emptied only on the explicit dispose path; the finalizer
                    // just drops the reference.
                    _bind.Clear();
                }

                _bind = null;
                _dateFormat = null;
                _timeFormat = null;
                _datetime = null;

                disposed = true;
            }
            base.Dispose(disposing);
        }

        ~DateTimePickerView() => Dispose(false);

        private void Init()
        {
            // Both format strings are read once here from the user info and are reused by every
            // later Text update.
            _dateFormat = Mvx.Resolve<ISyvatecService>().UserInfo.dateformat;
            _timeFormat = Mvx.Resolve<ISyvatecService>().UserInfo.timeformat;

            DropdownIcon = Context.GetString(Resource.String.material_design_icons_menu_down);

            SetReadOnly();
        }

        /// <summary>
        /// Focus is requested without opening a keyboard, and OnFocusChanged hides any keyboard
        /// already open.
        /// </summary>
        public override void ShowSoftInput() { RequestFocus(); }

        public override void DropDownEvent(object sender, System.EventArgs e)
        {
            // The dialog starts on the current value, or on the present moment when none is set.
            DatePickerView.DatePickerDialogFragment dialog = new DatePickerView.DatePickerDialogFragment(Context, DateTime ?? System.DateTime.Now, this);
            dialog.Show(SyvatecActivity.Activity?.FragmentManager, null);
        }

        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            if (gainFocus)
                SyvatecActivity.Activity?.CurrentDynamicFragment?.HideKeyboard();

            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
        }

        /// <summary>
        /// Disabled fields get base handling. A hit that BaseEditText consumes only takes focus. An
        /// unfocused field passes the touch to the base, so the first tap focuses it, and a press
        /// on the focused field opens the date dialog.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return base.OnTouchEvent(e);

            if (BaseEditText.OnTouchEvent(e))
            {
                RequestFocus();

                return true;
            }
            if (!HasFocus)
                return base.OnTouchEvent(e);
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    DatePickerView.DatePickerDialogFragment dialog = new DatePickerView.DatePickerDialogFragment(Context, DateTime ?? System.DateTime.Now, this);
                    dialog.Show(SyvatecActivity.Activity?.FragmentManager, null);
                    break;
            }

            return base.OnTouchEvent(e);
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Android months are zero-based, so monthOfYear 0 becomes month 1. The time dialog is
            // seeded from the previous DateTime or now, not from the date just picked.
            _date = new System.DateTime(year, monthOfYear + 1, dayOfMonth);

            TimePickerView.TimePickerDialogFragment dialog = new TimePickerView.TimePickerDialogFragment(Context, DateTime ?? System.DateTime.Now, this);
            dialog.Show(SyvatecActivity.Activity?.FragmentManager, null);
        }

        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            // Hours and minutes are added to DateTime.MinValue only to build a TimeOfDay, e.g. 14
            // and 30 give 14:30, which is added to midnight of _date.
            System.DateTime timeOfDay = new System.DateTime();
            timeOfDay = timeOfDay.AddHours(hourOfDay);
            timeOfDay = timeOfDay.AddMinutes(minute);

            DateTime = _date.Date.Add(timeOfDay.TimeOfDay);
        }

        public void DirectBind(EBindingProperties property, object value, bool force)
        {
            if (DynamicController.DisableBind)
                return;

            switch (property)
            {
                case EBindingProperties.Visible:
                    {
                        ViewStates visible = ((bool)value) ? ViewStates.Visible : ViewStates.Gone;

                        if (force || Visibility != visible)
                        {
                            // Sync counts posts that have not run yet. It is incremented before
                            // posting and decremented inside the callback after the try, so a
                            // throwing assignment still brings the count back down.
                            DynamicController.Sync++;

                            Application.SynchronizationContext.Post(_ => {
                                try { Visibility = visible; }
                                catch { }

                                DynamicController.Sync--;
                            }, null);
                        }
                    }
                    break;
                case EBindingProperties.Enabled:
                    if (force || Enabled != (bool)value)
                    {
                        DynamicController.Sync++;

                        Application.SynchronizationContext.Post(_ => {
                            try { Enabled = (bool)value; }
                            catch { }

                            DynamicController.Sync--;
                        }, null);
                    }
                    break;
                case EBindingProperties.Value:
                    // The comparison is on nullable values, so a null value differs from any set
                    // DateTime.
                    if (force || DateTime != (System.DateTime?)value)
                    {
                        DynamicController.Sync++;

                        Application.SynchronizationContext.Post(_ => {
                            try { DateTime = (System.DateTime?)value; }
                            catch { }

                            DynamicController.Sync--;
                        }, null);
                    }
                    break;
            }
        }

        public void SetBind(EBindingProperties property, string bind)
        {
            // A property has at most one bound item name; a later call replaces it.
            if (!_bind.ContainsKey(property))
                _bind.Add(property, bind);
            else
                _bind[property] = bind;
        }

        private void InverseBind(EBindingProperties property, object value)
        {
            if (DynamicController.DisableBind)
                return;

            // Only Value is written back, and only when the item differs, which stops a DirectBind
            // update from echoing into the model.
            if (_bind.ContainsKey(property))
                switch (property)
                {
                    case EBindingProperties.Value:
                        krnlItem item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);

                        if (item != null && DateTime != (System.DateTime?)item.Value)
                            item.Value = DateTime;
                        break;
                }
        }

        #endregion

        #region Properties
        private string _dateFormat;
        private string _timeFormat;
        private System.DateTime _date;
        private System.DateTime? _datetime;
        private bool disposed;

        private Dictionary<EBindingProperties, string> _bind = new Dictionary<EBindingProperties, string>();


        public System.DateTime? DateTime
        {
            get
            {
                return _datetime;
            }
            set
            {
                // The setter does nothing when the value is unchanged. Otherwise the date and time
                // are joined by a space, null clears the text, and the new value is pushed to the
                // bound item.
                if (_datetime != value)
                {
                    _datetime = value;

                    Text = _datetime.HasValue ? $"{_datetime?.ToString(_dateFormat)} {_datetime?.ToString(_timeFormat)}" : string.Empty;

                    InverseBind(EBindingProperties.Value, _datetime);
                }
            }
        }
        #endregion
    }
}
