/*
 * Turns a core value into formatted text and draws it on an Android canvas. UpdateMember stores
 * each member change, re-runs Util.FormatText where the text depends on it, and flags a redraw.
 * BeforeDraw then calls UpdateAlignment, which copies the text into the editable buffer and, when
 * alignment is dirty, rebuilds the DynamicLayout and works out the vertical offset. Draw clips to
 * the view bounds, shifts by that offset and draws the layout. The buffer and the layout are
 * shared between these steps under a lock on the instance, and nothing is laid out until
 * UpdateColors has built tp from fillPaint.
 */
using System;
using Android.Graphics;
using Android.Text;
using HMI.Core;
using HMI.Layouts;
using HMI.Utils;

namespace HMI.Views
{
    public class TextView : PaintedObjectView {

		#region Members

		private string textToDisplay;
		protected CoreValue valueMember;
		protected TextFormat textFormat;
		protected bool enableDigitGrouping;
		protected int decimalDigits;
		/// <summary>
		/// Set when the text, alignment or size changes; UpdateAlignment clears it after
		/// recomputing yAdjust.
		/// </summary>
		protected bool isAlignmentDirty;
		protected HorizAlign horizAlignment;
		protected VertAlign vertAlignment;
		/// <summary>
		/// Vertical shift in screen pixels that Draw applies before drawing the layout.
		/// </summary>
		protected float yAdjust;

		protected FontStyle fontStyle;
		protected string fontName;
		protected Android.Graphics.Typeface typeface;

		/// <summary>
		/// TextSize as received, before SetTextSize applies the font correction and the screen
		/// conversion.
		/// </summary>
		protected float rawPixelSize;

		protected TextPaint tp;
		protected DynamicLayout layout;
		/// <summary>
		/// Buffer behind the DynamicLayout; its contents are replaced in place rather than the
		/// object being swapped.
		/// </summary>
		private IEditable edit;
		#endregion

		#region Construction

		public TextView (CoreStruct coreStruct, DisplayObjectView theParentView = null) : base (coreStruct, theParentView)
		{}

		protected override void Initialize ()
		{
			base.Initialize ();
			horizAlignment = HorizAlign.Center;
			vertAlignment = VertAlign.Middle;
			decimalDigits = 0;
			enableDigitGrouping = true;
			textFormat = TextFormat.None;
			rawPixelSize = 0;

			// Create an editable string
			EditableFactory instance = EditableFactory.Instance;
			// The empty buffer must exist before CreateDynamicLayout runs, because every layout
			// wraps it.
			edit = instance.NewEditable ("");
		}

		/// <summary>
		/// A change to the coreStruct member is being reported
		/// </summary>
		/// <remarks>This method is overridden to intercept changes to values that require additional processing.</remarks>
		/// <param name="property">The member that was changed</param>
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember (member);

			try
            {
				string name = member.Name;

				switch(name)
				{
					case "Value":
					{
						valueMember = (CoreValue)member;
						textToDisplay = Util.FormatText (valueMember, textFormat, decimalDigits, enableDigitGrouping);
						NeedsRedraw = true;
						isAlignmentDirty = true;
					}
					break;

					case "Format":
						textFormat = Enums.ParseTextFormat((member as CoreValue).ValueAsString());
						// Reformats the last stored Value member with the new setting; the same
						// pattern applies to the next two cases.
						textToDisplay = Util.FormatText (valueMember, textFormat, decimalDigits, enableDigitGrouping);
						NeedsRedraw = true;
						break;

					case "EnableDigitGrouping":
						enableDigitGrouping = (member as CoreValue).ValueAsBool();
						textToDisplay = Util.FormatText (valueMember, textFormat, decimalDigits, enableDigitGrouping);
						NeedsRedraw = true;
						break;

					case "DecimalDigits":
						decimalDigits = (member as CoreValue).ValueAsInt();
						textToDisplay = Util.FormatText (valueMember, textFormat, decimalDigits, enableDigitGrouping);
						NeedsRedraw = true;
						break;

					case "HAlign":
					{
						string s = (member as CoreValue).ValueAsString();
						this.horizAlignment = Enums.ParseHorizAlign(s);
						isAlignmentDirty = true;
						NeedsRedraw = true;

					}
					break;

					case "VAlign":
					{
						string s = (member as CoreValue).ValueAsString();
						this.vertAlignment = Enums.ParseVertAlign(s);
						isAlignmentDirty = true;
						NeedsRedraw = true;
					}
					break;

					case "TextSize":
					{
						// SetTextSize writes to fillPaint, so the paint is allocated first.
						AllocateFillPaint ();
						rawPixelSize = (member as CoreValue).ValueAsFloat();
                        SetTextSize();
						isAlignmentDirty = true;
						NeedsRedraw = true;

					}
					break;

					case "FontStyle":
					{
						AllocateFillPaint ();
						string s = (member as CoreValue).ValueAsString();
						fontStyle = Enums.ParseFontStyle(s);
						// The typeface is applied only once a font name is known; the Font case
						// applies it with whatever style is current.
						if (fontName != null) {
							SetTypeface (fontName, fontStyle);
						}
						NeedsRedraw = true;
					}
					break;

				case "Font":
						AllocateFillPaint ();
					fontName = (member as CoreValue).ValueAsString();
						SetTypeface (fontName, fontStyle);
                        // Runs after SetTypeface because the size correction depends on fontName.
                        SetTextSize();
					NeedsRedraw = true;
					break;
				}
            }
            catch
			{
				Trace.Debug("Error in UpdateMember() for TextView. Member: " + member.Name);
			}

		}

