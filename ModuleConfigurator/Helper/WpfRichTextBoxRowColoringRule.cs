using System.ComponentModel;
using System.Windows;
using NLog;
using NLog.Conditions;
using NLog.Config;

namespace ModuleConfigurator.Helper
{
    /// <summary>
    /// Rule matched against each log event. The attribute lets NLog build it from configuration.
    /// </summary>
    [NLogConfigurationItem]
    public class WpfRichTextBoxRowColoringRule
    {
        /// <summary>
        /// Builds the rule passed to Default, with a null condition and "Empty" colours, the same
        /// value the DefaultValue attributes declare.
        /// </summary>
        public WpfRichTextBoxRowColoringRule()
            : this(null,
                "Empty",
                "Empty",
                FontStyles.Normal,
                FontWeights.Normal)
        {
        }


        /// <summary>
        ///     Initializes a new instance of the <see cref="WpfRichTextBoxRowColoringRule" /> class.
        /// </summary>
        /// <param name="condition">Condition to be met for coloring to be applied.</param>
        /// <param name="fontColor">Font color of the text to word.</param>
        /// <param name="backColor">Background color of the text to word.</param>
        /// <param name="fontStyle">Font style of the text to word.</param>
        /// <param name="fontWeight">Font weight of the text to word.</param>
        public WpfRichTextBoxRowColoringRule(string condition, string fontColor, string backColor,
            FontStyle fontStyle, FontWeight fontWeight)
        {
            // The string becomes a ConditionExpression through NLog's implicit conversion, so the
            // condition is parsed when the rule is constructed.
            Condition = condition;
            FontColor = fontColor;
            BackgroundColor = backColor;
            Style = fontStyle;
            Weight = fontWeight;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="WpfRichTextBoxRowColoringRule" /> class.
        /// </summary>
        /// <param name="condition">Condition to be met for coloring to be applied.</param>
        /// <param name="fontColor">Font color of the text to word.</param>
        /// <param name="backColor">Background color of the text to word.</param>
        public WpfRichTextBoxRowColoringRule(string condition, string fontColor, string backColor)
        {
            Condition = condition;
            FontColor = fontColor;
            BackgroundColor = backColor;
            // The three-argument form always uses normal style and weight.
            Style = FontStyles.Normal;
            Weight = FontWeights.Normal;
        }



        /// <summary>
        ///     Gets or sets the condition to be met for coloring to be applied.
        /// </summary>
        [RequiredParameter]
        public ConditionExpression Condition { get; set; }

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

        /// <summary>
        ///     Gets or sets font style.
        /// </summary>
        public FontStyle Style { get; set; }

        /// <summary>
        ///     Gets or sets font weight.
        /// </summary>
        public FontWeight Weight { get; set; }

        

        /// <summary>
        ///     Checks whether the specified log event matches the condition.
        /// </summary>
        /// <param name="logEvent">Log event.</param>
        /// <returns>
        ///     A value of <c>true</c> if the condition matches, otherwise <c>false</c>.
        /// </returns>
        public bool CheckCondition(LogEventInfo logEvent)
        {
            // Evaluate returns an object. Comparing with true.Equals treats false, or any
            // non-boolean result, as no match instead of failing on a cast. A null Condition
            // throws here.
            return true.Equals(Condition.Evaluate(logEvent));
        }

        /// <summary>
        ///     Gets default row highlighting rule. 
        /// </summary>
        public static WpfRichTextBoxRowColoringRule Default { get; } = new WpfRichTextBoxRowColoringRule();

    }
}
