/*
 * Loads a XAML resource dictionary of message-box icon brushes and exposes four of them as
 * read-only properties, each looked up by its resource key.
 */
using System.Windows;
using System.Windows.Media;

namespace ModuleConfigurator.Styles
{
	/// <summary>
	/// Логика взаимодействия для MessageBoxIcons.xaml
	/// </summary>
	public partial class MessageBoxIcons : ResourceDictionary
	{
		public MessageBoxIcons()
		{
			this.InitializeComponent();
		}

		public Brush Error
		{
			get
			{ return this["MessageBoxIcon_Error"] as Brush; }
		}

		public Brush Information
		{
			get { return this["MessageBoxIcon_Information"] as Brush; }
		}

		public Brush Question
		{
			get { return this["MessageBoxIcon_Question"] as Brush; }
		}

		public Brush Warning
		{
			get { return this["MessageBoxIcon_Warning"] as Brush; }
		}
	}
}
