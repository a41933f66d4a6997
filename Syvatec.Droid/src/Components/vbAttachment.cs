/*
 * Builds an Android card for one attachment field and wires it to the view model. The card holds a
 * 16:9 image area, a title, a line showing the bound value, and a button bar with Clear,
 * pick-from-library and, on devices with a camera, take-picture actions. The row goes into the
 * parent's contents or, when a format map is given, into the view named by the field's formatref.
 * The image and text follow the view-model entry Current.Value keyed by BindingSource through
 * _bindingSet bindings. Clear writes that entry directly, while the picture buttons pass its key
 * to the dynamic fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using Android.Support.Constraints;
using Android.Views;
using Android.Util;
using Plugin.DeviceInfo;
using MvvmCross.Droid.Support.V4;
using Android.Support.V7.Widget;
using Android.Support.V4.Content;
using Syvatec.Core.Rest.Objects;
using Syvatec.Droid.Interfaces;
using Android.Graphics;
using Square.Picasso;
using Android.Support.V4.Widget;
using Syvatec.Droid.Fragments;
using Syvatec.Core.ViewModels;
using static Syvatec.Core.Rest.Objects.jsonViewformatdevice;

namespace Syvatec.Droid.Components
{
    // iOS:vbAttachmentCell
    // Android:vbAttachment
    public class vbAttachment : ComponentBase
    {
        /// <summary>
        /// Shared fields are copied from the fragment before any view is built; json is expected to
        /// be a jsonAttachment, and its BindingSource becomes the key every binding and button
        /// below uses.
        /// </summary>
        public override void Add(Core.Rest.Interfaces.IRestInterface json, DynamicFragment dynamicView, object parent, object format)
        {
            ViewGroup layout = parent as ViewGroup;
            // An IContents parent supplies its inner Contents group, which replaces the parent
            // itself as the target.
            if (parent is IContents)
                layout = (parent as IContents).Contents;
            // The format argument counts as a layout map only when it is a Dictionary<string,
            // ObjectLayout>; anything else leaves layouts null and the row goes into layout.
            Dictionary<string, ObjectLayout> layouts = format as Dictionary<string, ObjectLayout>;

            _dynamicView = dynamicView;
            _syvatecService = _dynamicView._syvatecService;
            _vm = _dynamicView.ViewModel;
            _style = null;

            var combo = json as jsonAttachment;
            // string.Format turns BindingSource into a string key; a null BindingSource yields an
            // empty string.
            var bind = string.Format("{0}", combo.BindingSource);

            LinearLayout line = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                Orientation = Orientation.Horizontal
            };
            // With a format map, formatref must be one of its keys, otherwise the dictionary
            // indexer throws.
            if (layouts == null)
                layout.AddView(line);
            else
                (layouts[combo.formatref].View as ViewGroup).AddView(line);

            // Width 0 with weight 1 lets this cell share the row width with any sibling of equal
            // weight.
            LinearLayout contents = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 1.0f)
            };
            line.AddView(contents);

            // On any idiom other than tablet, an empty cell of equal weight follows, so the card
            // gets half the row; on tablets it takes the whole row.
            if (CrossDeviceInfo.Current.Idiom != Plugin.DeviceInfo.Abstractions.Idiom.Tablet)
            {
                var leftCell = new LinearLayout(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 1.0f)
                };
                line.AddView(leftCell);
            }

            // 1 dp converted to pixels becomes the card's shadow elevation.
            int elevation = LayoutHelperExtensions.DipsToPixels(line, 1);
            var card = new CardView(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    LeftMargin = _edgeMargin,
                    RightMargin = _edgeMargin,
                    BottomMargin = _edgeMargin,
                },
                CardElevation = elevation
            };
            contents.AddView(card);

            var cardContents = new LinearLayoutEx(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                Orientation = Orientation.Vertical,
            };
            card.AddView(cardContents);

            var constraints = new ConstraintLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new ConstraintLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
            };
            cardContents.AddView(constraints);

            // The 0x0 size leaves sizing to the constraint set, which finds this view through its
            // fixed Id, so the Id must be set before the set is built.
            LinearLayout constrainedView = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(0, 0),
                Orientation = Orientation.Vertical,
                Id = 123456
            };
            constraints.AddView(constrainedView);

            var constraintSet = new ConstraintSet();
            // Clone copies the constraints of children already added, which is why constrainedView
            // was added first.
            constraintSet.Clone(constraints);
            //Changes the height to width ratio
            constraintSet.SetDimensionRatio(constrainedView.Id, "16:9");
            // Left constraint of the View to the Left of the parent
            constraintSet.Connect(constrainedView.Id, ConstraintSet.Left, ConstraintSet.ParentId, ConstraintSet.Left);
            // Top constraint of the View to the Top of the parent
            constraintSet.Connect(constrainedView.Id, ConstraintSet.Top, ConstraintSet.ParentId, ConstraintSet.Top);
            // Right constraint of the View to the Right of the parent
            constraintSet.Connect(constrainedView.Id, ConstraintSet.Right, ConstraintSet.ParentId, ConstraintSet.Right);
            // Bottom constraint of the View to the Bottom of the parent
            constraintSet.Connect(constrainedView.Id, ConstraintSet.Bottom, ConstraintSet.ParentId, ConstraintSet.Bottom);
            //Sets the vertical weighting of the View
            constraintSet.SetVerticalBias(constrainedView.Id, 0);
            // Sets horizontally centered from the left of the parent
            constraintSet.CenterHorizontally(constrainedView.Id, 0);

            // ApplyTo writes the set back to the layout; without it the view keeps its 0x0 size.
            // The view spans the parent's width, and the height comes from the 16:9 ratio, e.g.
            // 320 px wide gives 180 px tall.
            constraintSet.ApplyTo(constraints);

            var imageView = new ImageViewEx(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
            };
            // The panel drawable is the image area's background.
            imageView.SetBackgroundResource(Resource.Drawable.panel);
            constrainedView.AddView(imageView);

            var labels = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                {
                    TopMargin = LayoutHelperExtensions.DipsToPixels(cardContents, 24)
                },
                Orientation = Orientation.Vertical
            };
            cardContents.AddView(labels);

            TextView detail = new TextView(SyvatecActivity.Activity)
            {
                Text = combo.title.ToString(),

                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    LeftMargin = _internalEdge,
                },
                Gravity = GravityFlags.Bottom
            };
            // The title is drawn at 86% of full opacity: 0.86 × 255 = 219.3, which Convert.ToInt32
            // rounds to 219.
            detail.SetTextColor(detail.TextColors.WithAlpha(Convert.ToInt32(0.86 * 255)));
            detail.SetTextSize(ComplexUnitType.Sp, 24);
            labels.AddView(detail);

            // Ellipsizing at the start keeps the end of a long bound value visible.
            TextView supportingText = new TextView(SyvatecActivity.Activity)
            {
                Ellipsize = Android.Text.TextUtils.TruncateAt.Start,

                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    LeftMargin = _internalEdge,
                    BottomMargin = _internalEdge
                },
                Gravity = GravityFlags.Bottom
            };
            // Based on the title's colours at 54% opacity: 0.54 × 255 = 137.7, rounded to 138, the
            // same alpha the icon colours below use.
            supportingText.SetTextColor(detail.TextColors.WithAlpha(Convert.ToInt32(0.54 * 255)));
            supportingText.SetTextSize(ComplexUnitType.Sp, 14);
            labels.AddView(supportingText);

            // 32 dp in pixels, used as the width of each icon button.
            int edge = LayoutHelperExtensions.DipsToPixels(cardContents, 32);

            LinearLayout buttonBar = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Right | GravityFlags.CenterVertical,
                },
                Orientation = Orientation.Horizontal
            };
            cardContents.AddView(buttonBar);

            Button clearButton = new Button(SyvatecActivity.Activity, null, Android.Resource.Attribute.BorderlessButtonStyle)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.CenterVertical
                },
                Text = "Clear"
            };
            // The state lists are matched in order. A negative attribute means that state is
            // absent, so the first entry covers enabled buttons and the second disabled ones.
            int[][] colors = new int[][] {
                new int[] { Android.Resource.Attribute.StateEnabled }, // enabled
                new int[] { -Android.Resource.Attribute.StateEnabled }, // disabled
            };
            // GetColor resolves the selector resource to a single colour for the enabled state;
            // disabled text is black at alpha 138.
            int[] colorValues = new int[]{
                new Android.Graphics.Color(ContextCompat.GetColor(SyvatecActivity.Activity, Resource.Color.mtrl_text_btn_text_color_selector)),
                Android.Graphics.Color.Argb(138, 0, 0, 0)
            };
            var customButtonColors = new Android.Content.Res.ColorStateList(colors, colorValues);
            clearButton.SetTextColor(customButtonColors);

            clearButton.Click += (s, e) =>
            {
                // Setting the entry to null and then raising every property change makes all
                // bindings on the entry re-read it. That refreshes the text, the image and the
                // button enabling together.
                _vm.Current.Value[bind] = null;
                _vm.RaiseAllPropertiesChanged();
            };
            buttonBar.AddView(clearButton);

            // The weighted empty cell pushes the icon buttons to the right end, leaving Clear on
            // the left.
            var emptySpace = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 1.0f)
            };
            buttonBar.AddView(emptySpace);


            var choose = new TextAwesome(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(edge, ViewGroup.LayoutParams.MatchParent)
                {
                    RightMargin = _internalEdge
                },
                Gravity = GravityFlags.CenterVertical,
                Text = SyvatecActivity.Activity.GetString(Resource.String.fa_picture_o),
            };
            choose.SetTextColor(Android.Graphics.Color.Argb(138, 0, 0, 0));
            choose.SetTextSize(ComplexUnitType.Sp, 20);

            choose.Click += (s, e) =>
           {
               // Only the binding key is passed, so the fragment learns which view-model entry the
               // picture belongs to.
               _dynamicView.ChoosePictureFromLibrary(bind);
           };
            buttonBar.AddView(choose);

            // camera stays null on devices without camera hardware, and every later use checks for
            // that.
            TextAwesome camera = null;
            if (SyvatecActivity.Activity.HasCamera)
            {
                camera = new TextAwesome(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(edge, ViewGroup.LayoutParams.MatchParent)
                    {
                        RightMargin = _internalEdge
                    },
                    Gravity = GravityFlags.CenterVertical,
                    Text = SyvatecActivity.Activity.GetString(Resource.String.fa_camera),
                };
                camera.SetTextColor(Android.Graphics.Color.Argb(138, 0, 0, 0));
                camera.SetTextSize(ComplexUnitType.Sp, 20);

                camera.Click += (s, e) =>
                {
                    _dynamicView.TakePicture(bind);
                };
                buttonBar.AddView(camera);
            }


            // The text and the image follow the same entry, the image through the converter named
            // Image.
            _bindingSet.Bind(supportingText).For("Text").To(vm => vm.Current.Value[bind]);
            _bindingSet.Bind(imageView).For("ImageUrl").To(vm => vm.Current.Value[bind]).WithConversion("Image");
            // The buttons keep data-driven enabling unless enabled is a plain false. A missing
            // setting, a filter, a reference, or any value that is not false keeps the bindings; a
            // literal false that is neither filter nor reference disables all three buttons
            // outright.
            if (combo.enabled == null || combo.enabled.IsFilter || combo.enabled.IsReference || !combo.enabled.IsFalse)
            {
                // Clear uses IfNotEmpty while the picking buttons use IfEmpty on the same entry,
                // so their enabled states are driven in opposite directions.
                _bindingSet.Bind(clearButton).For("Enabled").To(vm => vm.Current.Value[bind]).WithConversion("IfNotEmpty");
                _bindingSet.Bind(choose).For("Enabled").To(vm => vm.Current.Value[bind]).WithConversion("IfEmpty");
                if (camera != null)
                {
                    _bindingSet.Bind(camera).For("Enabled").To(vm => vm.Current.Value[bind]).WithConversion("IfEmpty");
                }
            }
            else
            {
                clearButton.Enabled = false;
                choose.Enabled = false;
                if (camera != null)
                {
                    camera.Enabled = false;
                }
            }
            // This runs last, once every child view exists, with the card's inner layout as the
            // target.
            BindingParameters(combo, cardContents, false);
        }

        /// <summary>
        /// Empty because all of this component's views are built in Add.
        /// </summary>
        protected override void AddComponent(jsonComponent field, object parent, object format, int index = -1)
        {
        }
    }
}