        protected void SetTextSize()
        {
            // Some fonts render larger than others, so subtract off a little for them.
            float pixelSize = rawPixelSize;

            if (fontName == "IrisUPC" || fontName == "LilyUPC")
            {
                // Example: a raw size of 20 becomes 14; if ConvertToScreenSize leaves 14
                // unchanged, the final size is round(14 × 4 / 3) = 19.
                pixelSize -= pixelSize * .3f;
                fillPaint.TextScaleX = 1.05f; // make up for it with a little stretching
            }
            else if (fontName == "Nyala")
            {
                // Just a little bit.
                pixelSize -= pixelSize * .1f;
            }

            // Make pixel adjustment here because fonts don't systematically accommodate conversion between pixels and
            // points, and testing for sizes looks better if we make the adjustment our way instead of someone else's.
            fillPaint.TextSize = (float) Math.Round(Util.ConvertToScreenSize(pixelSize) * 4.0f / 3.0f);
        }

		#endregion

		#region Methods

		public override void UpdateColors ()
		{
			base.UpdateColors ();
			// The layout holds the TextPaint it was built with, so new colors need a new tp and
			// then a new layout.
			tp = new TextPaint (fillPaint);
            CreateDynamicLayout();
		}

		public override void BeforeDraw(Android.Graphics.Canvas canvas)
		{
			base.BeforeDraw (canvas);
			UpdateAlignment ();
		}

		public override void Draw(Android.Graphics.Canvas canvas)
		{
			// Check for visibility
			if(!isVisible)
				return;

			if (fillPaint != null && textToDisplay != null && layout != null) {
				canvas.Save ();
				// The clip is set before the translate, so it covers the view's own bounds and not
				// the shifted area.
				canvas.ClipRect (0, 0, Util.ConvertToScreenSize(width), Util.ConvertToScreenSize(height));
				canvas.Translate (0, yAdjust);
				UpdateEdit ();
				// A DynamicLayout keeps the width it was created with, so a resized view needs a
				// new one.
				if (layout.Width != Util.ConvertToScreenSize(width))
					CreateDynamicLayout ();
                // Uses the same lock as UpdateEdit and CreateDynamicLayout, so drawing never
                // overlaps a text replacement or a layout swap.
                lock (this)
                {
                    layout.Draw(canvas);
                }
				canvas.Restore ();
			}

		}

		private void UpdateEdit()
		{
            if (textToDisplay == null)
            {
                return;
            }

            lock (this)
            {
                // Replaces the whole contents; the layout reflows from the buffer.
                edit.Replace(0, edit.Length(), textToDisplay);
            }
		}

		protected void UpdateAlignment()
		{
			if (textToDisplay == null || tp == null) {
				return;
			}

			UpdateEdit ();
			// The text is refreshed on every call, but the layout and offset are recomputed only
			// when flagged.
			if (!isAlignmentDirty) {
				return;
			}

			// Get the size of the drawing area to calculate alignment
			CreateDynamicLayout ();
			switch (vertAlignment) {
			case VertAlign.Top:
					yAdjust = 0;
				break;
			case VertAlign.Middle:
					// Example: a view 100 screen pixels high with a 40-pixel layout gives 50 − 20
					// = 30.
					yAdjust = Util.ConvertToScreenSize(height) / 2 - layout.Height / 2;
				break;
			case VertAlign.Bottom:
					yAdjust = Util.ConvertToScreenSize(height) - layout.Height;
				break;
			}

			isAlignmentDirty = false;
			NeedsRedraw = true;
		}

		private void CreateDynamicLayout() {
			lock (this) {
				// Any other alignment value keeps the previous layout.
				switch (horizAlignment) {
				case HorizAlign.Left:
						// Line spacing multiplier 1.0, no extra spacing, with font padding
						// included.
						layout = new DynamicLayout(edit, tp, (int)Util.ConvertToScreenSize(width), Android.Text.Layout.Alignment.AlignNormal, (float)1.0, (float)0.0, true);
					break;
				case HorizAlign.Right:
						layout = new DynamicLayout(edit, tp, (int)Util.ConvertToScreenSize(width), Android.Text.Layout.Alignment.AlignOpposite, (float)1.0, (float)0, true);
					break;
				case HorizAlign.Center:
						layout = new DynamicLayout(edit, tp, (int)Util.ConvertToScreenSize(width), Android.Text.Layout.Alignment.AlignCenter, (float)1.0, (float)0, true);
					break;
				}
			}
		}

		protected void SetTypeface(string theFontName,  FontStyle theFontStyle)
		{
			typeface = Util.CreateFont (theFontName, theFontStyle);
			fillPaint.SetTypeface(typeface);

			// Special handling for Bauhaus because it doesn't render with the bold flag set.
			if (theFontName == "Bauhaus") {
				// Only set for Bauhaus; other fonts leave the flag as it is.
				fillPaint.FakeBoldText = true;
			}
		}

		#endregion
	}
}
