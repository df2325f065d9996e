using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ModuleConfigurator.DefaultPlugins
{
	/// <summary>
	/// A data grid that moves the group header text blocks tagged "ScrollChangedBag" along with
	/// horizontal scrolling.
	/// </summary>
	public class ExtendedDataGrid : DataGrid
	{
		/// <summary>
		/// This walks the whole visual subtree depth-first. A tagged text block gets the offset
		/// plus 5 as its left margin, and its own children are not searched.
		/// </summary>
		public static void TraverseVisualTree(DependencyObject reference, double offset)
		{
			int childArrayLenght = VisualTreeHelper.GetChildrenCount(reference);
			if (childArrayLenght == 0)
				return; //Nothing to do here, lef 

			for (int i = 0; i < childArrayLenght; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(reference, i);
				var textBlock = child as TextBlock;
				if (textBlock != null && (string) textBlock.Tag == "ScrollChangedBag")
				{
					//textBlock found, ajust it margin depending on the DeltaX
					textBlock.Margin = new Thickness(offset + 5, 5, 5, 5);

				}
				else
				{
					//Text block not found, keep digging ... 
					TraverseVisualTree(child, offset);

				}
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// "DG_ScrollViewer" is the scroll viewer part of the default DataGrid template; with a
			// custom template that lacks it, no handler is attached.
			var scrollViewer = GetTemplateChild("DG_ScrollViewer") as ScrollViewer;
			if (scrollViewer!=null)
			{
				scrollViewer.ScrollChanged += OnScrollChanged;
			}
		}

		protected virtual void OnScrollChanged(ScrollChangedEventArgs e)
		{
			var dataGrid = this;
			if (dataGrid.IsGrouping)
			{
				//The group text block have not been placed correctly on the screen, so we have to move them (just a little bit)
				//That's why we need to skip this peace of code if DeltaX is 0 (no horizontale scrolling)
				if (System.Math.Abs(e.HorizontalChange) > float.Epsilon)
				{
					//Now, that we have check that we actually are grouping, let's move the text blocks tagged "ScrollChangedBag"
					TraverseVisualTree(dataGrid, e.HorizontalOffset);
				}
			}
		}

		private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			OnScrollChanged(e);
		}
	}
}
