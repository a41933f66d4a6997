using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Syvatec.Core.WebSocket.Objects;

namespace Syvatec.Droid.Adapter
{
    /// <summary>
    /// Flattens groups into one list of header strings followed by their items, and serves the
    /// fast-scroll index.
    /// </summary>
    public abstract class GroupedListAdapter<TItem> : MvxAdapter, ISectionIndexer where TItem : class
    {
        #region Private Data Members

        private Java.Lang.Object[] _sectionHeaders;

        // These lists tell Android where in the list the headers are (section -> position)
        // and to which section each position belongs (position -> section).
        private List<int> _sectionLookup;
        private List<int> _reverseSectionLookup;
        private readonly IMvxValueConverter _keyConverter;

        #endregion

        #region Constructor(s)

        protected GroupedListAdapter(Context context, IMvxAndroidBindingContext bindingContext, IMvxValueConverter keyConverter) : base(context, bindingContext)
        {
            _keyConverter = keyConverter;
        }

        #endregion

        #region Overrider(s)

        protected override void Dispose(bool disposing)
        {
            _sectionHeaders = null;
            _sectionLookup?.Clear();
            _sectionLookup = null;
            _reverseSectionLookup?.Clear();
            _reverseSectionLookup = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Group our data up and add the headers as objects in our list.
        /// Keep track of the indexes for where the headers are added.
        /// This is because Android needs to know which data is a "section" item
        /// </summary>
        protected override void SetItemsSource(IEnumerable list)
        {
            // Any source other than this exact collection type clears the list and the index.
            var baseList = list as ObservableCollection<IGrouping<string, TItem>>;
            if (baseList == null)
            {
                _sectionHeaders = null;
                _sectionLookup = null;
                _reverseSectionLookup = null;
                base.SetItemsSource(null);
                return;
            }

            //must be a src data type list here.
            var incomingList = new List<object>();

            _sectionLookup = new List<int>();
            _reverseSectionLookup = new List<int>();
            var headerList = new List<string>();

            int section = 0;

            foreach (var group in baseList)
            {
                // Each header's flat position, for example groups of 2 and 3 give positions 0 and
                // 3.
                _sectionLookup.Add(incomingList.Count);

                string header = GetGroupHeader(group);
                headerList.Add(header);
                // Uses <= so one entry is added for the header plus one per item; for groups of 2
                // and 3 the entries are 0,0,0,1,1,1,1.
                for (var i = 0; i <= group.Count(); i++)
                {
                    _reverseSectionLookup.Add(section);
                }

                incomingList.Add(header);
                incomingList.AddRange(group.Select(x => x));  //THIS NEEDS TO BE A LIST<OBJECT>! (cast fails)
                section++;
            }

            _sectionHeaders =
                CreateJavaStringArray(headerList.Select(x=> x.Length > 10 ? x.Substring(0, 10) : x).ToList());   // Only takes 10 letters as caption

            base.SetItemsSource(incomingList);
        }

        /// <summary>
        /// The view type must match the layout picked in GetBindableView, or recycled views get the
        /// wrong layout.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (GetRawItem(position) is TItem)
            {
                return 0; //it actually was an item
            }

            return 1; //this was a header
        }

        // Define the number of cell types that will need to be reused
        public override int ViewTypeCount => 2;

        #endregion

        #region Interface ISectionIndexer Implementation

        public int GetPositionForSection(int section)
        {
            if (_sectionLookup == null)
            {
                return 0;
            }

            // Throws for a section beyond the group count.
            return _sectionLookup[section];
        }

        public int GetSectionForPosition(int position)
        {
            if (_reverseSectionLookup == null)
            {
                return 0;
            }

            return _reverseSectionLookup[position];
        }

        public Java.Lang.Object[] GetSections()
        {
            return _sectionHeaders;
        }

        private string GetGroupHeader(IGrouping<string, TItem> group)
        {
            // Without a converter the group key is used as is.
            return _keyConverter == null ?
                group.Key.ToString() :
                (string)_keyConverter.Convert(group.Key, typeof(string), null, CultureInfo.CurrentUICulture);
        }

        private static Java.Lang.Object[] CreateJavaStringArray(List<string> inputList)
        {
            if (inputList == null)
            {
                return null;
            }

            var headers = new Java.Lang.Object[inputList.Count];
            for (var i = 0; i < inputList.Count; i++)
            {
                headers[i] = new Java.Lang.String(inputList[i]);
            }

            return headers;
        }

        #endregion
    }

    /// <summary>
    /// The grouped board list: board rows under their group headers.
    /// </summary>
    public class GroupedBoardListAdapter : GroupedListAdapter<jsonWsBoard>
    {
        public GroupedBoardListAdapter(Context context, IMvxAndroidBindingContext bindingContext, IMvxValueConverter keyConverter) : base(context, bindingContext, keyConverter)
        {
        }

        //use extra GetBindableView method here to get the correct layout
        protected override View GetBindableView(
            View convertView,
            object dataContext,
            ViewGroup parent,
            int templateId)
        {
            return (dataContext is jsonWsBoard) ?
                base.GetBindableView(convertView, dataContext, parent, Resource.Layout.board_iplist_item_grouped) :
                base.GetBindableView(convertView, dataContext, parent, Resource.Layout.board_iplist_item_header);
        }
    }
}
