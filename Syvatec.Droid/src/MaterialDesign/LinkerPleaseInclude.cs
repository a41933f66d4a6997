/*
 * The methods here are not called for their results. Each one touches events, properties or
 * constructors that bindings reach only by reflection, so the Xamarin linker sees a static use of
 * them and keeps them in a linked build. If a body were run, it would change the control; the
 * CheckBox handler, for example, inverts Checked. A new bound control, property or event gets its
 * own reference here.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Android.App;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;

namespace Syvatec.Droid.MaterialDesign
{
   /// <summary>
   /// Adding a new control or particularly propreties / events to bind?
   /// Voodoo magic may be required.
   /// Add that property or event to this class
   /// </summary>
   public class LinkerPleaseInclude
   {
      public void Include()
      {
         // References the ReferenceConverter constructor, so type conversion used by bindings
         // survives linking.
         new System.ComponentModel.ReferenceConverter(typeof(void));
      }

      public void Include(Button button)
      {
         // Keeps the Click event and the Text getter and setter.
         button.Click += delegate { button.Text = button.Text ?? ""; };
      }

      public void Include(CheckBox checkBox)
      {
         // Keeps CheckedChange and both accessors of Checked for CheckBox; the same pattern is
         // repeated for Switch and CompoundButton below.
         checkBox.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs args)
         {
            checkBox.Checked = !checkBox.Checked;
         };
      }

      public void Include(Switch @switch)
      {
         @switch.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs args)
         {
            @switch.Checked = !@switch.Checked;
         };
      }

      public void Include(Android.Views.View view)
      {
         view.Click += delegate
         {
            // Keeps the generic View.Click event and ContentDescription.
            view.ContentDescription = view.ContentDescription ?? "";
         };
      }

      public void Include(Android.Widget.TextView text)
      {
         // Keeps AfterTextChanged together with Text and Hint; the CheckedTextView overload
         // repeats this for that type.
         text.AfterTextChanged += delegate { text.Text = text.Text ?? ""; };
         text.Hint = text.Hint ?? "";
      }

      public void Include(CheckedTextView text)
      {
         text.AfterTextChanged += delegate { text.Text = text.Text ?? ""; };
         text.Hint = text.Hint ?? "";
      }

      public void Include(Android.Widget.CompoundButton cb)
      {
         cb.CheckedChange += delegate { cb.Checked = !cb.Checked; };
      }

      public void Include(Android.Widget.SeekBar sb)
      {
         // Keeps ProgressChanged and both accessors of Progress.
         sb.ProgressChanged += delegate { sb.Progress = sb.Progress + 1; };
      }

      public void Include(RadioGroup radioGroup)
      {
         radioGroup.CheckedChange += delegate (object sender, RadioGroup.CheckedChangeEventArgs args)
         {
            // Keeps the RadioGroup CheckedChange event, CheckedId and Check.
            radioGroup.Check(args.CheckedId);
         };
      }

      public void Include(RadioButton radioButton)
      {
         radioButton.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs args)
         {
            radioButton.Checked = args.IsChecked;
         };
      }

      public void Include(RatingBar ratingBar)
      {
         // Keeps RatingBarChange and both accessors of Rating.
         ratingBar.RatingBarChange += delegate { ratingBar.Rating = 0.0f + ratingBar.Rating; };
      }

      public void Include(Activity act)
      {
         // Keeps the Activity Title getter and setter.
         act.Title = act.Title ?? "";
      }

      public void Include(INotifyCollectionChanged changed)
      {
         changed.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs e)
         {
            // The Format call only reads every NotifyCollectionChangedEventArgs property, so their
            // getters stay referenced.
            string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems, e.NewStartingIndex, e.OldItems, e.OldStartingIndex);
         };
      }

      public void Include(ICommand command)
      {
         // Keeps CanExecuteChanged, CanExecute and Execute on ICommand.
         command.CanExecuteChanged += delegate
         {
            if (command.CanExecute(null))
               command.Execute(null);
         };
      }

      public void Include(MvxPropertyInjector injector)
      {
         // Only the constructor reference matters; assigning to the parameter has no effect
         // outside.
         injector = new MvxPropertyInjector();
      }

      public void Include(INotifyPropertyChanged changed)
      {
         changed.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
         {
            // Reads PropertyName so its getter is referenced.
            var name = e.PropertyName;
         };
      }

      public void Include(MvxTaskBasedBindingContext context)
      {
         // Keeps Dispose and the parameterless constructor of MvxTaskBasedBindingContext.
         context.Dispose();
         new MvxTaskBasedBindingContext().Dispose();
      }

      public void Include(MvvmCross.Navigation.MvxNavigationService service, MvvmCross.ViewModels.IMvxViewModelLoader loader)
      {
         // Keeps the MvxNavigationService constructor that takes a view-model loader; the result
         // is discarded.
         service = new MvvmCross.Navigation.MvxNavigationService(null, loader);
      }
   }
}
