/*
 * Shows chat messages grouped under string headers in a bindable list with a fast-scroll section
 * index. SetItemsSource flattens the grouped collection into one list of header strings and
 * messages, and builds lookup tables between flat positions and sections. GetItemViewType and
 * GetBindableView both sort a message by first-in-run, own or other's, and picture, document or
 * text, so Android recycles a row only into the same layout family. Picture rows load their
 * attachment through Picasso with BitmapTransform, and a PicassoCallback on the last row redraws
 * the list once its picture arrives.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Java.Lang;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Square.Picasso;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Syvatec.Core.Interfaces;
using Syvatec.Core.WebSocket.Objects;
using Syvatec.Droid.Fragments;

namespace Syvatec.Droid.Adapter
{
    public class GroupedChatListAdapter : MvxAdapter, ISectionIndexer
    {
        /// <summary>
        /// Header texts, cut to ten characters, that GetSections returns for the fast-scroll index.
        /// </summary>
        private Java.Lang.Object[] _sectionHeaders;
        /// <summary>
        /// For each section, the flat position of its header row.
        /// </summary>
        private List<int> _sectionLookup;
        /// <summary>
        /// For each flat position, the section it belongs to, with one entry for every header row
        /// and every message row.
        /// </summary>
        private List<int> _reverseSectionLookup;
        private ISyvatecService _syvatecService;
        private readonly IMvxValueConverter _keyConverter;
        private MvxListView _listView;
        /// <summary>
        /// 2.5 dp in pixels, which BitmapTransform reads as its corner radius. Because it is
        /// static, the most recently created adapter sets it for every instance.
        /// </summary>
        public static int _2d5dp;

        public GroupedChatListAdapter(MvxListView listView, IMvxAndroidBindingContext bindingContext, IMvxValueConverter keyConverter)
            : base(listView.Context, bindingContext)
        {
            _keyConverter = keyConverter;
            _listView = listView;
            // Converted once here, since BitmapTransform has no view from which to measure dips.
            _2d5dp = _listView.DipsToPixels(2.5f);
        }

        protected override void Dispose(bool disposing)
        {
            _syvatecService = null;
            _sectionHeaders = null;
            _sectionLookup?.Clear();
            _sectionLookup = null;
            _reverseSectionLookup?.Clear();
            _reverseSectionLookup = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Anything other than a grouped message collection clears the lookups and binds no items.
        /// After that the position lookups return 0 and GetSections returns null.
        /// </summary>
        protected override void SetItemsSource(IEnumerable list)
        {
            if (!(list is ObservableCollection<IGrouping<string, jsonWsMessage>> source))
            {
                _sectionHeaders = null;
                _sectionLookup = null;
                _reverseSectionLookup = null;
                base.SetItemsSource(null);
                return;
            }

            // Worked example: groups of 2 and 3 messages give the flat list [H0, m, m, H1, m, m,
            // m], section lookup [0, 3] and reverse lookup [0, 0, 0, 1, 1, 1, 1].
            var flatList = new List<object>();
            _sectionLookup = new List<int>();
            _reverseSectionLookup = new List<int>();
            var headerStrings = new List<string>();

            int sectionIndex = 0;

            foreach (var group in source)
            {
                // Records where the header will sit before anything of this group is added.
                _sectionLookup.Add(flatList.Count);

                var header = GetGroupHeader(group);
                headerStrings.Add(header);

                // Runs Count + 1 times, covering the header row as well as each message, so both
                // lookups stay aligned with the flat list.
                for (int i = 0; i <= group.Count(); i++)
                {
                    _reverseSectionLookup.Add(sectionIndex);
                }
                flatList.Add(header);
                flatList.AddRange(group.Select(x => x));
                sectionIndex++;
            }

            // Longer headers are cut to their first ten characters for the index, so
            // "abcdefghijkl" becomes "abcdefghij".
            _sectionHeaders = CreateJavaStringArray(headerStrings.Select(x => x.Length > 10 ? x.Substring(0, 10) : x).ToList());

            // The base adapter binds the flat list itself, so ItemsSource is this List<object>;
            // GetBindableView relies on that to find the last row.
            base.SetItemsSource(flatList);
        }

        private string GetGroupHeader(IGrouping<string, jsonWsMessage> group)
        {
            if (_keyConverter == null)
            {
                // Without a converter, the header is the text after the last '|' in the key, so
                // "x|y|Today" gives "Today". A key without '|' is used whole.
                return group.Key.ToString().Split('|').Last();
            }

            return (string)_keyConverter.Convert(group.Key, typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Maps a section index to the flat position of its header row.
        /// </summary>
        public int GetPositionForSection(int section)
        {
            if (_sectionLookup == null)
            {
                return 0;
            }

            return _sectionLookup[section];
        }

        /// <summary>
        /// Maps a flat row position, header rows included, to its section.
        /// </summary>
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

        /// <summary>
        /// Wraps each string as a Java string so Android receives the array as Java objects.
        /// </summary>
        private static Java.Lang.Object[] CreateJavaStringArray(List<string> inputList)
        {
            if (inputList == null) return null;

            var results = new Java.Lang.Object[inputList.Count];

            for (int i = 0; i < inputList.Count; i++)
            {
                results[i] = new Java.Lang.String(inputList[i]);
            }

            return results;
        }

        /// <summary>
        /// Codes 0 to 11 cover the twelve first/mine/picture/document combinations, and 12 marks a
        /// header; someone else's first text message, for example, gets 5. The codes must stay
        /// below ViewTypeCount, because the list keeps a separate pool of recycled rows per code.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = GetRawItem(position);
            if (item is jsonWsMessage message)
            {
                if (message.IsFirst)
                {
                    if (message.IsMine)
                    {
                        if (message.IsPicture)
                        {
                            return 0;
                        }
                        else if (message.IsDocument)
                        {
                            return 1;
                        }
                        return 2;
                    }
                    else
                    {
                        if (message.IsPicture)
                        {
                            return 3;
                        }
                        else if (message.IsDocument)
                        {
                            return 4;
                        }
                        return 5;
                    }
                }
                else
                {
                    if (message.IsMine)
                    {
                        if (message.IsPicture)
                        {
                            return 6;
                        }
                        else if (message.IsDocument)
                        {
                            return 7;
                        }
                        return 8;
                    }
                    else
                    {
                        if (message.IsPicture)
                        {
                            return 9;
                        }
                        else if (message.IsDocument)
                        {
                            return 10;
                        }
                        return 11;
                    }
                }
            }

            return 12;
        }

        /// <summary>
        /// Thirteen codes, 0 to 12, matching what GetItemViewType returns.
        /// </summary>
        public override int ViewTypeCount { get { return 13; } }

        /// <summary>
        /// Resolved from the container on first use and cached after that.
        /// </summary>
        private ISyvatecService SyvatecService => _syvatecService ?? (_syvatecService = Mvx.Resolve<ISyvatecService>());

        /// <summary>
        /// Picks one of twenty-four message layouts by compact mode, first-in-run, own or other's,
        /// and picture, document or text. Anything that is not a message uses the header layout.
        /// </summary>
        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if (dataContext is jsonWsMessage message)
            {
                View res = null;
                if (IsCompact)
                {
                    if (message.IsFirst)
                    {
                        if (message.IsMine)
                        {
                            if (message.IsPicture)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_mine_first_picture);
                            }
                            else if (message.IsDocument)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_mine_first_document);
                            }
                            else
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_mine_first);
                            }
                        }
                        else
                        {
                            if (message.IsPicture)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_yours_first_picture);
                            }
                            else if (message.IsDocument)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_yours_first_document);
                            }
                            else
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_yours_first);
                            }
                        }
                    }
                    else
                    {
                        if (message.IsMine)
                        {
                            if (message.IsPicture)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_mine_picture);
                            }
                            else if (message.IsDocument)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_mine_document);
                            }
                            else
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_mine);
                            }
                        }
                        else
                        {
                            if (message.IsPicture)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_yours_picture);
                            }
                            else if (message.IsDocument)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_yours_document);
                            }
                            else
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_compact_yours);
                            }
                        }
                    }
                }
                else
                {
                    if (message.IsFirst)
                    {
                        if (message.IsMine)
                        {
                            if (message.IsPicture)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_mine_first_picture);
                            }
                            else if (message.IsDocument)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_mine_first_document);
                            }
                            else
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_mine_first);
                            }
                        }
                        else
                        {
                            if (message.IsPicture)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_yours_first_picture);
                            }
                            else if (message.IsDocument)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_yours_first_document);
                            }
                            else
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_yours_first);
                            }
                        }
                    }
                    else
                    {
                        if (message.IsMine)
                        {
                            if (message.IsPicture)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_mine_picture);
                            }
                            else if (message.IsDocument)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_mine_document);
                            }
                            else
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_mine);
                            }
                        }
                        else
                        {
                            if (message.IsPicture)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_yours_picture);
                            }
                            else if (message.IsDocument)
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_yours_document);
                            }
                            else
                            {
                                res = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_line_yours);
                            }
                        }
                    }
                }

                // Looked up on every message row, picture or not.
                var iv = res.FindViewById<ImageView>(Resource.Id.chatpicture);
                // Any load still pending for this possibly reused view is cancelled first, so an
                // earlier row's picture cannot land in it.
                global::Square.Picasso.Picasso.With(_listView.Context).CancelRequest(iv);
                if (message.IsPicture)
                {
                    // Frame sizes for BitmapTransform: 224 dp is the output width, and 126 dp is
                    // the height used for wide pictures.
                    int maxWidth = _listView.DipsToPixels(224);
                    int minHeight = _listView.DipsToPixels(126);
                    // Only the last item gets a callback, which redraws the list once its picture
                    // has loaded.
                    // The redraw binds the last item again; it asks for one redraw per message, or the callback
                    // (told at once when the picture is cached) would redraw for ever.
                    if (ItemsSource is List<object> items && items.Last() == dataContext && _redrawn != message && (_redrawn = message) != null)
                        global::Square.Picasso.Picasso.With(_listView.Context).Load(message.AttachmentURL).Transform(new BitmapTransform(maxWidth, minHeight)).Into(
                            iv, new PicassoCallback() { ListView = _listView });
                    else
                        global::Square.Picasso.Picasso.With(_listView.Context).Load(message.AttachmentURL).Transform(new BitmapTransform(maxWidth, minHeight)).Into(iv);
                }
                else
                {
                    // Rows without a picture clear any image a recycled view still shows.
                    iv?.SetImageDrawable(null);
                }
                return res;
            }
            else
            {
                // Items that are not messages are the header strings added by SetItemsSource.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.chat_date);
            }
        }

        /// <summary>
        /// Chooses the compact layouts; the view type codes stay the same either way.
        /// </summary>
        public bool IsCompact { get; set; }

        /// <summary>
        /// The message a redraw callback was last requested for; the condition in GetBindableView
        /// compares against it.
        /// </summary>
        private jsonWsMessage _redrawn;
    }

    /// <summary>
    /// Picasso transformation that fits a picture to a width of maxWidth, crops it about the
    /// centre, rounds its corners and shades the bottom-right corner with a gradient.
    /// </summary>
    public class BitmapTransform : global::Java.Lang.Object, ITransformation
    {
        private int maxWidth;
        private int minHeight;

        /// <summary>
        /// Picasso folds this key into its cache key, and it is the same for every instance
        /// whatever the sizes.
        /// </summary>
        public string Key { get { return "bitmapTransform"; } }

        public BitmapTransform(int maxWidth, int minHeight)
        {
            this.maxWidth = maxWidth;
            this.minHeight = minHeight;
        }

        /// <summary>
        /// Worked example with maxWidth 448 and minHeight 252. A 1600x800 picture (ratio 2.0)
        /// scales to 504x252 and is shifted left by 28 into a 448x252 result. A 1200x1000 picture
        /// (ratio 1.2) scales to 537x448, shifted left by 44 into 448x448. An 800x1200 picture
        /// scales to 448x672, shifted up by 112 into 448x448.
        /// </summary>
        public Bitmap Transform(Bitmap source)
        {
            int targetWidth;
            int targetHeight;
            double aspectRatio = (double)source.Width / (double)source.Height;
            int newHeight;
            var matrix = new Matrix();
            if (source.Width > source.Height)
            {
                // Pictures at least 1.5 times as wide as high are scaled to the minHeight band.
                // Less wide ones are scaled so their height equals maxWidth, and they come out
                // square.
                if (aspectRatio >= 1.5)
                {
                    targetHeight = minHeight;
                    aspectRatio = (double)source.Width / (double)source.Height;
                    targetWidth = (int)(targetHeight * aspectRatio);
                    newHeight = minHeight;
                    // Centres horizontally by shifting left by half of the overflow.
                    matrix.SetTranslate(-(targetWidth - maxWidth) / 2, 0);
                }
                else
                {
                    targetHeight = maxWidth;
                    aspectRatio = (double)source.Width / (double)source.Height;
                    targetWidth = (int)(targetHeight * aspectRatio);
                    newHeight = maxWidth;
                    matrix.SetTranslate(-(targetWidth - maxWidth) / 2, 0);
                }
            }
            else
            {
                // Portrait and square pictures are scaled to maxWidth wide and cropped to a
                // maxWidth square, centred vertically; a square one needs no shift.
                targetWidth = maxWidth;
                aspectRatio = (double)source.Height / (double)source.Width;
                targetHeight = (int)(targetWidth * aspectRatio);
                newHeight = maxWidth;
                matrix.SetTranslate(0, -(targetHeight - maxWidth) / 2);
            }

            // Filtering is off, so the scaled copy is not smoothed.
            var result = Bitmap.CreateScaledBitmap(source, targetWidth, targetHeight, false);

            // The output has the frame's size, not the scaled size. The shader's translation
            // decides which part of the scaled picture fills the frame, and Clamp repeats edge
            // pixels wherever the picture does not reach.
            var bitmap = Bitmap.CreateBitmap(maxWidth, newHeight, source.GetConfig());
            var canvas = new Canvas(bitmap);
            var paint = new Paint();
            var shader = new BitmapShader(result, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
            shader.SetLocalMatrix(matrix);
            paint.SetShader(shader);
            paint.AntiAlias = true;
            // Draws the picture with rounded corners of radius _2d5dp.
            canvas.DrawRoundRect(0f, 0f, maxWidth, newHeight, GroupedChatListAdapter._2d5dp, GroupedChatListAdapter._2d5dp, paint);

            // The gradient runs from transparent to black, starting maxWidth/32 left of the right
            // edge and maxWidth/8 above the bottom and ending at the bottom-right corner. Clamp
            // keeps it transparent before the start and black past the end, so the second draw
            // darkens only that corner. With maxWidth 448 it starts 14 px left and 56 px up.
            paint.SetShader(new LinearGradient(maxWidth - maxWidth / 32, newHeight - ((maxWidth * 2) / 16), maxWidth, newHeight, Color.Transparent, Color.Black, Shader.TileMode.Clamp));
            canvas.DrawRoundRect(0f, 0f, maxWidth, newHeight, GroupedChatListAdapter._2d5dp, GroupedChatListAdapter._2d5dp, paint);
            shader.Dispose();
            shader = null;
            paint.Dispose();
            paint = null;
            canvas.Dispose();
            canvas = null;
            matrix.Dispose();
            matrix = null;
            // Both the source and the intermediate scaled bitmap are recycled, so only the
            // returned bitmap may be used afterwards.
            source.Recycle();
            result.Recycle();

            return bitmap;
        }
    }

    /// <summary>
    /// Picasso callback that makes the owning list redraw once a picture has loaded, then releases
    /// itself.
    /// </summary>
    public class PicassoCallback : global::Java.Lang.Object, ICallback
    {
        public MvxListView ListView { get; set; }

        /// <summary>
        /// On failure nothing is redrawn; the callback only disposes itself.
        /// </summary>
        public void OnError()
        {
            this.Dispose();
        }

        /// <summary>
        /// Redraws through the list's adapter, which must be a GroupedChatListAdapter. It then
        /// drops the list reference and disposes itself, so each callback triggers one redraw.
        /// </summary>
        public void OnSuccess()
        {
            (ListView.Adapter as GroupedChatListAdapter).NotifyDataSetChanged();
            this.ListView = null;
            this.Dispose();
        }
    }
}
