using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using MvvmCross;

using Syvatec.Core;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using static Syvatec.Core.Rest.Objects.jsonModelviewProp;
using static Syvatec.Core.Rest.Objects.jsonViewlistitem;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Fragments;

namespace Syvatec.Droid.Adapter
{
    public class ListViewSortColumnDescriptions
    {
        public string ColumnName { get; set; }

        public EListSortDirection SortDirection { get; set; }
        public enum EListSortDirection
        {
            Ascending,
            Descending
        }
    }

    public class ListViewExColumn : IDisposable, IBindable
    {
        private string _headerText;
        private bool _visible;

        public LayoutRules TextAlignment { get; set; }

        public GravityFlags HeaderTextAlignment { get; set; }

        public int HeaderCellTextSize { get; set; }

        public string MappingName { get; set; }
        public bool IsDataTable { get; set; }
        public string UniqueMapping { get; set; }

        public void DirectBind(EBindingProperties property, object value, bool force = false)
        {
            if (DynamicController.DisableBind) return;
            switch (property)
            {
                case EBindingProperties.Visible:
                    {
                        bool? visible = (bool?) value;
                        if (visible == null) return;
                        if (force || Visible != visible.Value)
                        {
                            DynamicController.Sync++;
                            Application.SynchronizationContext.Post(_ =>
                            {
#if DEBUG
                                try
                                {
#endif
                                    Visible = visible.Value;
                                    DynamicController.Sync--;
#if DEBUG
                                }
                                catch
                                {
                                }
#endif
                        }, null);
                        }

                        break;
                    }
                case EBindingProperties.HeaderText:
                    {
                        if (force || HeaderText != (string) value)
                        {
                            DynamicController.Sync++;
                            Application.SynchronizationContext.Post(_ =>
                            {
#if DEBUG
                                try
                                {
#endif
                                    HeaderText = (string) value;
                                    DynamicController.Sync--;
#if DEBUG
                                }
                                catch
                                {
                                }
#endif
                        }, null);
                        }

                        break;
                    }
            }
        }

        public void SetBind(EBindingProperties property, string bind)
        {
        }

        private void InverseBind(EBindingProperties property, object value)
        {
        }

        public string HeaderText
        {
            get => _headerText;
            set
            {
                _headerText = value;
#if DEBUG
                try
                {
#endif
                    if (HeaderTextView != null)
                    {
                        HeaderTextView.Text = _headerText;
                        if (AutoSize)
                            SetWidth(HeaderTextView, _headerText, true);
                    }
#if DEBUG
                }
                catch
                {
                }
#endif
            }
        }

        public bool Visible
        {
            set
            {
                _visible = value;
                if (!_visible)
                    Hide();
                else
                    Show();
            }
            get => _visible;
        }


        public void Hide()
        {
            if (HeaderLayout != null)
                HeaderLayout.Visibility = ViewStates.Gone;
            if (RightPadding != null)
                RightPadding.Visibility = ViewStates.Gone;

            foreach (var Cell in CellsContent)
            {
                Cell.LayoutParameters.Width = 0;

                Cell.RequestLayout();
                Cell.Invalidate();
            }
        }

        public void Show()
        {
            if (HeaderLayout != null)
                HeaderLayout.Visibility = ViewStates.Visible;
            if (RightPadding != null)
                RightPadding.Visibility = ViewStates.Visible;

            foreach (var Cell in CellsContent)
            {
                Cell.LayoutParameters.Width = (int) Width;
                Cell.RequestLayout();
                Cell.Invalidate();
            }
        }

        public void Dispose()
        {
            _headerText = null;
            MappingName = null;
            UniqueMapping = null;
            HeaderTextView = null;
            RightPadding = null;
            _format = null;
            Style?.Dispose();
            Style = null;
            RefStyle = null;
            Function?.Dispose();
            Function = null;
            HeaderLayout = null;
            CellsContent?.Clear();
            CellsContent = null;
            _syvatecService = null;
            GC.SuppressFinalize(this);
        }

        private static ISyvatecService _syvatecService;
        private EModelviewPropPrimitive _primitive;

        public ISyvatecService SyvatecService
        {
            get
            {
                _syvatecService = _syvatecService ?? Mvx.Resolve<ISyvatecService>();
                return _syvatecService;
            }
        }

        private string _format;

