// Bindet ein BaseViewModel-Item an eine generische View.
// Ermöglicht Two-Way-Binding von BaseViewModel und Anzeigedevice.
using System;
using System.Collections.Concurrent;
using System.Linq;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;

namespace Syvatec.Core.ViewModels
{
  /// <summary>
  /// Connects the named items of a DynamicObject to the views that display them. Each key can have
  /// several bindings, and each binding pairs a view with the view property it fills. Only the
  /// first binding of a key sets up change tracking on the object and on the controller.
  /// </summary>
  public class ModelView : IDisposable
  {
    private DynamicViewModel _viewModel;
    /// <summary>
    /// Keys are compared ignoring case, so "Name" and "name" share one bag of bindings.
    /// </summary>
    private ConcurrentDictionary<string, ConcurrentBag<BindingRef>> _binding
    = new ConcurrentDictionary<string, ConcurrentBag<BindingRef>>(StringComparer.OrdinalIgnoreCase);
    private class BindingRef
    {
      public Interfaces.IBindable View { get; set; }
      public Interfaces.EBindingProperties Property { get; set; }
    }

    public Interfaces.IDynamicView View { get; set; }    

    // Konnektor für das richtige Anzeigen und die Aktionsmeldungen
    public string ViewName { get; set; }

    public DynamicObject Value { get; private set; }
    public DynamicController Controller { get; private set; }
    public jsonFunction Functions { get; private set; }
    public IRestField Dynamic { get; set; }
 
    public ModelView(DynamicViewModel viewModel, DynamicObject value, jsonFunction functions, IRestField dynamic)
    {
      _viewModel = viewModel;
      Value = value;
      Functions = functions;
      this.Dynamic = dynamic;

      // An object that already has a native controller keeps it, and that controller is pointed at
      // this object and view model. Otherwise a new controller is built for the pair.
      if (value.NativeController != null)
      {
        Controller = value.NativeController;
        Controller.DynamicObject = value;
        Controller.DynamicViewModel = viewModel;
      }
      else
      {
        Controller = new DynamicController(viewModel, value);
      }
    }

    private bool disposed = false;

    /// <summary>
    /// Only an explicit Dispose releases the bound views, closes View and disposes the controller.
    /// The finalizer path only drops the references.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          if (_binding != null)
          {
            foreach (var bl in _binding.Values)
              while (bl.TryTake(out BindingRef result)) result.View = null;
          }
          _binding.Clear();
          // Close receives true when there is no view model or its ViewModelCount is 0.
          View?.Close(_viewModel == null || _viewModel.ViewModelCount == 0);
          Controller?.Dispose();
        }
        _binding = null;
        Value = null;
        Controller = null;
        View = null;
        ViewName = null;
        Functions = null;
        Dynamic = null;
        _viewModel = null;
        disposed = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    ~ModelView() => Dispose(false);

    /// <summary>
    /// The object's native controller reference is cleared and Value is dropped before Dispose
    /// runs, so the object no longer holds a native controller afterwards.
    /// </summary>
    public void DisposeWithoutValue()
    {
      Value.NativeController = null;
      Value = null;
      Dispose();
    }

    // Binde die View mit den Objektelementen
    public void AddBind(string key, Interfaces.IBindable view , Interfaces.EBindingProperties property)
    {
      // For a new key, the object is asked to report changes to that key if it does not already.
      // The controller is told which keys to watch. A filter item contributes its Dependencies,
      // and any other item contributes its own key. A repeated key only appends another binding.
      if (!_binding.ContainsKey(key))
      {
        _binding.TryAdd(key, new ConcurrentBag<BindingRef>());
        _binding[key].Add(new BindingRef() { View = view, Property = property });
        if (!Value.HasOnChange(key)) Value.AddOnChange(key);
        if (Value.GetItem(key)?.Value is IRestSyvatecFilter filter)
        {
          Controller.AddNotifyChange(key, filter.Dependencies.ToArray());
        }
        else
        {
          Controller.AddNotifyChange(key, key);
        }
      }
      else
      {
        _binding[key].Add(new BindingRef() { View = view, Property = property });
      }
    }

    public void ClearBind()
    {
      // Every binding is flattened across all keys so each view reference can be released before
      // the map is emptied.
      foreach (var bl in _binding.Values.SelectMany(i => i))
        bl.View = null;
      _binding.Clear();
    }

    /// <summary>
    /// Pushes the current value of every bound key into each of its views, passing true as the last
    /// argument. The first exception is logged and ends the loop, so later bindings are skipped.
    /// </summary>
    public void ApplyBind()
    {
      try
      {
        App.DebugOutput?.LogRoutine($"_binding = {_binding.Count.ToString()}");
        foreach (var item in _binding)
        {
          foreach (var bind in item.Value)
          {
            App.DebugOutput?.LogRoutine($" {item.Key} - Property: {bind.Property.ToString()} {Value[item.Key]?.ToString() ?? "null"}");
            bind.View.DirectBind(bind.Property, Value[item.Key], true);
          }
        }
      }
      catch (Exception ex)
      {
        App.DebugOutput?.LogRoutine(ex.Message);
      }

    }

    // Binde einen Wert mit der View
    public bool DirectBind(string key, object value, out bool isMandatory)
    {
      isMandatory = false;
      if (_binding.ContainsKey(key))
      {
        foreach (var item in _binding[key])
        {
          // This is set when any binding of the key is the mandatory one.
          isMandatory |= item.Property == Interfaces.EBindingProperties.ismandatory;
          item.View?.DirectBind(item.Property, value, false);
          App.DebugOutput?.LogRoutine($"{item.Property.ToString()} {item.View?.GetType().Name} {value ?? "null"}");
        }
        return true;
      }
      return false;
    }
  }

}
