using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using NLog.Config;

namespace ModuleConfigurator.Helper
{
    /// <summary>
    /// Highlights matching text inside a log row. Either Regex or Text must be set.
    /// </summary>
    [NLogConfigurationItem]
    public class WpfRichTextBoxWordColoringRule
    {
        /// <summary>
        /// Filled on the first read of CompiledRegex and then reused. Later changes to Regex, Text,
        /// WholeWords or IgnoreCase do not affect it.
        /// </summary>
        private Regex compiledRegex;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WpfRichTextBoxWordColoringRule" /> class.
        /// </summary>
        public WpfRichTextBoxWordColoringRule()
        {
            // Unlike the other constructors, Style and Weight are left at their type defaults
            // here.
            FontColor = "Empty";
            BackgroundColor = "Empty";
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="WpfRichTextBoxWordColoringRule" /> class.
        /// </summary>
        /// <param name="text">Text to be highlighted.</param>
        /// <param name="fontColor">Font color of the text to be highlighted.</param>
        /// <param name="backgroundColor">Background color of the text to be highlighted.</param>
        public WpfRichTextBoxWordColoringRule(string text, string fontColor, string backgroundColor)
        {
            Text = text;
            FontColor = fontColor;
            BackgroundColor = backgroundColor;
            Style = FontStyles.Normal;
            Weight = FontWeights.Normal;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="WpfRichTextBoxWordColoringRule" /> class.
        /// </summary>
        /// <param name="text">Text to be highlighted.</param>
        /// <param name="textColor">Font color of the text to be highlighted.</param>
        /// <param name="backgroundColor">Background color of the text to be highlighted.</param>
        /// <param name="fontStyle">Font style of the text to be highlighted.</param>
        /// <param name="fontWeight">Font weight of the text to be highlighted.</param>
        public WpfRichTextBoxWordColoringRule(string text, string textColor, string backgroundColor,
            FontStyle fontStyle, FontWeight fontWeight)
        {
            Text = text;
            FontColor = textColor;
            BackgroundColor = backgroundColor;
            Style = fontStyle;
            Weight = fontWeight;
        }

        /// <summary>
        ///     Gets or sets regular expression to be matched. You must specify either <c>text</c> or <c>regex</c>.
        /// </summary>
        public string Regex { get; set; }

        /// <summary>
        ///     Gets or sets text to be matched. You must specify either <c>text</c> or <c>regex</c>.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether to match whole words only.
        /// </summary>
        [DefaultValue(false)]
        public bool WholeWords { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether to ignore case
        ///     when comparing texts.
        /// </summary>
        [DefaultValue(false)]
        public bool IgnoreCase { get; set; }

        /// <summary>
        ///     Gets or sets font style.
        /// </summary>
        public FontStyle Style { get; set; }

        /// <summary>
        ///     Gets or sets font weight.
        /// </summary>
        public FontWeight Weight { get; set; }


        /// <summary>
        ///     Gets compiled regular expression that highlighting engine
        ///     uses for pattern matching.
        /// </summary>
        public Regex CompiledRegex
        {
            get
            {
                if (compiledRegex == null)
                {
                    var regexpression = Regex;

                    // Regex takes precedence, and Text is used only when Regex is null. Escaping
                    // makes Text match literally, so "a.b" becomes "a\.b" and does not match
                    // "axb".
                    if (regexpression == null && Text != null)
                    {
                        regexpression = System.Text.RegularExpressions.Regex.Escape(Text);
                        // WholeWords applies only to Text, never to Regex. With word boundaries,
                        // "error" no longer matches inside "errors".
                        if (WholeWords)
                        {
                            regexpression = "\\b" + regexpression + "\\b";
                        }
                    }

                    // Compiled makes the first construction slower and matching faster. The cost
                    // is paid once because the result is cached.
                    var compiledOptions = RegexOptions.Compiled;

                    if (IgnoreCase)
                    {
                        compiledOptions |= RegexOptions.IgnoreCase;
                    }
                    // If both Regex and Text are null, the pattern is null and the Regex
                    // constructor throws ArgumentNullException.
                    compiledRegex = new Regex(regexpression, compiledOptions);
                }

                return compiledRegex;
            }
        }

        /// <summary>
        ///     Gets or sets font color.
        /// </summary>
        [DefaultValue("Empty")]
        public string FontColor { get; set; }

        /// <summary>
        ///     Gets or sets background color.
        /// </summary>
        [DefaultValue("Empty")]
        public string BackgroundColor { get; set; }


    }
}
