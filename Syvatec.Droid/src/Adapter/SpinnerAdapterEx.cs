/*
 * Spinner adapter that shows the current choice as an extra first row and lists the other
 * key/value pairs of a DynamicObject source below it. Choosing a pair removes it from the source
 * and puts the previous choice back, so the chosen pair does not also appear in the list under it.
 * While a choice exists, every position-based override subtracts one, so position 0 becomes the
 * hint row and the other positions go to MvxAdapter. The SelectedItem setter passes the chosen key
 * to the owning SpinnerView as SelectedObject and its value as text. Select and SetMandatory
 * decide which pair to assign, with _empty meaning no choice when the field is optional.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid.Adapter
{
    public class SpinnerAdapterEx : MvxAdapter
    {
        #region Private Data Members

        /// <summary>
        /// View type of the hint row. The value -1 is Android's ignore view type, so the list does
        /// not recycle these rows. It is also stored in the hint view's Tag, so that buildView can
        /// refuse to reuse that view as a normal row.
        /// </summary>
        private static int HINT_TYPE = -1;
        /// <summary>
        /// Pair with empty key and value that stands for nothing chosen. It is in the source only
        /// while the field is optional, and the setter turns it into a null SelectedObject.
        /// </summary>
        private static KeyValuePair<string, object> _empty = new KeyValuePair<string, object>(string.Empty, string.Empty);

        private Context _context;
        /// <summary>
        /// The current choice as a boxed KeyValuePair&lt;string, object&gt;, or null. While it is
        /// non-null, it is kept out of the source and every position is shifted by one.
        /// </summary>
        private object _selectedItem;
        #endregion

        #region Public Properties

        public SpinnerView Owner { get; set; }

        #endregion

        #region Constructor(s)

        public SpinnerAdapterEx(Context context) : this(context, MvxAndroidBindingContextHelpers.Current())
        {
        }

        public SpinnerAdapterEx(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
            _context = context;
            // The selected/hint row is inflated from these, in the same layout as the bound rows.
            ItemTemplateId = DropDownItemTemplateId = Android.Resource.Layout.SimpleDropDownItem1Line;
        }

        /// <summary>
        /// Uses the owner's context and works on the result of itemsSource.Clone(). The selected
        /// pairs are removed from and re-added to that result, and Dispose disposes it.
        /// </summary>
        public SpinnerAdapterEx(SpinnerView owner, IMvxAndroidBindingContext bindingContext, DynamicObject itemsSource) : base(owner.Context, bindingContext)
        {
            ItemsSource = itemsSource.Clone() as DynamicObject;
            Owner = owner;
            _context = Owner.Context;
            ItemTemplateId = DropDownItemTemplateId = Android.Resource.Layout.SimpleDropDownItem1Line;
        }

        #endregion

        #region Overrider(s)
        #region General
        /// <summary>
        /// Disposes the DynamicObject source too, so the adapter is expected to own whatever source
        /// it holds.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            (ItemsSource as DynamicObject)?.Dispose();
            _context = null;
            Owner = null;
            _selectedItem = null;
            base.Dispose(disposing);
        }

        protected override void SetItemsSource(IEnumerable list)
        {
            base.SetItemsSource(list);
        }

        #endregion

        #region Number and types of item layouts
        /// <summary>
        /// With a choice, position 0 maps to -1 and becomes the hint row. For example, with 3
        /// source pairs and a choice, Count is 4 and position 2 asks the base for its position 1.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            position = _selectedItem != null ? position - 1 : position;
            if (position == -1)
            {
                return HINT_TYPE;
            }

            return base.GetItemViewType(position);
        }
        #endregion

        #region Count
        public override int Count
        {
            get
            {
                // Adds one row for the hint at the top. Without a choice, the rows are just the
                // source.
                int count = base.Count;
                if (_selectedItem == null)
                {
                    return count;
                }
                else
                {
                    return count + 1;
                }
            }
        }
        #endregion

        #region Item retrieval
        public override object GetRawItem(int position)
        {
            position = _selectedItem != null ? position - 1 : position;
            if (position == -1)
            {
                return _selectedItem;
            }

            return base.GetRawItem(position);
        }

        /// <summary>
        /// Returns the pair's value as a Java string, and reads _selectedItem for the hint row.
        /// Both casts expect the source to hold KeyValuePair&lt;string, object&gt; items.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            position = _selectedItem != null ? position - 1 : position;

            // Position is shifted here, so the pair is read from the base source at that slot.
            KeyValuePair<string, object> kvp = position != -1 ? (KeyValuePair<string, object>)base.GetRawItem(position) : (KeyValuePair<string, object>)_selectedItem;

            return new Java.Lang.String(kvp.Value as string);
        }

        /// <summary>
        /// The hint row gets id 0. Other ids come from the base at the shifted position.
        /// </summary>
        public override long GetItemId(int position)
        {
            position = _selectedItem != null ? position - 1 : position;
            if (position == -1)
            {
                return 0;
            }
            return base.GetItemId(position);
        }
        #endregion

        #region Get the views
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return buildView(position, convertView, parent, false);
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return buildView(position, convertView, parent, true);
        }

        #endregion
        #endregion

        #region Public Methods

        /// <summary>
        /// A null key selects the empty pair. Any other key is looked up in the source, except a
        /// key equal to the current choice, which does nothing; that pair is out of the source at
        /// that point.
        /// </summary>
        public void Select(string key)
        {
            if (ItemsSource is DynamicObject dynamicObj)
            {
                if (key == null)
                {
                    SelectedItem = _empty;
                    return;
                }

                if (_selectedItem == null)
                {
                    SelectedItem = dynamicObj.GetKeyValuePair(key);
                }
                else if (((KeyValuePair<string, object>)_selectedItem).Key != key)
                {
                    SelectedItem = dynamicObj.GetKeyValuePair(key);
                }
            }
        }

        /// <summary>
        /// Mandatory mode removes the empty pair and makes sure a real pair is chosen. Optional
        /// mode offers the empty pair and chooses it when nothing is chosen.
        /// </summary>
        public void SetMandatory(bool mandatory)
        {
            if (ItemsSource is DynamicObject dynamicObj)
            {
                if (mandatory)
                {
                    if (dynamicObj.ContainsKey(_empty.Key))
                    {
                        dynamicObj.Remove(_empty.Key);
                    }

                    if (_selectedItem == null)
                    {
                        // Uses the first key of the source when nothing is chosen yet.
                        SelectedItem = dynamicObj.GetKeyValuePair(dynamicObj.Keys.First());
                    }
                    else if (((KeyValuePair<string, object>)_selectedItem).Key == _empty.Key)
                    {
                        // Cleared first so the setter does not put the empty pair back into the
                        // source right after it was removed.
                        _selectedItem = null;
                        SelectedItem = dynamicObj.GetKeyValuePair(dynamicObj.Keys.First());
                    }
                    else
                    {
                        // Assigning the same pair again makes the setter add and remove it once
                        // more and push it to the Owner again.
                        SelectedItem = _selectedItem;
                    }
                }
                else
                {
                    if (!dynamicObj.ContainsKey(_empty.Key))
                    {
                        dynamicObj.Add(_empty.Key, _empty.Value);
                    }

                    if (SelectedItem == null)
                    {
                        SelectedItem = _empty;
                    }
                }
            }
        }

        public object SelectedItem
        {
            get { return _selectedItem; }
            // Does nothing unless the source is a DynamicObject. A null value clears the Owner's
            // object and text.
            set
            {
                if (ItemsSource is DynamicObject dynamicObj)
                {
                    // Set while the source is edited and reset in finally, so it is cleared even
                    // if a step throws.
                    DynamicController.DisableEvent = true;
                    try
                    {
                        if (_selectedItem != null)
                        {
                            // The previous pair goes back into the source before the new one is
                            // taken out. A pair with a null key is not re-added.
                            KeyValuePair<string, object> kvpOld = ((KeyValuePair<string, object>)_selectedItem);
                            if (kvpOld.Key != null) dynamicObj.Add(kvpOld.Key, kvpOld.Value);
                        }

                        _selectedItem = value;

                        if (value != null)
                        {
                            KeyValuePair<string, object> kvp = (KeyValuePair<string, object>)value;
                            dynamicObj.Remove(kvp.Key);
                            if (kvp.Key == string.Empty)
                            {
                                Owner.SelectedObject = null;
                            }
                            else
                            {
                                // For numeric list kinds the key is parsed as Int32, so key "3"
                                // gives 3. Text lists keep the key string. Any other primitive
                                // leaves SelectedObject unchanged.
                                switch (Owner.Primitive)
                                {
                                    case jsonModelviewProp.EModelviewPropPrimitive.List:
                                    case jsonModelviewProp.EModelviewPropPrimitive.NumberList:
                                        Owner.SelectedObject = Convert.ToInt32(kvp.Key);
                                        break;
                                    case jsonModelviewProp.EModelviewPropPrimitive.TextList:
                                        Owner.SelectedObject = kvp.Key;
                                        break;
                                }
                            }

                            Owner.ReplaceText(kvp.Value as string);
                        }
                        else
                        {
                            Owner.SelectedObject = null;
                            Owner.ReplaceText(string.Empty);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        DynamicController.DisableEvent = false;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the chosen pair back into the source but keeps _selectedItem, so the list holds
        /// every pair again while the hint row stays.
        /// </summary>
        public void ResetItemsSource()
        {
            if (ItemsSource is DynamicObject dynamicObj)
            {
                DynamicController.DisableEvent = true;
                try
                {
                    if (_selectedItem != null)
                    {
                        KeyValuePair<string, object> kvpOld = ((KeyValuePair<string, object>)_selectedItem);
                        dynamicObj.Add(kvpOld.Key, kvpOld.Value);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    DynamicController.DisableEvent = false;
                }
            }
        }

        #endregion
        /// <summary>
        /// Every bound row uses the one-line layout and binds to the pair's Value, not to the pair
        /// itself.
        /// </summary>
        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            templateId = Android.Resource.Layout.SimpleDropDownItem1Line;
            var data = (KeyValuePair<string, object>)dataContext;

            return base.GetBindableView(convertView, data.Value, parent, templateId);
        }

        #region Private Methods

        /// <summary>
        /// Inflated fresh on each call, ignoring convertView. A real choice is shown at full
        /// opacity. The empty pair instead shows the Hint of the grandparent TextInputLayoutEx,
        /// dimmed to 0.38 alpha; the text is null if the grandparent is another type.
        /// </summary>
        private View GetHintView(View convertView, ViewGroup parent, bool isDropDownView)
        {
            LayoutInflater inflater = LayoutInflater.From(_context);
            int layoutId = isDropDownView ? DropDownItemTemplateId : ItemTemplateId;
            TextView view = (TextView)inflater.Inflate(layoutId, parent, false);

            KeyValuePair<string, object> kvp = (KeyValuePair<string, object>)_selectedItem;
            if (kvp.Key != null && kvp.Key != _empty.Key)
            {
                view.Text = kvp.Value as string;
                view.Alpha = 1.0f;
            }
            else
            {
                view.Text = (Owner.Parent.Parent as TextInputLayoutEx)?.Hint;
                view.Alpha = 0.38f;
            }

            view.SetBackgroundResource(Resource.Drawable.abc_spinner_textfield_background_material);

            // Marks the view as a hint row so that buildView will not reuse it for a normal row.
            view.Tag = new JavaWrapper<int>(HINT_TYPE);

            return view;
        }

        // Source: https://android.googlesource.com/platform/frameworks/base/+/64a54a7/core/java/android/widget/ArrayAdapter.java#209
        private View buildView(int position, View convertView, ViewGroup parent, bool isDropDownView)
        {
            if (GetItemViewType(position) == HINT_TYPE)
            {
                return GetHintView(convertView, parent, isDropDownView);
            }

            // A recycled view is kept only when its Tag is a JavaWrapper<int> that is not the hint
            // type. Untagged views and hint views are dropped, so the base inflates a new row.
            if (convertView != null)
            {
                convertView = convertView.Tag != null
                               && convertView.Tag is JavaWrapper<int>
                               && (convertView.Tag as JavaWrapper<int>).Item != HINT_TYPE
                                    ? convertView : null;
            }

            if (isDropDownView)
            {
                return base.GetDropDownView(position, convertView, parent);
            }

            return base.GetView(position, convertView, parent);
        }


        #endregion

    }
}
