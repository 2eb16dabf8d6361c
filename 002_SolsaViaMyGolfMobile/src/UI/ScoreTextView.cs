/*
 * Draws a text view on top of a filled circle with a ring border, optionally adding a small badge
 * circle that holds one character near the top right. Colors and badge text come from the
 * ScoreTextView styleable attributes and can be changed later through properties, each of which
 * triggers a redraw. OnDraw paints the circle, the ring and the badge first, then lets the base
 * class draw the text over them.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using AndroidX.AppCompat.Widget;

namespace SolsaVia.MyGolf.Mobile.UI
{
  public sealed class ScoreTextView: AppCompatTextView
  {
    private Color _backgroundColor;
    private Color _badgeColor;
    private string _badgeText;
    private Color _badgeTextColor;
    private Color _borderColor;

		public ScoreTextView(Context context): this(context, null)
		{
		}

    public ScoreTextView(Context context, IAttributeSet attrs): this(context, attrs, 0)
		{
		}

		public ScoreTextView(Context context, IAttributeSet attrs, int defStyleAttr): base(context, attrs, defStyleAttr)
		{
      using (var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.Widget_MyGolf_ScoreTextView, defStyleAttr, 0))
      {
        // These are positional indices into the styleable array; any missing color defaults to
        // transparent.
        BackgroundColor = a.GetColor(0, Color.Transparent);
        BadgeColor = a.GetColor(1, Color.Transparent);
        BadgeText = a.GetString(2);
        BadgeTextColor = a.GetColor(3, Color.Transparent);
        BorderColor = a.GetColor(4, Color.Transparent);

        a.Recycle();
      }
    }

		protected override void OnDraw(Canvas canvas)
    {
      // The circle fits the smaller side and is centered. For example, a 100 by 60 view gives
      // center (50, 30) and radius 30.
      int width = Math.Min(Width, Height);
      float x = Width / 2f;
      float y = Height / 2f;
      float radius = width / 2f;

      using (Paint p = new Paint())
      {
        p.AntiAlias = true;
        p.Color = BackgroundColor;

        p.SetStyle(Paint.Style.Fill);
        canvas.DrawCircle(x, y, radius, p);

        p.SetStyle(Paint.Style.Stroke);
        p.Color = BorderColor;
        // The stroke width is 10% of the radius, and the ring is drawn that much further in. With
        // radius 30 the stroke is 3 wide, centered at radius 27, so it stays inside the view.
        p.StrokeWidth = radius * .1f;
        canvas.DrawCircle(x, y, (radius - p.StrokeWidth), p);

        if (!string.IsNullOrEmpty(_badgeText))
        {
          var badgeRadius = (radius / 3f);
          Rect bounds = new Rect();
          p.Color = BadgeColor;
          p.TextSize = TextSize / 2f;
          // Only the first character is measured and drawn, so longer badge text shows just its
          // first letter.
          p.GetTextBounds(_badgeText, 0, 1, bounds);
          p.SetStyle(Paint.Style.Fill);
          // The badge center sits 0.85 radius right of the view center and one badge radius below
          // the top. With radius 30 and center x 50, that gives a badge at (75.5, 10) with radius
          // 10.
          x += (radius * .85f);
          canvas.DrawCircle(x, badgeRadius, badgeRadius, p);
          p.Color = BadgeTextColor;
          
          // The text is centered on the badge using its measured bounds: the horizontal midpoint
          // is subtracted from x, and the baseline is placed so the glyph box is vertically
          // centered on badgeRadius.
          canvas.DrawText(_badgeText.Substring(0, 1), (x - ((bounds.Left + bounds.Right) / 2f)), (badgeRadius - (bounds.Height() / 2f) - bounds.Top), p);
        }

      }
      
      base.OnDraw(canvas);
    }

    #region Properties

    public Color BackgroundColor 
    {
      get
      {
        return _backgroundColor;
      }
      set
      {
        _backgroundColor = value;
        Invalidate();
      }
    }

    public Color BadgeColor 
    {
      get
      {
        return _badgeColor;
      }
      set
      {
        _badgeColor = value;
        Invalidate();
      }
    }

    public string BadgeText 
    {
      get
      {
        return _badgeText;
      }
      set
      {
        _badgeText = value;
        Invalidate();
      }
    }

    public Color BadgeTextColor 
    {
      get
      {
        return _badgeTextColor;
      }
      set
      {
        _badgeTextColor = value;
        Invalidate();
      }
    }

    public Color BorderColor 
    {
      get
      {
        return _borderColor;
      }
      set
      {
        _borderColor = value;
        Invalidate();
      }
    }
    #endregion
	}
}
