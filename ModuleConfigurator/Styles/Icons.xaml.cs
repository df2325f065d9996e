/*
 * Loads a XAML resource dictionary of icon brushes and exposes seven of them as read-only
 * properties, each fetched by its resource key on every access.
 */
using System.Windows;
using System.Windows.Media;

namespace ModuleConfigurator.Styles
{
	/// <summary>
	/// Логика взаимодействия для Icons.xaml
	/// </summary>
	public partial class Icons : ResourceDictionary
	{
		public Icons()
		{
			// This loads the XAML entries that the getters read. A value that is not a Brush comes
			// back as null because of the "as" cast.
			this.InitializeComponent();
		}

		public Brush Error
		{
			get { return this["ErrorIcon"] as Brush; }
		}

		public Brush Information
		{
			get { return this["InfoIcon"] as Brush; }
		}

		public Brush Warning
		{
			get { return this["WarningIcon"] as Brush; }
		}

		public Brush Debug
		{
			get { return this["DebugIcon"] as Brush; }
		}

		public Brush Trace
		{
			get { return this["TraceIcon"] as Brush; }
		}

		public Brush Exception
		{
			get { return this["ExceptionIcon"] as Brush; }
		}

		public Brush Fatal
		{
			get { return this["FatalIcon"] as Brush; }
		}

	}
}
