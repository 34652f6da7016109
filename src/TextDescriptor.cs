/*
 * Bundles a string with its font, style, alignment, character height in millimetres, drop-shadow
 * offset and a keep flag, and compares descriptors field by field. Equality and hashing both cover
 * all seven fields, so equal values hash alike and can serve as dictionary or set keys.
 */
using System;
using System.Drawing;

namespace Valvilio
{
    public struct TextDescriptor : IEquatable<TextDescriptor>
    {
        public string Text;
        public string Font;
        public FontStyle Style;
        public StringAlignment Alignment;
        public double CharacterHeightMM;
        public double DropShadowMM;
        public bool Keep;

        public TextDescriptor( string _Text, string _Font, FontStyle _Style, StringAlignment _Alignment, double _CharacterHeightMM, double _DropShadowMM = 0.5, bool _Keep = false )
        {
            Text = _Text;
            Font = _Font;
            Style = _Style;
            Alignment = _Alignment;
            CharacterHeightMM = _CharacterHeightMM;
            DropShadowMM = _DropShadowMM;
            Keep = _Keep;
        }

        /// <summary>
        /// Fills in defaults: Consolas, regular, near alignment, 12 mm height, 0.5 mm shadow, Keep
        /// false.
        /// </summary>
        public TextDescriptor( string _Text ) :
            this( _Text, "Consolas", FontStyle.Regular, StringAlignment.Near, 12.0, 0.5, false )
        {
        }

        public override int GetHashCode()
        {
            // A null string adds 0. Because the parts are summed, swapped field hashes produce the
            // same total.
            return (Text == null ? 0 : Text.GetHashCode()) + (Font == null ? 0 : Font.GetHashCode()) + Style.GetHashCode() + Alignment.GetHashCode() + CharacterHeightMM.GetHashCode() + DropShadowMM.GetHashCode() + (Keep ? 1 : 0);
        }

        public bool Equals( TextDescriptor o )
        {
            // Doubles compare exactly, so 12.0 and 12.0000001 differ. String != compares content,
            // and two null values count as equal.
            if (DropShadowMM != o.DropShadowMM || CharacterHeightMM != o.CharacterHeightMM ||
                Alignment != o.Alignment || Style != o.Style ||
                Text != o.Text || Font != o.Font || Keep != o.Keep)
                return false;
            return true;
        }

        public override bool Equals( object obj )
        {
            // Rejects null and other boxed types before the unboxing cast.
            if (obj == null || !(obj is TextDescriptor))
                return false;

            return Equals( (TextDescriptor)obj );
        }
    };
}
