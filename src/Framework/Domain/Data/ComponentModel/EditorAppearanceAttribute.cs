using System;

namespace QUAREVIA.Framework.Domain.Data.ComponentModel
{
    /// <summary>
    /// Instructs Presentation layer to display property on UI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EditorAppearanceAttribute : Attribute
    {
        /// <summary>
        /// HtmlEncode defaults to true and TextMode to a single line. Width, Height and MaxLength
        /// keep their default of 0 unless set.
        /// </summary>
        public EditorAppearanceAttribute()
        {
            HtmlEncode = true;
            TextMode = TextBoxMode.SingleLine;
        }

        /// <summary>
        /// Gets or sets a value indicating whether value should be HTML-encoded.
        /// </summary>
        public bool HtmlEncode { get; set; }

        /// <summary>
        /// Gets or sets the mode for an ASP.NET server control that have multi-line text box.
        /// </summary>
        public TextBoxMode TextMode { get; set; }

        /// <summary>
        /// Gets or sets Width of the display.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets Height of display.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the entered maximum number of characters.
        /// </summary>
        public int MaxLength { get; set; }
    }
}