        public EModelviewPropPrimitive Primitive
        {
            get => _primitive;
            set
            {
                _primitive = value;
                switch (_primitive)
                {
                    case EModelviewPropPrimitive.@long:
                    case EModelviewPropPrimitive.@int:
                        _format = "#,0";
                        TextAlignment = IsDataTable ? LayoutRules.AlignParentRight : LayoutRules.AlignParentLeft;
                        HeaderTextAlignment = GravityFlags.Right | GravityFlags.CenterVertical;
                        break;
                    case EModelviewPropPrimitive.@decimal:
                        _format = "#,0.##";
                        TextAlignment = IsDataTable ? LayoutRules.AlignParentRight : LayoutRules.AlignParentLeft;
                        HeaderTextAlignment = GravityFlags.Right | GravityFlags.CenterVertical;
                        break;
                    case EModelviewPropPrimitive.@bool:
                        TextAlignment = IsDataTable ? LayoutRules.AlignParentRight : LayoutRules.AlignParentLeft;
                        HeaderTextAlignment = GravityFlags.Right | GravityFlags.CenterVertical;
                        break;
                    case EModelviewPropPrimitive.date:
                        _format = SyvatecService.UserInfo.dateformat;
                        TextAlignment = IsDataTable ? LayoutRules.AlignParentRight : LayoutRules.AlignParentLeft;
                        HeaderTextAlignment = GravityFlags.Right | GravityFlags.CenterVertical;
                        break;
                    case EModelviewPropPrimitive.datetime:
                        _format = SyvatecService.UserInfo.dateformat + " " + SyvatecService.UserInfo.timeformat;
                        TextAlignment = IsDataTable ? LayoutRules.AlignParentRight : LayoutRules.AlignParentLeft;
                        HeaderTextAlignment = GravityFlags.Right | GravityFlags.CenterVertical;
                        break;
                    case EModelviewPropPrimitive.time:
                        _format = SyvatecService.UserInfo.timeformat;
                        TextAlignment = IsDataTable ? LayoutRules.AlignParentRight : LayoutRules.AlignParentLeft;
                        HeaderTextAlignment = GravityFlags.Right | GravityFlags.CenterVertical;
                        break;
                    case EModelviewPropPrimitive.unique:
                    case EModelviewPropPrimitive.@enum:
                        if (Type == EViewLIstItemType.data)
                            TextAlignment = LayoutRules.CenterInParent;
                        else
                            TextAlignment = LayoutRules.AlignParentLeft;
                        HeaderTextAlignment = GravityFlags.Left | GravityFlags.CenterVertical;
                        break;
                    default:
                        break;
                }

                HeaderLayout?.SetGravity(HeaderTextAlignment);
            }
        }

        public string GetFormattedValue(object value)
        {
            if (value == null) return null;
            switch (_primitive)
            {
                case EModelviewPropPrimitive.@long:
                    try
                    {
                        var rs = ((int) value).ToString(_format);
                        return rs;
                    }
                    catch (Exception x)
                    {
                        var rs = Convert.ToDecimal(value).ToString(_format);
                        return rs;
                    }
                case EModelviewPropPrimitive.@int:
                    return ((int) value).ToString(_format);
                case EModelviewPropPrimitive.@decimal:
                    return Convert.ToDecimal(value).ToString(_format);
                case EModelviewPropPrimitive.@bool:
                    return ((bool) value).ToString();
                case EModelviewPropPrimitive.date:
                    return ((DateTime) value).ToString(_format);
                case EModelviewPropPrimitive.datetime:
                    return ((DateTime) value).ToString(_format);
                case EModelviewPropPrimitive.time:
                    return ((Time) value).ToString(_format);
                default:
                    return value?.ToString();
            }
        }

        public SyvatecFilter<string> Style { get; set; }
        public string RefStyle { get; set; }
        public SyvatecFilter<string> Function { get; set; }

        public bool AutoSize { get; set; }

        public bool Sortable { get; set; }


        public bool Fixed { get; set; }


        public LinearLayout HeaderLayout { get; set; }

        public TextView HeaderTextView { get; set; }
        public LinearLayout RightPadding { get; set; }

        public EViewLIstItemType Type { get; set; }

        public List<View> CellsContent { get; set; } = new List<View>();

        public float Width { get; set; } = float.NaN;
        public int Padding { get; set; } = 16;

        public bool SetWidth(ImageViewEx image)
        {
            if (!AutoSize) return false;
            Padding = 48;
            var imageWidth = image.Width + LayoutHelperExtensions.DipsToPixels(image, 8);
            if (Width < imageWidth)
            {
                Width = imageWidth;
                foreach (var cell in CellsContent)
                {
                    cell.LayoutParameters.Width = (int) Width;
                    cell.RequestLayout();
                    cell.Invalidate();
                }

                return true;
            }

            (image.Parent as View).LayoutParameters.Width = (int) Width;
            return false;
        }

        public bool SetWidth(TextView text, string value, bool isHeader = false)
        {
            if (!AutoSize) return false;
            Padding = 48;
            float valueWidth = 0;
            if (value != null)
                valueWidth = text.Paint.MeasureText(value) + LayoutHelperExtensions.DipsToPixels(text, 8) +
                             (isHeader ? LayoutHelperExtensions.DipsToPixels(text, 20) : 0);
            if (Width < valueWidth)
            {
                Width = valueWidth;
                if (Visible)
                    foreach (var cell in CellsContent)
                    {
                        cell.LayoutParameters.Width = (int) Width;
                        cell.RequestLayout();
                        cell.Invalidate();
                    }

                return true;
            }

            if (Visible)
                (text.Parent as View).LayoutParameters.Width = (int) Width;
            return false;
        }
    }
}
