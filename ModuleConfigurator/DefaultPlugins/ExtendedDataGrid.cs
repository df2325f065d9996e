/*
 * A DataGrid that, while grouping is on, keeps group header text in view during horizontal
 * scrolling. It hooks the template's scroll viewer, and on each horizontal change it walks the
 * visual tree, setting every TextBlock tagged ScrollChangedBag to a left margin of the offset plus
 * 5.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ModuleConfigurator.DefaultPlugins
{
   public class ExtendedDataGrid : DataGrid
   {
      #region Overrides of FrameworkElement

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         var scrollViewer = (ScrollViewer)GetTemplateChild("DG_ScrollViewer");
         // Without a template part of this name no handler is attached, and the margins never
         // move.
         if (scrollViewer == null)
            return;
         scrollViewer.ScrollChanged += OnScrollChanged;
      }

      protected virtual void OnScrollChanged(ScrollChangedEventArgs e)
      {
         // Vertical-only scrolls have a zero horizontal change and are ignored. For example, an
         // offset of 120 gives a left margin of 125.
         if (!IsGrouping || Math.Abs(e.HorizontalChange) <= float.Epsilon)
            return;
         TraverseVisualTree(this, e.HorizontalOffset);
      }

      /// <summary>
      /// A tagged TextBlock is not searched further; all other elements are searched recursively,
      /// so every tagged TextBlock gets the same offset.
      /// </summary>
      public static void TraverseVisualTree(DependencyObject reference, double offset)
      {
         int childCount = VisualTreeHelper.GetChildrenCount(reference);

         if (childCount == 0)
            return;

         for (var index = 0; index < childCount; ++index)
         {
            DependencyObject subReference = VisualTreeHelper.GetChild(reference, index);
            var textBlock = subReference as TextBlock;

            if (textBlock != null && (string)textBlock.Tag == "ScrollChangedBag")
               textBlock.Margin = new Thickness(offset + 5, 5, 5, 5);
            else
               TraverseVisualTree(subReference, offset);
         }
      }

      #endregion

      #region Handlers

      private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         OnScrollChanged(e);
      }

      #endregion
   }
}
