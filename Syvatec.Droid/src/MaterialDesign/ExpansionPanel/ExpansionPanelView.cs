/*
 * Builds a collapsible Material-style card whose tappable 48dp header shows a title, an optional
 * secondary summary, an error icon and a chevron, over a content area that slides open or shut.
 * Tapping the header flips IsExpanded, which calls Engage to recompute the visible neighbouring
 * panels, fade and rotate the header parts, and animate this card's margins so expanded cards
 * stand apart from collapsed ones. When AllowFullScreen is set, the content area is moved into the
 * fragment's root view and slid in from the right instead of expanding inline. InitPanel must run
 * once the card is in its parent, because Engage and the IsExpanded setter depend on the cached
 * container. Bindings arrive through DirectBind and are applied on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Listeners;

namespace Syvatec.Droid.MaterialDesign.ExpansionPanel
{
    /// <summary>
    /// Card that nests inside other panels through Contents; child panels reach their parent
    /// through ParentPanel, and a change to AllowFullScreen propagates upward.
    /// </summary>
    public class ExpansionPanelView : CardView, ISavedState, IBindable, IContents
    {
        /// <summary>
        /// Backing flag, which InitPanel can set directly so that no Engage runs.
        /// </summary>
        private bool _isExpanded;
        /// <summary>
        /// The setter only stores the flag until InitPanel has set _container; after that, every
        /// assignment, even an unchanged value, runs Engage.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;

                if (_container != null)
                {
                    // Inline panels take focus and close the soft keyboard so that no editor
                    // inside collapsing content keeps input; full-screen panels skip this because
                    // their content moves to the root view.
                    if (!AllowFullScreen)
                    {
                        RequestFocus();
                        SyvatecActivity.Activity?.CurrentDynamicFragment.HideKeyboard();
                    }
                    
                    Engage();
                }
            }
        }

        /// <summary>
        /// Applies a bound value on the UI thread. DynamicController.Sync is incremented before
        /// each post and decremented inside it, so it counts updates that are still queued. The
        /// empty catch keeps a failing setter from skipping the decrement. Unless force is set, a
        /// value equal to the current one posts nothing.
        /// </summary>
        public void DirectBind(EBindingProperties property, object value, bool force)
        {
            // While binding is globally disabled, all incoming values are dropped, not queued.
            if (DynamicController.DisableBind) return;

            switch (property)
            {
                case EBindingProperties.Visibility:
                    // A true value shows the card; false uses Gone, so the card takes no layout
                    // space, and the Visibility override then collapses the inner panel.
                    var visibility = (bool)value ? ViewStates.Visible : ViewStates.Gone;
                    if (!force && Visibility == visibility) return;
                    DynamicController.Sync++;
                    Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            Visibility = visibility;
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
                case EBindingProperties.IsEnabled:
                    if (force || Enabled != (bool)value)
                    {
                        DynamicController.Sync++;
                        Application.SynchronizationContext.Post(_ => {
                            try
                            {
                                Enabled = (bool)value;
                            }
                            catch { }
                            DynamicController.Sync--;
                        }, null);
                    }
                    break;
                case EBindingProperties.Validation:
                    // The string is passed to the Error setter, so null or empty hides the warning
                    // icon, and any other text shows it.
                    if (force || Error != (string)value)
                    {
                        DynamicController.Sync++;
                        Application.SynchronizationContext.Post(_ => {
                            try
                            {
                                Error = (string)value;
                            }
                            catch { }
                            DynamicController.Sync--;
                        }, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// String bindings are accepted and ignored.
        /// </summary>
        public void SetBind(EBindingProperties property, string value)
        { }

        /// <summary>
        /// Backing field for AllowFullScreen.
        /// </summary>
        private bool _containsListedPanel; 
        /// <summary>
        /// Setting true first stores the flag and then collapses this panel, so the collapse
        /// already goes through the full-screen branch of Engage. The value is then pushed to an
        /// ExpansionPanelView parent, whose own setter repeats this up the chain: a nested
        /// full-screen panel makes all its panel ancestors full-screen, and setting false clears it
        /// on all of them.
        /// </summary>
        public bool AllowFullScreen
        {
            get => _containsListedPanel;
            set
            {
                _containsListedPanel = value;

                if (value)
                {
                    IsExpanded = false; 
                }

                if (ParentPanel is ExpansionPanelView e)
                {
                    e.AllowFullScreen = value;

                    if (value)
                    {
                        e.IsExpanded = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes the header label directly; IsRequired edits this text to add or remove
        /// the marker.
        /// </summary>
        public string Title { get => _label.Text; set => _label.Text = value; }
        public IContents ParentPanel { get; set; }
        public ViewGroup Contents => _contents_layout;
        /// <summary>
        /// Stored for callers only; nothing in this class reads it.
        /// </summary>
        public int Level { get; set; }

        private List<string> _validationContext;
        /// <summary>
        /// Ancestor contexts come first, followed by this panel's own. For example, a parent with
        /// ["A"] and an own list of ["B"] gives ["A","B"]. With no own list, the parent's result is
        /// returned. With no parent, a copy of the own list or a new empty list is returned, never
        /// null.
        /// </summary>
        public List<string> ValidationContext
        {
            get
            {
                return ParentPanel != null
                    ? _validationContext != null
                        ? ParentPanel.ValidationContext.Concat(_validationContext).ToList()
                        : ParentPanel.ValidationContext
                    : _validationContext?.ToList() 
                        ?? new List<string>();
            }
            set => _validationContext = value;
        }
        public List<ExpansionPanelView> ChildPanels { get; private set; }

        /// <summary>
        /// Forwarded to the inner ExpansionPanel, which holds the callback.
        /// </summary>
        public Func<int?> SetDynamicHeight { get => _expansion_panel.SetDynamicHeight; set => _expansion_panel.SetDynamicHeight = value; }
        /// <summary>
        /// Sizes the first view inside the first child of the content layout to fill the fragment
        /// root less 4dp at top and bottom. For example, a root 1000px tall at density 2 gives 1000
        /// - 8 - 8 = 984px. Both nested children must be ViewGroups, and Root must be available.
        /// </summary>
        public void SetAutoSize()
        {
            int margins = _externalContent.DipsToPixels(4f);
            
            ((_contents_layout
                .GetChildAt(0) as ViewGroup)
                .GetChildAt(0) as ViewGroup)
                .LayoutParameters.Height = Root.Height - margins - margins;
        }
        /// <summary>
        /// Produces the summary shown in the header while collapsed; when null, the secondary text
        /// stays hidden.
        /// </summary>
        public Func<string> SetSecondaryText { get; set; }
        /// <summary>
        /// When this returns false, the summary is dimmed to 54% opacity.
        /// </summary>
        public Func<bool> SetSecondaryEnabled { get; set; }

        //props
        private ListViewEx _list;
        public ListViewEx List { get => _list; set => _list = value; }
        
        private TextView _label;
        private TextAwesome _icon;
        private TextAwesome _error;
        private TextView _secondary;
        private LinearLayout _contents_layout;
        private ExpansionPanel _expansion_panel;
        private ScrollView _externalContent;
        private ViewGroup _container;
        private ExpansionPanelView _prev;
        private ExpansionPanelView _next;
        /// <summary>
        /// Horizontal card margin, read from resources.
        /// </summary>
        private int _edge_margin;
        /// <summary>
        /// Gap placed above and below an expanded card or at the ends of a run of panels.
        /// </summary>
        private int _internal_edge;
        /// <summary>
        /// One density-independent pixel in pixels; used for the hairline gap between collapsed
        /// cards and for card elevation.
        /// </summary>
        private int _dip;
        /// <summary>
        /// Opacity that the summary fades back to. Code here only ever lowers it to 0.54, so once
        /// dimmed it stays dimmed.
        /// </summary>
        private float _secondary_alpha = 1f;
        /// <summary>
        /// Cleared by InitPanel when an ancestor is hidden; Show uses it to run the deferred layout
        /// work once the panel is visible.
        /// </summary>
        private bool isVisibleWhenOpen = true;
        /// <summary>
        /// Blocks header taps while a transition runs. It is cleared by the delayed task in Engage
        /// or by the end of a full-screen slide.
        /// </summary>
        private bool animating;
        private DynamicFragment _fragment;

        private bool disposed = false;
        /// <summary>
        /// The disposed flag makes cleanup run once. base.Dispose is still called on every call.
        /// The child list is cleared only on explicit disposal, while all view references are
        /// dropped in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    ChildPanels?.Clear();
                }

                _label = null;
                _icon = null;
                _error = null;
                _secondary = null;
                
                _contents_layout = null;
                _expansion_panel = null;

                _container = null;
                _prev = null;
                _next = null;

                _fragment = null;
                _parent = null;
                _params = null;

                _list = null;
                
                _externalContent = null;
                _error_str = null;

                ParentPanel = null;
                ChildPanels = null;
                List = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        ~ExpansionPanelView()
        {
            Dispose(false);
        }

        /// <summary>
        /// Builds the view tree: card, then a vertical layout, then the header row and the
        /// ExpansionPanel that wraps _contents_layout. The ScrollView used for full-screen mode is
        /// a direct, hidden child of the card. The -1 and -2 values are MATCH_PARENT and
        /// WRAP_CONTENT.
        /// </summary>
        public ExpansionPanelView(Context context, DynamicFragment fragment) : base(context)
        {
            ChildPanels = new List<ExpansionPanelView>();
            
            SaveEnabled = true;
            _fragment = fragment;

            _edge_margin = (int)context.Resources.GetDimension(Resource.Dimension.dynamic_panel_edge_distance);
            _internal_edge = (int)context.Resources.GetDimension(Resource.Dimension.dynamic_panel_internal_edge_distance);
            _dip = this.DipsToPixels(1f);

            int internal_padding = (int)context.Resources.GetDimension(Resource.Dimension.dynamic_panel_internal_padding);

            // The card must keep LinearLayout.LayoutParams, because the TopMargin and BottomMargin
            // helpers cast to that type.
            LayoutParameters = new LinearLayout.LayoutParams(-1, -2)
            {
                LeftMargin = _edge_margin,
                TopMargin = 0,
                RightMargin = _edge_margin,
                BottomMargin = _dip
            };
            CardElevation = _dip;

            LinearLayout internal_layout = new LinearLayout(context)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new LinearLayout.LayoutParams(-1, -2)
            };
            AddView(internal_layout);

            // The whole 48dp row is the tap target; the label and the summary each take weight 1,
            // so they share the width left over by the icons.
            LinearLayout label_layout = new LinearLayout(context)
            {
                Orientation = Orientation.Horizontal,
                LayoutParameters = new LinearLayout.LayoutParams(-1, this.DipsToPixels(48f)),
                Clickable = true
            };
            label_layout.SetPadding(internal_padding, 0, internal_padding, 0);
            internal_layout.AddView(label_layout);

            _label = new TextView(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(0, -1)
                {
                    Weight = 1f
                },
                Gravity = GravityFlags.CenterVertical,
                Ellipsize = TextUtils.TruncateAt.End
            };
            _label.SetSingleLine(true);
            // Alpha of 222 out of 255 on black gives the primary text tone; the summary uses 138
            // and the chevron 97.
            _label.SetTextColor(Color.Argb(222, 0, 0, 0));
            _label.SetTextSize(Android.Util.ComplexUnitType.Sp, 15f);
            label_layout.AddView(_label);

            _secondary = new TextView(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(0, -1)
                {
                    LeftMargin = _edge_margin,
                    RightMargin = _edge_margin,
                    Weight = 1f
                },
                Gravity = GravityFlags.CenterVertical,
                Ellipsize = TextUtils.TruncateAt.End
            };
            _secondary.SetSingleLine(true);
            _secondary.SetTextColor(Color.Argb(138, 0, 0, 0));
            _secondary.SetTextSize(Android.Util.ComplexUnitType.Sp, 15f);
            label_layout.AddView(_secondary);

            // Starts Gone, so the icon takes no space until Error or InitPanel reveals it.
            _error = new TextAwesome(Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(label_layout.DipsToPixels(18f), -1)
                {
                    LeftMargin = _internal_edge,
                    RightMargin = _internal_edge
                },
                Gravity = GravityFlags.CenterVertical,
                FocusableInTouchMode = false,
                Focusable = false,
                Text = Context.GetString(Resource.String.fa_warning_solid),
                TextSize = 18,
                TextAlignment = TextAlignment.TextStart,
                Visibility = ViewStates.Gone
            };
            _error.SetTextColor(Color.Red);
            label_layout.AddView(_error);

            _icon = new TextAwesome(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(-2, -1),
                Gravity = GravityFlags.Right | GravityFlags.CenterVertical,
                Text = context.GetString(Resource.String.fa_chevron_down_regular)
            };
            _icon.SetTextColor(Color.Argb(97, 0, 0, 0));
            _icon.SetTextSize(Android.Util.ComplexUnitType.Sp, 20f);
            label_layout.AddView(_icon);

            _expansion_panel = new ExpansionPanel(context)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new LinearLayout.LayoutParams(-1, -2)
                {
                    LeftMargin = internal_layout.DipsToPixels(8f),
                    RightMargin = internal_layout.DipsToPixels(8f)
                }
            };
            _expansion_panel.View = this;
            // _isExpanded is still false here, so the inner panel always starts collapsed.
            _expansion_panel.IsExpanded = IsExpanded;
            _expansion_panel.SaveEnabled = true;
            internal_layout.AddView(_expansion_panel);

            // Tag points back to this card. The ScrollView stays Gone inside the card until
            // AnimateFullScreen moves it into the root view.
            _externalContent = new ScrollView(Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(-1, -1),
                Visibility = ViewStates.Gone,
                Tag = this
            };
            _externalContent.SetBackgroundColor(Color.White);
            AddView(_externalContent);

            _contents_layout = new LinearLayout(context)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new LinearLayout.LayoutParams(-1, -2)
            };
            _expansion_panel.AddView(_contents_layout);
            
            // A tap during a running transition is ignored. Otherwise animating is set before the
            // toggle so that Engage's reset timer or slide end can clear it.
            label_layout.Click += (sender, e) =>
            {
                if (animating) return;
                animating = true;

                IsExpanded = !IsExpanded;
            };
        }

        private string _error_str;
        /// <summary>
        /// With text, the icon is opaque when the panel is collapsed, when it is required, or
        /// before InitPanel; otherwise it is transparent, since the open content shows the problem.
        /// The summary is refreshed too, but a dimmed alpha is only applied on the next Engage.
        /// Null or empty makes the icon Invisible, so it keeps its width.
        /// </summary>
        public string Error
        {
            get
            {
                return _error_str;
            }
            set
            {
                _error_str = value;

                if (!string.IsNullOrEmpty(value))
                {
                    if (_container != null)
                    {
                        if (!IsExpanded || IsRequired) _error.Alpha = 1f;
                        else _error.Alpha = 0f;
                    }
                    else
                    {
                        _error.Alpha = 1f;
                    }

                    if (SetSecondaryText != null)
                    {
                        if (SetSecondaryEnabled != null && !SetSecondaryEnabled())
                        {
                            _secondary_alpha = 54f / 100f;
                        }

                        _secondary.Text = SetSecondaryText();
                        _secondary.Visibility = ViewStates.Visible;
                    }
                    _error.Visibility = ViewStates.Visible;
                }
                else
                {
                    _error.Visibility = ViewStates.Invisible;
                }
            }
        }

        private bool _isRequired;
        /// <summary>
        /// True appends " *" to the title on every assignment, so setting it twice gives "Name *
        /// *". False strips one trailing " *" if present.
        /// </summary>
        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired = value;

                if (value)
                {
                    Title += " *";
                }
                else
                {
                    if (Title.EndsWith(" *"))
                    {
                        Title = Title.Substring(0, Title.Length - 2);
                    }
                }
            }
        }

        public IParcelable Save()
        {
            return _expansion_panel.Save();
        }

        /// <summary>
        /// Reassigning IsExpanded runs Engage so that the header and margins match the restored
        /// panel state once the panel is initialized.
        /// </summary>
        public void Restore(IParcelable state)
        {
            _expansion_panel.Restore(state);
            IsExpanded = _expansion_panel.IsExpanded;
        }
        
        /// <summary>
        /// Any non-visible state collapses the inner panel without clearing _isExpanded, so the
        /// stored state survives hiding.
        /// </summary>
        public override ViewStates Visibility
        {
            get => base.Visibility;
            set
            {
                base.Visibility = value;

                if (value != ViewStates.Visible)
                {
                    _expansion_panel.SetExpanded(false);
                }
            }
        }
        
        /// <summary>
        /// Acts only for panels that InitPanel found hidden. It marks them visible, recurses into
        /// child panels, and runs Engage with animation. Full-screen panels are first set to
        /// collapsed.
        /// </summary>
        public void Show()
        {
            if (!isVisibleWhenOpen)
            {
                if (AllowFullScreen)
                {
                    IsExpanded = false;
                }

                isVisibleWhenOpen = true;
                foreach (var panel in ChildPanels)
                {
                    panel.Show();
                }
                
                Engage(initializing: false);
            }
        }

        /// <summary>
        /// A full-screen panel becomes visible. If all enclosing panels are visible too, Show
        /// completes the setup deferred by InitPanel.
        /// </summary>
        protected override void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility)
        {
            if (visibility == ViewStates.Visible && AllowFullScreen)
            {
                if (IsPanelVisible(this))
                {
                    Show();
                }
            }

            base.OnVisibilityChanged(changedView, visibility);
        }

        /// <summary>
        /// Walks backward through the container, skipping hidden panels and stopping at the first
        /// non-panel view. The post-decrement means the first index checked is one before this
        /// panel, and index -1 yields null, which ends the loop. For example, in [TextView, P0,
        /// hidden P1, P2], the search from P2 at index 3 skips P1 and returns P0.
        /// </summary>
        private ExpansionPanelView GetPrev(int indexOfChild)
        {
            while (indexOfChild-- >= 0)
            {
                if (_container.GetChildAt(indexOfChild) is ExpansionPanelView)
                {
                    var view = _container.GetChildAt(indexOfChild) as ExpansionPanelView;
                    if (view.Visibility == ViewStates.Visible)
                    {
                        return view;
                    }
                }
                else
                {
                    break;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Mirrors GetPrev going forward: it starts one past this panel, skips hidden panels, and
        /// stops at a non-panel view or past the last child, where GetChildAt yields null.
        /// </summary>
        private ExpansionPanelView GetNext(int indexOfChild)
        {
            while (indexOfChild++ >= 0)
            {
                if (_container.GetChildAt(indexOfChild) is ExpansionPanelView)
                {
                    var view = _container.GetChildAt(indexOfChild) as ExpansionPanelView;
                    if (view.Visibility == ViewStates.Visible)
                    {
                        return view;
                    }
                }
                else
                {
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Climbs four parents, matching the nesting of contents layout, inner panel, inner layout
        /// and card, to reach the enclosing panel. It returns true only when this panel and every
        /// enclosing panel reached this way are Visible. Content moved into the root view has no
        /// panel at that depth, so it counts as top level.
        /// </summary>
        private bool IsPanelVisible(View panel)
        {
            if (panel.Visibility == ViewStates.Visible)
            {
                var new_panel = panel.Parent?.Parent?.Parent?.Parent as ExpansionPanelView;

                if (new_panel == null)
                {
                    return panel.Visibility == ViewStates.Visible;
                }
                else if (IsPanelVisible(new_panel))
                {
                    return new_panel.Visibility == ViewStates.Visible;
                }
            }

            return false;
        }

        /// <summary>
        /// Null when there is no current activity; the full-screen and auto-size paths require it.
        /// </summary>
        private ViewGroup Root => SyvatecActivity.Activity?.CurrentDynamicFragment._rootContent;

        /// <summary>
        /// Does nothing before InitPanel.
        /// </summary>
        public void UpdateSecondaryText()
        {
            if (_container != null && SetSecondaryText != null)
            {
                _secondary.Text = SetSecondaryText();
            }
        }

        /// <summary>
        /// Must be called after the card has been added to its parent. It caches the parent and
        /// layout params, finds the visible neighbours, and gives the first and last panel in the
        /// run an _internal_edge margin. It then sets the header state and either defers setup
        /// (hidden ancestor), engages without animation (expanded), or closes the inner panel.
        /// </summary>
        public void InitPanel()
        {
            _container = (ViewGroup)Parent;
            _parent = (ViewGroup)Parent;

            // A panel already in full-screen mode is marked expanded through the field, which
            // avoids a second Engage from the setter.
            if (InFullScreen && !_isExpanded)
            {
                _isExpanded = true;
            }
            
            _params = LayoutParameters;
            
            var indexOfChild = _container.IndexOfChild(this);
            _indexOfChild = indexOfChild;
            
            _prev = GetPrev(indexOfChild);
            _next = GetNext(indexOfChild);

            if (_prev == null)
            {
                TopMargin = _internal_edge;
            }

            if (_next == null)
            {
                BottomMargin = _internal_edge;
            }

            if (!IsExpanded && !string.IsNullOrEmpty(Error))
            {
                _error.Alpha = 1f;
                _error.Visibility = ViewStates.Visible;
            }

            // The summary appears only while collapsed; when it is disabled, the dimmed opacity is
            // applied right away.
            if (SetSecondaryText != null)
            {
                if (!IsExpanded)
                {
                    if (SetSecondaryEnabled != null && !SetSecondaryEnabled())
                    {
                        _secondary_alpha = 54f / 100f;
                        _secondary.Alpha = _secondary_alpha;
                    }

                    _secondary.Text = SetSecondaryText();
                    _secondary.Visibility = ViewStates.Visible;
                }
                else
                {
                    _secondary.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                _secondary.Visibility = ViewStates.Gone;
            }

            if (!IsPanelVisible(this))
            {
                isVisibleWhenOpen = false;
            }
            else
            {
                if (_isExpanded)
                {
                    Engage(initializing: true);
                }
                else
                {
                    _expansion_panel.SetExpanded(false);
                }
            }
        }

        private ValueAnimator _openCloseAnim;
        /// <summary>
        /// Recomputes neighbours each time, because siblings may have been shown or hidden since
        /// InitPanel. top and bottom use -1 to mean "leave the margin unchanged". An expanded card
        /// gets _internal_edge above and below where the neighbour is collapsed. Next to an
        /// expanded previous card, the gap moves: the previous card's bottom shrinks to 1dp and
        /// this card's top grows.
        /// </summary>
        private void Engage(bool initializing = false)
        {
            bool animate = !initializing;
            int top = -1;
            int bottom = -1;

            var indexOfChild = _container.IndexOfChild(this);

            _prev = GetPrev(indexOfChild);
            _next = GetNext(indexOfChild);

            // In full-screen mode, header state and margins change instantly, and only the content
            // slides.
            if (AllowFullScreen)
            {
                if (IsExpanded)
                {
                    if (!IsRequired)
                        _error.Alpha = 0f;

                    _secondary.Alpha = 0f;

                    _icon.Rotation = 180f;
                    if (_prev != null && !_prev.IsExpanded)
                    {
                        top = _internal_edge;
                    }
                    else if (_prev != null && _prev.IsExpanded)
                    {
                        _prev.BottomMargin = _dip;
                        TopMargin = _internal_edge;
                    }

                    if (_next != null && !_next.IsExpanded)
                    {
                        bottom = _internal_edge;
                    }

                    AnimateFullScreen(true, animate);
                }
                else
                {
                    if (SetSecondaryText != null)
                    {
                        if (SetSecondaryEnabled != null && !SetSecondaryEnabled())
                        {
                            _secondary_alpha = 54f / 100f;
                        }

                        _secondary.Text = SetSecondaryText();
                        _secondary.Visibility = ViewStates.Visible;
                    }

                    if (!IsRequired)
                        _error.Alpha = 1f;

                    _secondary.Alpha = _secondary_alpha;

                    _icon.Rotation = 0f;
                    if (_prev != null && !_prev.IsExpanded)
                    {
                        top = 0;
                    }
                    else if (_prev != null && _prev.IsExpanded)
                    {
                        _prev.BottomMargin = _internal_edge;
                        TopMargin = 0;
                    }

                    if (_next != null && !_next.IsExpanded)
                    {
                        bottom = _dip;
                    }

                    AnimateFullScreen(false, animate);
                }

                // Applied directly, without animation, in full-screen mode.
                if (top != -1)
                {
                    TopMargin = top;
                }

                if (bottom != -1)
                {
                    BottomMargin = bottom;
                }
            }
            else
            {
                // Inline mode: the error icon and summary fade out over 200ms while the chevron
                // turns to 180 degrees, and the summary is set Gone once its fade ends.
                if (IsExpanded)
                {
                    if (!IsRequired)
                        CreateAlphaAnimator(_error, 1f, 0f).Start();

                    var hideSecondary = CreateAlphaAnimator(_secondary, _secondary_alpha, 0f);
                    hideSecondary.AnimationEnd += (s, e) =>
                    {
                        _secondary.Visibility = ViewStates.Gone;
                    };
                    hideSecondary.Start();

                    CreateRotateAnimator(_icon, 0f, 180f).Start();

                    if (_prev != null && !_prev.IsExpanded)
                    {
                        top = _internal_edge;
                    }
                    else if (_prev != null && _prev.IsExpanded)
                    {
                        _prev.BottomMargin = _dip;
                        TopMargin = _internal_edge;
                    }

                    if (_next != null && !_next.IsExpanded)
                    {
                        bottom = _internal_edge;
                    }

                    if (AllowFullScreen)
                        AnimateFullScreen(true, animate);
                    else
                        _expansion_panel.Expand();

                    // Clears the tap guard 300ms later on a background thread, after the 200ms
                    // expand or collapse and margin animations.
                    Task.Run(() => 
                        Task.Delay(300).ContinueWith(e =>
                            animating = false
                        ));
                }
                else
                {
                    if (SetSecondaryText != null)
                    {
                        if (SetSecondaryEnabled != null && !SetSecondaryEnabled())
                        {
                            _secondary_alpha = 54f / 100f;
                        }

                        _secondary.Text = SetSecondaryText();
                        _secondary.Visibility = ViewStates.Visible;
                    }

                    // The error icon and summary fade back in after a 200ms delay, once the 200ms
                    // collapse has run.
                    if (!IsRequired)
                        CreateAlphaAnimator(_error, 0f, 1f, 200).Start();

                    CreateAlphaAnimator(_secondary, 0f, _secondary_alpha, 200).Start();

                    CreateRotateAnimator(_icon, 180f, 0f).Start();

                    if (_prev != null && !_prev.IsExpanded)
                    {
                        top = 0;
                    }
                    else if (_prev != null && _prev.IsExpanded)
                    {
                        _prev.BottomMargin = _internal_edge;
                        TopMargin = 0;
                    }

                    if (_next != null && !_next.IsExpanded)
                    {
                        bottom = _dip;
                    }

                    if (AllowFullScreen)
                        AnimateFullScreen(false, animate);
                    else
                        _expansion_panel.Collapse();

                    Task.Run(() =>
                        Task.Delay(300).ContinueWith(e =>
                            animating = false
                        ));
                }
                
                // Each frame writes the margin and requests layout so that the parent reflows the
                // neighbouring cards; the animator is disposed when it ends.
                if (top != -1)
                {
                    var margin_animator = ValueAnimator.OfInt(TopMargin, top);
                    margin_animator.AddUpdateListener(new AnimatorUpdateListener()
                    {
                        OnAnimationUpdateAction = (value_animator) =>
                        {
                            TopMargin = (int)value_animator.AnimatedValue;
                            RequestLayout();
                        }
                    });
                    margin_animator.SetDuration(200);
                    margin_animator.Start();
                    margin_animator.AnimationEnd += Animator_AnimationEnd;
                }

                if (bottom != -1)
                {
                    var margin_animator2 = ValueAnimator.OfInt(BottomMargin, bottom);
                    margin_animator2.AddUpdateListener(new AnimatorUpdateListener()
                    {
                        OnAnimationUpdateAction = (value_animator) =>
                        {
                            BottomMargin = (int)value_animator.AnimatedValue;
                            RequestLayout();
                        }
                    });
                    margin_animator2.SetDuration(200);
                    margin_animator2.Start();
                    margin_animator2.AnimationEnd += Animator_AnimationEnd;
                }
            }
        }

        /// <summary>
        /// True while the content is shown in the root view; it is set only when a slide or an
        /// instant switch completes.
        /// </summary>
        public bool InFullScreen { get; set; }

        private ViewGroup _parent;
        private int _indexOfChild;
        private ViewGroup.LayoutParams _params;
        /// <summary>
        /// Expanding moves the ScrollView from the card into Root and moves the content layout into
        /// it with full height. It slides in by animating its left margin from the root width to 0
        /// over 200ms, or places it at once when animate is false. Collapsing reverses the move,
        /// always with animation, and puts everything back in the card at wrap-content height. Each
        /// direction returns early when the ScrollView already sits where it should.
        /// </summary>
        private void AnimateFullScreen(bool expand, bool animate)
        {
            int margins = _externalContent.DipsToPixels(4f);

            if (expand)
            {
                if (_externalContent.Parent == Root) return;

                int root_width = Root.Width;

                RemoveView(_externalContent);
                _externalContent.LayoutParameters = new RelativeLayout.LayoutParams(-1, -1)
                {
                    LeftMargin = animate ? root_width : 0
                };
                Root.AddView(_externalContent);

                _expansion_panel.RemoveView(_contents_layout);
                _contents_layout.LayoutParameters.Height = -1;
                _externalContent.AddView(_contents_layout);
                _externalContent.Visibility = ViewStates.Visible;

                if (animate)
                {
                    var animation = ValueAnimator.OfInt(root_width, 0);
                    animation.AddUpdateListener(new AnimatorUpdateListener()
                    {
                        OnAnimationUpdateAction = (value_animator) =>
                        {
                            (_externalContent.LayoutParameters as RelativeLayout.LayoutParams).LeftMargin = (int)value_animator.AnimatedValue;
                            _externalContent.RequestLayout();
                        }
                    });
                    animation.SetDuration(200);
                    animation.Start();
                    animation.AnimationEnd += (o, e) =>
                    {
                        // The "^"-prefixed title is pushed onto the fragment's stack of open
                        // full-screen panels once the slide ends; collapsing pops it before
                        // sliding out.
                        SyvatecActivity.Activity?.CurrentDynamicFragment.PushExpansionPanel("^" + _label.Text);
                        _contents_layout.RequestFocus();
                        animating = false;
                        InFullScreen = true;
                    };
                }
                else
                {
                    SyvatecActivity.Activity?.CurrentDynamicFragment.PushExpansionPanel("^" + _label.Text);
                    animating = false;
                    InFullScreen = true;
                }
            }
            else
            {
                if (_externalContent.Parent == this) return;
                SyvatecActivity.Activity?.CurrentDynamicFragment.PopExpansionPanel();

                int root_width = Root.Width;

                var animation = ValueAnimator.OfInt(0, root_width);
                animation.AddUpdateListener(new AnimatorUpdateListener()
                {
                    OnAnimationUpdateAction = (value_animator) =>
                    {
                        (_externalContent.LayoutParameters as RelativeLayout.LayoutParams).LeftMargin = (int)value_animator.AnimatedValue;
                        _externalContent.RequestLayout();
                    }
                });
                animation.SetDuration(200);
                animation.Start();
                animation.AnimationEnd += (o, e) =>
                {
                    _externalContent.Visibility = ViewStates.Gone;
                    _externalContent.RemoveView(_contents_layout);
                    _contents_layout.LayoutParameters.Height = -2;
                    _expansion_panel.AddView(_contents_layout);
                    Root.RemoveView(_externalContent);
                    AddView(_externalContent);
                    animating = false;
                    InFullScreen = false;
                };
            }
        }

        /// <summary>
        /// Releases the animator's listeners and the animator itself once a margin animation
        /// finishes.
        /// </summary>
        private void Animator_AnimationEnd(object sender, EventArgs e)
        {
            var animator = sender as ValueAnimator;

            foreach (var listener in animator.Listeners)
            {
                listener.Dispose();
            }
            animator.RemoveAllListeners();

            animator.Dispose();
            animator = null;
        }

        /// <summary>
        /// Shorthand for this card's margins in its LinearLayout parent; Engage animates these.
        /// </summary>
        private int TopMargin
        {
            get => (this.LayoutParameters as LinearLayout.LayoutParams).TopMargin;
            set => (this.LayoutParameters as LinearLayout.LayoutParams).TopMargin = value;
        }

        private int BottomMargin
        {
            get => (this.LayoutParameters as LinearLayout.LayoutParams).BottomMargin;
            set => (this.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = value;
        }

        /// <summary>
        /// 200ms linear rotation, used for the chevron.
        /// </summary>
        public ObjectAnimator CreateRotateAnimator(View target, float from, float to)
        {
            ObjectAnimator animator = ObjectAnimator.OfFloat(target, "rotation", from, to);
            animator.SetDuration(200);
            animator.SetInterpolator(ExpansionPanelUtils.CreateInterpolator((int)ExpansionPanelUtils.AnimatorType.LINEAR));
            return animator;
        }

        /// <summary>
        /// 200ms linear fade with an optional start delay in milliseconds; the collapse path uses
        /// 200 to wait for the content to close.
        /// </summary>
        public ObjectAnimator CreateAlphaAnimator(View target, float from, float to, long delay = 0)
        {
            ObjectAnimator animator = ObjectAnimator.OfFloat(target, "alpha", from, to);
            animator.StartDelay = delay;
            animator.SetDuration(200);
            animator.SetInterpolator(ExpansionPanelUtils.CreateInterpolator((int)ExpansionPanelUtils.AnimatorType.LINEAR));
            return animator;
        }
    }
}
