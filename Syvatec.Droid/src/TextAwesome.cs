/*
 * A TextView that paints its text through DrawIcon.FromFont instead of base drawing, and can
 * rescale its text size to fit the view. The autofit flag comes from the autofit layout attribute;
 * when it is set, the size is recomputed on assignment, on each size change and on each text
 * change.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Widget;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid
{
	public class TextAwesome : TextView
	{
		private bool _autoFit;

		public string TagString { get; set; }

		public bool AutoFit
		{
			get 
			{ 
				return _autoFit; 
			}
			set 
			{ 
				_autoFit = value;
				if(_autoFit)
					SetAutoFit(Width, Height);
			}
		}

		/// <summary>
		/// Without attributes Init is skipped, so AutoFit stays false until it is set in code.
		/// </summary>
		public TextAwesome(Context context) : base(context)
		{			
		}

		public TextAwesome(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init(attrs);
		}

		public TextAwesome(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Init(attrs);
		}

		public TextAwesome(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			Init(attrs);
		}

		private void Init(IAttributeSet attrs)
		{
			var a = Context.ObtainStyledAttributes(attrs, Resource.Styleable.TextAwesome);
			
			AutoFit = a.GetBoolean(Resource.Styleable.TextAwesome_autofit, false);
		}
		
		/// <summary>
		/// base.OnDraw isn't called, so only DrawIcon's output appears; the width and height are
		/// passed only when the matching padding is zero.
		/// </summary>
		protected override void OnDraw(Canvas canvas)
		{
			DrawIcon.FromFont(canvas, Text,
				Convert.ToInt32(TextSize),
				new Color(CurrentTextColor),
                PaddingLeft,
                PaddingTop,
                PaddingLeft == 0 ? Width : 0,
                PaddingTop == 0 ? Height : 0);
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			if (AutoFit)
				SetAutoFit(w, h);
		}

		private void SetAutoFit(float w, float h)
		{
			// Measured at size 1 so the measured text width is the width per pixel of text size, e.g. 0.6
			// in a 30px view gives 50px; the height limit is the view height itself.
			Paint.TextSize = 1;
			// Empty text measures 0, which makes wScale infinite, so the height limit decides the
			// size.
			float wScale = w / Paint.MeasureText(Text);
			float hScale = (float)h;

			SetTextSize(ComplexUnitType.Px, Math.Min(wScale, hScale));
		}
		
		protected override void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
		{
			base.OnTextChanged(text, start, lengthBefore, lengthAfter);
			if (AutoFit)
				SetAutoFit(Width, Height);
		}
	}
}
