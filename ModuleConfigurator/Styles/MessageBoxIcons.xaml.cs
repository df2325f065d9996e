/*
 * Exposes four icon brushes from a XAML resource dictionary as typed, read-only properties. The
 * constructor loads the dictionary's markup, and each getter then looks up one string key on this
 * same instance.
 */
using System.Windows;
using System.Windows.Media;

namespace ModuleConfigurator.Styles
{
    public partial class MessageBoxIcons : ResourceDictionary
    {
        #region Instance Methods
        public MessageBoxIcons()
        {
            // Loads the paired markup into this dictionary; the getters below only find their keys
            // after this has run.
            InitializeComponent();
        }
        #endregion

        #region Instance Properties: Brushes
        // object Resources["ResourceKey"] is accessible this way
        #region Brush Error
        public Brush Error
        {
            get
            {
                // The as cast yields null rather than throwing when the key holds a non-Brush
                // value.
                return this["MessageBoxIcon_Error"] as Brush;
            }
        }
        #endregion

        #region Brush Information
        public Brush Information
        {
            get
            {
                return this["MessageBoxIcon_Information"] as Brush;
            }
        }
        #endregion

        #region Brush Question
        public Brush Question
        {
            get
            {
                return this["MessageBoxIcon_Question"] as Brush;
            }
        }
        #endregion

        #region Brush Warning
        public Brush Warning
        {
            get
            {
                return this["MessageBoxIcon_Warning"] as Brush;
            }
        }
        #endregion
        #endregion
    }
}
