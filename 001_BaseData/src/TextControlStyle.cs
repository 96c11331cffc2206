/*
 * Bundles a font with a text colour and a back colour for one kind of text, and clones to a style
 * that has its own Font object.
 */
using System.Drawing;

namespace BaseData
{
    public class TextControlStyle : System.ICloneable
    {
        public Font Font
        {
            get => font;
            set => font = value;
        }
        public System.Drawing.Color TextColor
        {
            get => textColor;
            set => textColor = value;
        }
        public System.Drawing.Color BackColor
        {
            get => backColor;
            set => backColor = value;
        }
        public TextControlStyle(Font font, System.Drawing.Color textColor, System.Drawing.Color backColor)
        {
            Font = font;
            TextColor = textColor;
            BackColor = backColor;
        }
        /// <summary>
        /// The Font is cloned rather than shared, so disposing the source's font leaves the copy
        /// usable. The colours are structs and are copied by value.
        /// </summary>
        protected TextControlStyle(TextControlStyle obj)
        {
            if (obj == null) { throw new System.ArgumentNullException(nameof(obj)); }
            Font = (Font)obj.Font.Clone();
            TextColor = obj.TextColor;
            BackColor = obj.BackColor;
        }
        public object Clone() => new TextControlStyle(this);
        /// <summary>
        /// Returns an empty string instead of the type name, so anything that shows the object as
        /// text displays nothing.
        /// </summary>
        public override string ToString() => string.Empty;

        private Font font;
        private System.Drawing.Color textColor;
        private System.Drawing.Color backColor;
    }
}
