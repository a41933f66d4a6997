/*
 * Keeps a form's data object in step with its view model. When a field changes, NotifyChange runs
 * any named action, rebinds the fields that depend on it and reruns validation, all on background
 * tasks kept in a shared static bag. Dependencies and validators must be registered first through
 * AddNotifyChange and AddValidator. Results are written back into the data object as
 * "<field>_error" and "_isvalid" entries. Static counters let callers suspend notification or
 * events across all controllers, and WaitTasks blocks until queued work finishes.
 */
using Syvatec.Core.Interfaces;
using MvvmCross;
using MvvmCross.Navigation;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace Syvatec.Core.ViewModels
{
    public class DynamicController : IDisposable
    {
        private ISyvatecService _syvatecService;

        /// <summary>
        /// Shared by every controller, so WaitTasks drains work started by any instance.
        /// </summary>
        private static ConcurrentBag<Task> Tasks = new ConcurrentBag<Task>();
        private DynamicViewModel _dynamicViewModel = null;

        public DynamicObject Sender { get; private set; }
        public static SynchronizationCounter Sync { get; set; } = new SynchronizationCounter();

        private bool disposed = false;

        public DynamicController()
        {
        }
        /// <summary>
        /// Links both ways: the data object gets this controller as its NativeController, so it can
        /// reach the controller that validates it.
        /// </summary>
        public DynamicController(DynamicViewModel dynamicViewModel, DynamicObject dynamicObject)
        {
            Sender = dynamicObject;
            _dynamicViewModel = dynamicViewModel;
            dynamicObject.NativeController = this;
        }
        /// <summary>
        /// With disposing false (the finalizer path), references are only dropped; the data object
        /// is disposed and the collections emptied only on an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Sender?.Dispose();

                    _notifychange?.Clear();
                    _validators?.Clear();
                    while (!_validatorsList.IsEmpty) _validatorsList?.TryTake(out IValidator value);
                }
                _syvatecService = null;
                Sender = null;
                _dynamicViewModel = null;
                _notifychange = null;
                _validators = null;
                _validatorsList = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DynamicController()
        {
            Dispose(false);
        }

        public DynamicObject DynamicObject { set { Sender = value; } }
        public DynamicViewModel DynamicViewModel { set { _dynamicViewModel = value; } }
        /// <summary>
        /// Resolved from the MvvmCross container on first use and then cached in the field.
        /// </summary>
        private ISyvatecService SyvatecService { get { _syvatecService = _syvatecService ?? Mvx.Resolve<ISyvatecService>(); return _syvatecService; } }
        public static bool DisableBind { get; set; } = false;

        /// <summary>
        /// Loops on Count rather than on a snapshot, so tasks added while waiting are drained too;
        /// tasks that are already finished, faulted or cancelled are only disposed.
        /// </summary>
        public static void WaitTasks()
        {
            while (Tasks.Count > 0)
            {
                if (Tasks.TryTake(out Task task))
                {
                    if (!task.IsCanceled && !task.IsCompleted && !task.IsFaulted)
                        task.Wait();
                    task.Dispose();
                }
            }
        }

        public static int _event = 0;
        /// <summary>
        /// Works as a nesting counter. Each true adds one and each false removes one, but never
        /// below zero, so events stay disabled until every disabling caller has re-enabled them.
        /// Example: set true twice and false once, and it still reads true.
        /// </summary>
        public static bool DisableEvent { get { return _event != 0; } set { if (value) Interlocked.Increment(ref _event); else if (_event > 0) Interlocked.Decrement(ref _event); } }
        public static int _refresh = 0;
        /// <summary>
        /// The same nesting counter as DisableEvent; NotifyChange reads it to skip dependent
        /// rebinding and validation.
        /// </summary>
        public static bool DisableNotify { get { return _refresh != 0; } set { if (value) Interlocked.Increment(ref _refresh); else if (_refresh > 0) Interlocked.Decrement(ref _refresh); } }

        /// <summary>
        /// Returns without waiting, and both tasks go into the shared bag. The first runs the
        /// action and refreshes dependents; the second validates the changed field and its
        /// dependents.
        /// </summary>
        public void NotifyChange (string key, string action)
        {
            Tasks.Add(Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(action))
                    SyvatecService.EngageAction(action, null, null, null);
                // The flag is read when the task runs, not when it was queued.
                if (!DisableNotify && _notifychange.ContainsKey(key))
                {
                    // When any rebound field reported being mandatory, the whole form is
                    // revalidated. Validate(false) resolves to the bool overload with noText
                    // false, so texts and "_isvalid" are rewritten.
                    if (NotifyAllChange (key))
                        Validate (false);
                }
            }));
            if (!DisableNotify)
            {
                Tasks.Add(Task.Run(() =>
                {
                    Validate(key);
                    // The form's error texts are bound to the view model: they show the new result.
                    _dynamicViewModel?.RaiseAllPropertiesChanged();
                }));
            }
        }
        /// <summary>
        /// Rebinds each dependent of key in parallel and then follows that dependent's own
        /// dependents. Returns true when any field bound anywhere in that chain reported being
        /// mandatory.
        /// </summary>
        private bool NotifyAllChange(string key)
        {
            bool MandatoryChanged = false;

            Parallel.ForEach(_notifychange[key], (name) =>
            {
                try
                {
                    // Binding runs on the UI thread, and GetResult blocks this worker until it is
                    // done, so the mandatory flag is set before it is read.
                    Mvx.Resolve<MvvmCross.Base.IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() =>
                    {
                        _dynamicViewModel.Current.DirectBind(name, Sender[name], out bool mandatory);

                        if (mandatory)
                            MandatoryChanged = true;
                    }, true).GetAwaiter().GetResult();

                    // Polls every 25 ms until the shared SynchronizationCounter is back to zero,
                    // so work counted there finishes before this field's dependents are followed.
                    while (!Sync.InIdle)
                        Thread.Sleep(25);
                    // Skipping a field that lists itself stops direct self-recursion.
                    if (key != name)
                    {
                        if (_notifychange.ContainsKey(name) && NotifyAllChange (name))
                            MandatoryChanged = true;
                    }

                }
                catch (Exception ex)
                {
                    // Failures are only logged; the other dependents keep going and the flag is
                    // still returned.
                    App.DebugOutput?.LogRoutine(ex.ToString());
                }
            });

            return MandatoryChanged;
        }
        /// <summary>
        /// Validates the field itself and those of its dependents that have validators. Example:
        /// key "age" with dependent "total", both with validators, writes "age_error" and
        /// "total_error".
        /// </summary>
        public void Validate(string key)
        {
            List<string> validateList = new List<string>();
            if (_validators.ContainsKey(key))
                validateList.Add(key);
            if (_notifychange.ContainsKey(key))
                validateList.AddRange(_validators.Keys.Intersect(_notifychange[key]));

            if (validateList.Count > 0)
            {
                string error = string.Empty;
                foreach (var validationKey in validateList)
                {
                    error = string.Empty;
                    // For each field, the last validator in bag order to return non-empty text
                    // decides the message. When all of them return empty text, an empty string is
                    // written, which clears an earlier message.
                    foreach (var validator in _validators[validationKey])
                    {
                        var errorString = string.Empty;
                        validator.Validate(Sender, out errorString);
                        if (errorString != string.Empty)
                            error = errorString;
                    }
                    Sender[$"{validationKey}_error"] = error;
                }
            }
        }
        /// <summary>
        /// With noText false, every validator runs in ascending Priority, its texts are written and
        /// the overall result is stored. With noText true, only group validators run and only their
        /// texts are written, leaving "_isvalid" untouched.
        /// </summary>
        public async Task Validate(bool noText = false)
        {
            string error = string.Empty;
            Dictionary<string, string> errors = new Dictionary<string, string>();

            if (!noText)
            {
                bool isValid = true;

                foreach (var validator in _validatorsList.OrderBy(i => { return i.Priority; }))
                {
                    try
                    {
                        // A validator that throws leaves isValid unchanged, because the compound
                        // assignment never completes, and its message is shown in an alert.
                        isValid &= validator.Validate (Sender, out error);
                    }
                    catch (Exception ex)
                    {
                        await Mvx.Resolve<IDisplayDialog>()?.DisplayAlert("Exception", ex.Message, "OK");
                    }

                    // Texts from validators sharing a Name are joined: "Required" and "Invalid"
                    // give "Required, Invalid". An empty text on either side keeps the other one.
                    if (!errors.ContainsKey(validator.Name))
                        errors.Add(validator.Name, error);
                    else
                        errors[validator.Name] = ((string.IsNullOrEmpty(errors[validator.Name])) ? error : string.IsNullOrEmpty(error) ? errors[validator.Name] : $"{errors[validator.Name]}, {error}");
                }
                foreach (var validationValue in errors)
                    Sender[$"{validationValue.Key}_error"] = validationValue.Value;
                errors.Clear();
                // Stored both in the data object and on the view model, so bindings and code see
                // the same result.
                if (Sender.ContainsKey("_isvalid"))
                    Sender[$"_isvalid"] = isValid;
                else
                    Sender.Add("_isvalid", isValid);
                _dynamicViewModel.IsValid = isValid;
            }
            else 
            {
                foreach (var validator in _validatorsList.OfType<IGroupValidator>())
                {
                    try
                    {
                        validator.Validate(Sender, out error);
                    }
                    catch (Exception ex)
                    {
                        await Mvx.Resolve<IDisplayDialog>()?.DisplayAlert("Exception", ex.Message, "OK");
                    }

                    if (!errors.ContainsKey(validator.Name))
                        errors.Add(validator.Name, error);
                    else
                        errors[validator.Name] = ((string.IsNullOrEmpty(errors[validator.Name])) ? error : string.IsNullOrEmpty(error) ? errors[validator.Name] : $"{errors[validator.Name]}, {error}");
                }
                foreach (var validationValue in errors)
                    Sender[$"{validationValue.Key}_error"] = validationValue.Value;
                errors.Clear();
            }
        }
        /// <summary>
        /// Case-insensitive map from a field to the fields that are rebound when it changes.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentBag<string>> _notifychange = new ConcurrentDictionary<string, ConcurrentBag<string>> (StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Validators grouped per field, used by the single-field Validate.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentBag<IValidator>> _validators = new ConcurrentDictionary<string, ConcurrentBag<IValidator>> (StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Flat list of every registered validator, used by whole-form validation.
        /// </summary>
        private ConcurrentBag<IValidator> _validatorsList = new ConcurrentBag<IValidator>();
        /// <summary>
        /// Creates the entry if needed and appends each dependency that is not already listed.
        /// </summary>
        public void AddNotifyChange(string name, string[] dependencies)
        {
            if (!_notifychange.ContainsKey(name))
                _notifychange.TryAdd(name, new ConcurrentBag<string>());
            foreach (string d in dependencies)
            {
                if (!_notifychange[name].Contains(d))
                    _notifychange[name].Add(d);
            }
        }
        public void AddNotifyChange(string name, string dependency)
        {
            // Returns quietly once Dispose has nulled the map.
            if (_notifychange == null)
                return;
            // A dotted name registers the dependency under every prefix: "a.b.c" adds it to "a",
            // "a.b" and "a.b.c", so a change reported at any of those levels reaches it.
            if (name.IndexOf ('.') != -1)
            {
                var parts = name.Split('.');
                string temp = string.Empty;
                foreach (var part in parts)
                {
                    string add = $"{temp}{part}";

                    if (!_notifychange.ContainsKey (add))
                        _notifychange.TryAdd(add, new ConcurrentBag<string>());
                    if (!_notifychange[add].Contains(dependency))
                        _notifychange[add].Add(dependency);
                    temp = $"{add}.";
                }
            }
            else
            {
                if (!_notifychange.ContainsKey(name))
                    _notifychange.TryAdd(name, new ConcurrentBag<string>());
                if (!_notifychange[name].Contains(dependency))
                    _notifychange[name].Add(dependency);
            }
        }
        /// <summary>
        /// Empties each per-field bag before clearing the map, then empties the flat list.
        /// </summary>
        public void ClearValidator()
        {
            foreach (var v in _validators.Values)
            {
                while (v.Count > 0) v.TryTake(out IValidator value);
            }
            _validators.Clear();
            while (!_validatorsList.IsEmpty) _validatorsList?.TryTake(out IValidator value);
        }
        /// <summary>
        /// A validator added under two keys appears twice in the flat list, so it runs twice in
        /// whole-form validation.
        /// </summary>
        public void AddValidator(string key, IValidator validator)
        {
            _validatorsList.Add(validator);
            if (!_validators.ContainsKey(key))
                _validators.TryAdd(key, new ConcurrentBag<IValidator>());
            _validators[key].Add(validator);
        }

        /// <summary>
        /// The count is static, so every instance, including the shared Sync, reads and changes one
        /// process-wide value. ++ and -- return the same instance, so "Sync++" can be applied to
        /// the static property.
        /// </summary>
        public class SynchronizationCounter
        {
            static int _synchronization;

            public static SynchronizationCounter operator ++(SynchronizationCounter a)
            {
                Interlocked.Increment(ref _synchronization);
                return a;
            }

            public static SynchronizationCounter operator --(SynchronizationCounter a)
            {
                // The count stops at zero instead of going negative.
                if (_synchronization > 0)
                    Interlocked.Decrement(ref _synchronization);
                return a;
            }

            public bool InIdle => (_synchronization == 0);
            public void Clear()
            {
                _synchronization = 0;
            }
        }
    }
}
