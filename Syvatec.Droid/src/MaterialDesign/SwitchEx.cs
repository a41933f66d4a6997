/*
 * A Switch bound to view-model items through binding paths stored per property. DirectBind pushes
 * model values onto the control by posting to the application's SynchronizationContext, and
 * InverseBind writes the control's Checked or selected entry back to the view-model item named by
 * the path. There are two modes. Without ItemsSource the switch is a plain boolean. With
 * ItemsSource, its first KeyValuePair<string, object> stands for off and its second for on, and
 * SelectedObject returns the key converted according to Primitive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Extensions;
using Syvatec.Core.Interfaces;
using static Syvatec.Core.Rest.Objects.jsonModelviewProp;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;

namespace Syvatec.Droid.MaterialDesign
{
   public class SwitchEx : Switch, IBindable
   {
      /// <summary>
      /// Holds a boxed KeyValuePair&lt;string, object&gt; taken from ItemsSource, or null until one
      /// is chosen.
      /// </summary>
      private object _selectedItem;
      public IEnumerable ItemsSource { get; set; }
      public EModelviewPropPrimitive Primitive { get; set; }
      /// <summary>
      /// Maps each bound property to the path that GetItem resolves in the active view model.
      /// </summary>
      private Dictionary<EBindingProperties, string> _bind = new Dictionary<EBindingProperties, string>();

      public SwitchEx(Context context) : base(context)
      {
         // The base raises CheckedChange for user taps and for code writing base.Checked, so both
         // paths reach the write-back.
         CheckedChange += SwitchEx_CheckedChange;
      }

      #region Dispose
      bool disposed;
      protected override void Dispose(bool disposing)
      {
         if (!disposed)
         {
            if (disposing)
            {
               _bind.Clear();
            }
            _bind = null;

            _selectedItem = null;
            disposed = true;
         }
         base.Dispose(disposing);
      }

      ~SwitchEx()
      {
         Dispose(false);
      }
      #endregion

      public void DirectBind(EBindingProperties property, object value, bool force)
      {
         // While the global DisableBind flag is set, model values are not applied.
         if (DynamicController.DisableBind)
            return;

         switch (property)
         {
            case EBindingProperties.Visible:
               // false hides the switch with Gone, so it takes no space in the layout.
               ViewStates visible = ((bool)value ? ViewStates.Visible : ViewStates.Gone);
               if (force || Visibility != visible)
               {
                  // Sync counts posts that have not run yet. It goes up before the post and down
                  // inside the callback, after the assignment, even if the setter throws and the
                  // exception is swallowed.
                  DynamicController.Sync++;
                  Android.App.Application.SynchronizationContext.Post(_ =>
                  {
                     try
                     {
                        this.Visibility = visible;
                     }
                     catch { }
                     DynamicController.Sync--;
                  }, null);
               }
               break;

            case EBindingProperties.Enabled:
               if (force || Enabled != (bool)value)
               {
                  DynamicController.Sync++;
                  Android.App.Application.SynchronizationContext.Post(_ =>
                  {
                     try
                     {
                        this.Enabled = (bool)value;
                     }
                     catch { }
                     DynamicController.Sync--;
                  }, null);
               }
               break;

            case EBindingProperties.SelectedObject:
               // Unless force is set, the post is skipped only when the value is the same object
               // the getter returns.
               if (force || this.SelectedObject != value)
               {
                  DynamicController.Sync++;
                  Android.App.Application.SynchronizationContext.Post(_ =>
                  {
                     try
                     {
                        this.SelectedObject = value;
                     }
                     catch { }
                     DynamicController.Sync--;
                  }, null);
               }
               break;

            case EBindingProperties.Checked:
               if (force || this.Checked != (bool)value)
               {
                  DynamicController.Sync++;
                  Android.App.Application.SynchronizationContext.Post(_ =>
                  {
                     try
                     {
                        // Assigns through the new Checked setter, which writes back to the model
                        // only when the value actually changes.
                        this.Checked = (bool)value;
                     }
                     catch { }
                     DynamicController.Sync--;
                  }, null);
               }
               break;

            default:
               break;
         }
      }

      public void SetBind(EBindingProperties property, string bind)
      {
         // A property has at most one path; binding it again replaces the earlier path.
         if (!_bind.ContainsKey(property))
         {
            _bind.Add(property, bind);
         }
         else
         {
            _bind[property] = bind;
         }
      }

      private void InverseBind(EBindingProperties property, object value)
      {
         if (DynamicController.DisableBind)
            return;

         // Properties without a path are never written back.
         if (_bind.ContainsKey(property))
         {
            switch (property)
            {
               case EBindingProperties.SelectedObject:
                  // The path is resolved against the current view model of the active function; if
                  // there is no such item, nothing is written.
                  var item = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                  if (item != null)
                  {
                     // object.Equals compares by value, so a model already holding the same key is
                     // not written again.
                     if (!object.Equals(SelectedObject, item.Value))
                     {
                        item.Value = SelectedObject;
                     }
                  }
                  break;

               case EBindingProperties.Checked:
                  var checkedItem = SyvatecService.Service.ActiveFunction.ViewModel.Current.Value.GetItem(_bind[property]);
                  if (checkedItem != null)
                  {
                     // The model item's value is cast to bool, so a Checked binding needs a
                     // boolean item.
                     if (Checked != (bool)checkedItem.Value)
                     {
                        checkedItem.Value = this.Checked;
                     }
                  }
                  break;
            }
         }
      }

      /// <summary>
      /// This hides base.Checked instead of overriding it. Code holding the control as a Switch or
      /// CompoundButton sets the base property directly, and only the CheckedChange handler sees
      /// that change.
      /// </summary>
      public new bool Checked
      {
         get => base.Checked;
         set
         {
            if (base.Checked != value)
            {
               base.Checked = value;
               InverseBind(EBindingProperties.Checked, value);
            }
         }
      }

      private void SwitchEx_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
      {
         // A plain on/off switch (vbSwitch) has no entries and is bound through Checked only:
         // a toggle by the user is written back here.
         if (ItemsSource == null)
         {
            // The write-back uses the same path as the Checked setter; its own comparison stops a
            // second write when the model already matches.
            InverseBind(EBindingProperties.Checked, Checked);
            return;
         }
         // Off selects entry 0 and on selects entry 1, so ItemsSource must hold at least two
         // KeyValuePair<string, object>. With entries ("N", …) and ("Y", …), switching on selects
         // "Y".
         object v = null;
         if (!this.Checked)
         {
            v = (KeyValuePair<string, object>)ItemsSource.ElementAt(0);
         }
         else
         {
            v = (KeyValuePair<string, object>)ItemsSource.ElementAt(1);
         }

         // Boxed KeyValuePair equality compares key and value, so selecting the same entry again
         // writes nothing back.
         if (!v.Equals(this._selectedItem))
         {
            this._selectedItem = v;
            InverseBind(EBindingProperties.SelectedObject, _selectedItem);
         }
      }

      public object SelectedObject
      {
         get
         {
            if (_selectedItem == null)
               return null;

            // For example, a key "1" becomes 1 for int or byte primitives; any other primitive
            // returns null.
            switch (Primitive)
            {
               case EModelviewPropPrimitive.@string:
                  return ((KeyValuePair<string, object>)_selectedItem).Key;
               case EModelviewPropPrimitive.@int:
               case EModelviewPropPrimitive.@byte:
                  return Convert.ToInt32(((KeyValuePair<string, object>)_selectedItem).Key);
            }

            return null;
         }
         set
         {
            // Returns early when value is the stored entry itself or equal to it.
            if (_selectedItem == value || (_selectedItem != null && _selectedItem.Equals(value)))
               return;

            if (value == null)
            {
               // A null selection falls back to the first entry, the off position.
               _selectedItem = this.ItemsSource.ElementAt(0);
            }
            else
            {
               // A non-null value is looked up by its string form, so ItemsSource must be a
               // DynamicObject here. For example, int 1 is looked up as "1".
               _selectedItem = ((ItemsSource as DynamicObject).GetKeyValuePair(value.ToString()));
            }

            // GetPosition finds the entry's index: index 0 leaves the switch off, and any other
            // index turns it on.
            bool isChecked = this.ItemsSource.GetPosition(this._selectedItem) == 0 ? false : true;
            if (isChecked != this.Checked)
            {
               // Setting base.Checked skips the new setter's Checked write-back. The CheckedChange
               // it raises then finds the same entry already stored, so it does not write the
               // selection back a second time.
               base.Checked = isChecked;
            }

            // The selection is written back whether or not the switch position changed.
            InverseBind(EBindingProperties.SelectedObject, _selectedItem);
         }
      }
   }
}
