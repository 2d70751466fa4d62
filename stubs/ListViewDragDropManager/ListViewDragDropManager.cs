/*
 * Stand-in for the outside ListViewDragDropManager, which no package registry serves: a small
 * replacement written for this program and compiled into it. Given a ListView whose ItemsSource
 * is an ObservableCollection<ItemType>, an item dragged with the mouse moves to where it is dropped.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.JoshSmith.ServiceProviders.UI
{
	/// <summary>
	/// Unlike the published ListViewDragDropManager, this stub draws no drag adorner and has no
	/// ShowDragAdorner, DragAdornerOpacity or ProcessDrop members, so a drop can only move the item
	/// within the bound collection.
	/// </summary>
	public class ListViewDragDropManager<ItemType> where ItemType : class
	{
		private readonly ListView   _listView;
		private Point               _dragStart;
		private ItemType            _pressedItem;

		public ListViewDragDropManager(ListView listView)
		{
			_listView = listView;
			_listView.AllowDrop = true;
			_listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
			_listView.PreviewMouseMove += ListView_PreviewMouseMove;
			_listView.Drop += ListView_Drop;
		}

		private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_dragStart = e.GetPosition(_listView);
			_pressedItem = GetItemAt(e.OriginalSource as DependencyObject);
		}

		private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed || _pressedItem == null)
				return;
			Vector moved = e.GetPosition(_listView) - _dragStart;
			if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
			    Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;
			ItemType item = _pressedItem;
			_pressedItem = null;
			DragDrop.DoDragDrop(_listView, new DataObject(typeof(ItemType), item), DragDropEffects.Move);
		}

		private void ListView_Drop(object sender, DragEventArgs e)
		{
			ObservableCollection<ItemType> items = _listView.ItemsSource as ObservableCollection<ItemType>;
			ItemType item = e.Data.GetData(typeof(ItemType)) as ItemType;
			if (items == null || item == null)
				return;
			ItemType target = GetItemAt(e.OriginalSource as DependencyObject);
			int oldIndex = items.IndexOf(item);
			int newIndex = target != null ? items.IndexOf(target) : items.Count - 1;
			if (oldIndex != -1 && newIndex != -1 && oldIndex != newIndex)
				items.Move(oldIndex, newIndex);
		}

		private ItemType GetItemAt(DependencyObject element)
		{
			ListViewItem container = element != null ? ItemsControl.ContainerFromElement(_listView, element) as ListViewItem : null;
			return container != null ? _listView.ItemContainerGenerator.ItemFromContainer(container) as ItemType : null;
		}
	}
}
