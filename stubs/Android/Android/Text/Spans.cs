// Stands in for android.text's spannable text and spans: the text is kept, the styling spans are cosmetic.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Java.Lang
{
    public partial interface ICharSequence : IEnumerable<char> { }

    public sealed partial class String : ICharSequence
    {
        IEnumerator<char> IEnumerable<char>.GetEnumerator() => ToString().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => ToString().GetEnumerator();
    }
}

namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    [Flags]
    public enum InputTypes
    {
        ClassText = 1
    }

    public partial interface ISpanned : Java.Lang.ICharSequence { }

    public partial interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
    }

    public partial class SpannableString : Java.Lang.Object, ISpannable
    {
        private readonly string _text;
        private readonly List<(Java.Lang.Object What, int Start, int End)> _spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(string source) { _text = source ?? ""; }

        /// <summary>Android refuses a span outside the text.</summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end < start || end > _text.Length)
                throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {_text.Length}");
            _spans.Add((what, start, end));
        }

        public override string ToString() => _text;

        IEnumerator<char> IEnumerable<char>.GetEnumerator() => _text.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _text.GetEnumerator();
    }
}

namespace Android.Text.Style
{
    public abstract partial class CharacterStyle : Java.Lang.Object
    {
        public abstract void UpdateDrawState(TextPaint tp);
    }

    public abstract partial class MetricAffectingSpan : CharacterStyle
    {
        public abstract void UpdateMeasureState(TextPaint textPaint);
    }

    public partial class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color.ToArgb(); }

        public int ForegroundColor { get; }

        /// <summary>
        /// Empty here; Android's span sets the paint's color to its foreground color.
        /// </summary>
        public override void UpdateDrawState(TextPaint ds) { }
    }
}

namespace Android.Text
{
    public partial class TextPaint : Android.Graphics.Paint { }
}
