/*
 * Draws a small gray triangle just inside the right edge of the adorned element, pointing up for
 * an ascending sort and down for a descending one.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SolbeZo.WPF
{
	/// <summary>
	/// An arrow on a column header that shows the direction of the sort.
	/// </summary>
	public class SortAdorner : Adorner
	{
		private static readonly Geometry _arrowUp   = Geometry.Parse("M 0,5 L 4,0 L 8,5 Z");
		private static readonly Geometry _arrowDown = Geometry.Parse("M 0,0 L 4,5 L 8,0 Z");

		public SortAdorner(UIElement element, ListSortDirection direction)
			: base(element)
		{
			Direction = direction;
		}

		public ListSortDirection Direction
		{
			get;
			private set;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			Size size = AdornedElement.RenderSize;
			// The 8 by 5 arrow starts 12 units from the right edge and is centred vertically, so a
			// 100 by 25 header places it at (88, 10).
			drawingContext.PushTransform(new TranslateTransform(size.Width - 12, (size.Height - 5) / 2));
			drawingContext.DrawGeometry(Brushes.Gray, null, Direction == ListSortDirection.Ascending ? _arrowUp : _arrowDown);
			// Pop undoes the translation so that later drawing on this context is not shifted.
			drawingContext.Pop();
		}
	}
}
