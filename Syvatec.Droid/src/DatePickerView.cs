using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Kernel;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using AA = Android.App.Application;
using Mvx = MvvmCross.Mvx;

namespace Syvatec.Droid
{
    public class DatePickerView : EditTextEx, DatePickerDialog.IOnDateSetListener, IBindable
    {
        #region Properties
        public DateTime? Date
        {
            get { return _date; }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    Text = _date?.ToString(_dateFormat);
                    InverseBind(EBindingProperties.Value, _date);
                }
            }
        }
        #endregion


        #region Override and Abstract
        public void DirectBind(EBindingProperties property, object value, bool force)
        {
#if __ANDROID__
            if (DynamicController.DisableBind) return;
#endif
            switch (property)
            {
                case EBindingProperties.Visibility:
                    var visible = (bool) value ? ViewStates.Visible : ViewStates.Gone;
                    if (force || (Visibility != visible))
                    {
                        DynamicController.Sync++;
                        AA.SynchronizationContext.Post(_ =>
                        {
                            try
                            {
                                Visibility = visible;
                            }
                            catch { }
                            DynamicController.Sync--;
                        }, null);
                    }
                    break;
                case EBindingProperties.Enabled:
                    if (force || (Enabled != (bool)value))
                    {
                        DynamicController.Sync++;
                        AA.SynchronizationContext.Post(_ =>
                        {
                            try
                            {
                                Enabled = (bool)value;
                            }
                            catch { }
                            DynamicController.Sync--;
                        }, null);
                    }
                    break;
                case EBindingProperties.Value:
                    if (force || (Date != (DateTime?) value))
                    {
                        DynamicController.Sync++;
                        AA.SynchronizationContext.Post(_ =>
                        {
                            try
                            {
                                Date = (DateTime?) value;
                            }
                            catch { }
                            DynamicController.Sync--;
                        }, null);
                    }
                    break;
            }
        }

        public void SetBind(EBindingProperties property, string bind)
        {
            if (!_bind.ContainsKey(property)) _bind.Add(property, bind);
            else _bind[property] = bind;
        }

        private void InverseBind(EBindingProperties property, object value)
        {
            if (DynamicController.DisableBind) return;
            if (_bind.ContainsKey(property))
                if (property == EBindingProperties.Value)
                {
                    var item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                    if (item != null)
                        if (_date != (DateTime?) item.Value)
                            item.Value = _date;
                }
        }
        #endregion


        #region Fields
        private Dictionary<EBindingProperties, string> _bind = new Dictionary<EBindingProperties, string>();
        private string _dateFormat;
        private DateTime? _date;
        #endregion


        #region Constructors
        public DatePickerView(Context context) : base(context)
        {
            Init();
        }

        public DatePickerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }
        #endregion


        #region Redistribution
        private bool disposed;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _bind.Clear();
                }
                _bind = null;
                _dateFormat = null;
                _date = null;

                disposed = true;
            }
            base.Dispose(disposing);
        }

        ~DatePickerView()
        {
            Dispose(false);
        }
        #endregion


        #region Initialize
        private void Init()
        {
            _dateFormat = Mvx.Resolve<ISyvatecService>().UserInfo.dateformat;

            DropdownIcon = Context.GetString(Resource.String.icon_caret);

            SetReadOnly();
        }
        #endregion


        #region EventHandlers
        public override void ShowSoftInput()
        {
            RequestFocus();
        }

        public class DatePickerDialogFragment : DialogFragment
        {
            private Context _context;
            private DateTime _date;
            private readonly DatePickerDialog.IOnDateSetListener _listener;

            public DatePickerDialogFragment(Context context, DateTime date, DatePickerDialog.IOnDateSetListener listener)
            {
                _context = context;
                _date = date;
                _listener = listener;
            }

            public override Dialog OnCreateDialog(Bundle savedState)
            {
                return new DatePickerDialog(_context, _listener, _date.Year, _date.Month - 1, _date.Day);
            }
        }

        public override void DropDownEvent(object sender, EventArgs e)
        {
            new DatePickerDialogFragment(Context, Date ?? DateTime.Now, this).Show(SyvatecActivity.Activity?.FragmentManager, null);
        }

        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            if (gainFocus) SyvatecActivity.Activity?.CurrentDynamicFragment?.HideKeyboard();
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return base.OnTouchEvent(e);
            if (BaseEditText.OnTouchEvent(e))
            {
                RequestFocus();
                return true;
            }
            // сначала обработает родитель
            if (!HasFocus)
                return base.OnTouchEvent(e);
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    new DatePickerDialogFragment(Context, Date ?? DateTime.Now, this).Show(SyvatecActivity.Activity?.FragmentManager, null);
                    break;
            }
            return base.OnTouchEvent(e);
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
        }
        #endregion
    }
}
