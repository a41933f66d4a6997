/*
 * Feeds a list view with debug rows, one DebugLine per row. GetView fills four text fields from
 * the line's item and picks which fields to show by the line's type. Clear disposes every line
 * before dropping it from the list.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Droid.Adapter
{
    public class DebugAdapter : ArrayAdapter<DebugLine>
    {
        public DebugAdapter(Context context, List<DebugLine> list) : base(context, 0, list)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            DebugLine line = GetItem(position);

            // The list hands back earlier rows for reuse, so each case below sets every field and
            // overwrites what the previous line left.
            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context).Inflate(Droid.Resource.Layout.debug_line, parent, false);
            }

            TextView o = (TextView)convertView.FindViewById(Resource.Id.debug_offset);
            TextView t = (TextView)convertView.FindViewById(Resource.Id.debug_type);
            TextView n = (TextView)convertView.FindViewById(Resource.Id.debug_name);
            TextView v = (TextView)convertView.FindViewById(Resource.Id.debug_value);

            // Five spaces per indent level, so an item at Indent 2 is pushed right by ten spaces.
            o.Text = new string(' ', line.Item.Indent * 5);

            switch (line.Type)
            {
                case DebugLine.EDebugLineType.Header:
                    t.Text = line.Item.Type.ToString();
                    n.Text = line.Item.Name;
                    v.Text = string.Empty;
                    break;
                // A footer or continuation row leaves type and name blank so its message lines
                // up under the one above.
                case DebugLine.EDebugLineType.Footer:
                case DebugLine.EDebugLineType.Continue:
                    t.Text = string.Empty;
                    n.Text = string.Empty;
                    // Index selects which of the item's messages this row shows, so several rows
                    // can share one item.
                    v.Text = line.Item.Messages[line.Index];
                    break;
                case DebugLine.EDebugLineType.Message:
                    t.Text = line.Item.Type.ToString();
                    n.Text = line.Item.Name;
                    v.Text = line.Item.Messages[line.Index];
                    break;
            }

            return convertView;
        }

        public new void Add(DebugLine line)
        {
            base.Add(line);
        }

        /// <summary>
        /// Each held line is disposed before the base list is emptied, so no line may be used after
        /// Clear.
        /// </summary>
        public override void Clear()
        {
            for (int i = 0; i < Count; i++)
            {
                GetItem(i).Dispose();
            }

            base.Clear();
        }
    }
}
