/*
 * A TextView that, when a stroke width is set, draws its text itself: an outline in the text
 * color, optionally covered by a fill in fillColor. The text is centered horizontally, at a font
 * size chosen to fit 80% of the screen width in density-independent units. Settings come from the
 * constructor or from fixed attribute indexes. Paints are built lazily in OnDraw and rebuilt when
 * the display width changes. The first size change widens the layout and, for a nonzero angle,
 * applies a fixed rotation.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Android.Runtime;
using Android.Views.Animations;
using Android.Views;

namespace HMI.Views
{
    public class WaterMark : Android.Widget.TextView
    {
        float strokeWidth;
        bool ifFillColor;
        int fillColor;
        float rotateAngle;
        Paint strokePaint;
        Paint fillPaint;
        int widthScreen;
        Context mContext;
        /// <summary>
        /// Set on the first OnSizeChanged so the layout is replaced only once.
        /// </summary>
        bool isSizeOK;

        public WaterMark(Context context) : base(context)
        {
            mContext = context;
            Initialize();
        }

        public WaterMark(Context context, float strokeWidth, bool ifFillColor, int fillColor, float rotateAngle) : base(context)
        {
            this.strokeWidth = strokeWidth;
            this.ifFillColor = ifFillColor;
            this.fillColor = fillColor;
            this.rotateAngle = rotateAngle;
            mContext = context;
            Initialize();
        }

        public WaterMark(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mContext = context;
            Initialize(attrs);
        }

        public WaterMark(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            mContext = context;
            Initialize(attrs);
        }

        private void InitializeStrokePaint()
        {
            //stroke setting
            strokePaint = new Paint();
            strokePaint.SetStyle(Paint.Style.Stroke);
            strokePaint.StrokeWidth = strokeWidth;
            strokePaint.SetTypeface(Typeface);
            strokePaint.Flags = PaintFlags;
            // Screen width in dp; for example, 1080 pixels at density 3 gives 360, so the text is
            // fitted to 288.
            int width = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
            // Also sets the TextView's own TextSize, not only the paint's.
            TextSize = GetFontSizeToFitWidth(Text, strokePaint, width * 0.8f);
            strokePaint.TextSize = TextSize;
            strokePaint.SetARGB(Color.GetAlphaComponent(CurrentTextColor), Color.GetRedComponent(CurrentTextColor), Color.GetGreenComponent(CurrentTextColor), Color.GetBlueComponent(CurrentTextColor));
        }

        private void InitializeFillPaint()
        {
            //fill setting
            fillPaint = new Paint();
            fillPaint.SetStyle(Paint.Style.Fill);
            fillPaint.SetTypeface(Typeface);
            fillPaint.Flags = PaintFlags;
            int width = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
            // Measures with strokePaint, so it must run after InitializeStrokePaint; OnDraw always
            // builds the stroke paint first.
            TextSize = GetFontSizeToFitWidth(Text, strokePaint, width * 0.8f);
            fillPaint.TextSize = TextSize;
            fillPaint.SetARGB(Color.GetAlphaComponent(fillColor), Color.GetRedComponent(fillColor), Color.GetGreenComponent(fillColor), Color.GetBlueComponent(fillColor));
        }

        private void Initialize(IAttributeSet attrs = null)
        {
            widthScreen = ((Android.App.Activity)mContext).WindowManager.DefaultDisplay.Width;
            if (attrs != null)
            {
                // Attributes are read by position: index 11 is the fill flag, 12 the fill color,
                // 13 the stroke width, and 14, when present, the rotation angle.
                int naturalIndex = 11;
                ifFillColor = attrs.GetAttributeBooleanValue(naturalIndex++, false);
                fillColor = attrs.GetAttributeIntValue(naturalIndex++, 0);
                strokeWidth = attrs.GetAttributeIntValue(naturalIndex++, 0);
                if (naturalIndex < attrs.AttributeCount)
                {
                    rotateAngle = attrs.GetAttributeIntValue(naturalIndex, 0);
                }
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            if (!isSizeOK)
            {
                isSizeOK = true;
                // The width doubles only once, from the width the view has at its first size
                // change; the height wraps the content.
                LayoutParameters = new LinearLayout.LayoutParams(Width * 2, ViewGroup.LayoutParams.WrapContent);
            }
            base.OnSizeChanged(w, h, oldw, oldh);

            if (rotateAngle != 0 && Visibility == ViewStates.Visible)
            {
                // Starting and ending at the same angle around the center, with FillAfter, gives a
                // fixed tilt rather than a spin.
                RotateAnimation animation = new RotateAnimation(rotateAngle, rotateAngle, Width / 2, Height / 2);
                animation.FillAfter = true;
                Animation = animation;
            }
        }

        protected int GetFontSizeToFitWidth(string text, Paint paint, float desiredWidth)
        {
            //save origin text size
            int rawTextSize = (int)paint.TextSize;

            //calculate width
            int size = 1;
            // Sizes grow from 1 until the text is wider than desiredWidth, and the last size that
            // fitted is returned: if 20 fits within 100 and 21 measures 104, the result is 20.
            Rect bounds = new Rect();
            bool isOk = false;
            // Past 90 the result is capped anyway, so a text that never grows wider (an empty
            // one) ends the loop there.
            while (!isOk && size <= 90)
            {
                // The paint is resized on each step and restored after the loop.
                paint.TextSize = size;
                paint.GetTextBounds(text, 0, text.Length, bounds);
                int width = bounds.Width();
                // The result can be 0 if size 1 is already too wide.
                if (desiredWidth < width)
                {
                    size--;
                    isOk = true;
                }
                else
                    size++;
            }

            //set max textsize
            size = (size > 90) ? 90 : size;

            //set to origin text size
            paint.TextSize = rawTextSize;

            //return font size
            return size;
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (strokeWidth != 0)
            {
                // A changed display width, such as after rotation, discards both paints so the
                // font size is fitted again.
                if (((Android.App.Activity)mContext).WindowManager.DefaultDisplay.Width != widthScreen)
                {
                    widthScreen = ((Android.App.Activity)mContext).WindowManager.DefaultDisplay.Width;
                    if (strokePaint != null)
                    {
                        strokePaint.Dispose();
                        strokePaint = null;
                    }
                    if (fillPaint != null)
                    {
                        fillPaint.Dispose();
                        fillPaint = null;
                    }
                }

                if (strokePaint == null)
                {
                    InitializeStrokePaint();
                }

                // The text is centered: with Width 600 and text 400 wide, x is 100. Baseline comes
                // from the TextView layout.
                canvas.DrawText(Text, (Width - strokePaint.MeasureText(Text)) / 2, Baseline, strokePaint);
                if (ifFillColor)
                {
                    if (fillPaint == null)
                    {
                        InitializeFillPaint();
                    }
                    // The fill uses the stroke paint's measurement and is drawn after the outline,
                    // so it lies on top of it.
                    canvas.DrawText(Text, (Width - strokePaint.MeasureText(Text)) / 2, Baseline, fillPaint);
                }
            }
            else
            {
                // A zero stroke width falls back to normal TextView drawing.
                base.OnDraw(canvas);
            }
        }
    }
}
