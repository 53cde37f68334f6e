/*
 * Lays icons out in a grid of ItemsPerRow equal columns and adds an auto-height row each time a
 * row fills. For example, 6 icons at 4 columns give rows of 4 and 2.
 */
using System.Collections.Generic;
using Xamarin.Forms;

using LandeTec.Ui.Controls;

namespace LandeTec.Application.IconLogic
{
	public class IconPanel : VC_StackLayout
	{
		public int ItemsPerRow { get; set; } = 4;
		/// <summary>
		/// Not used for layout here; IconGroup compares it with config to decide whether to
		/// rebuild.
		/// </summary>
		public int NumberOfRows { get; set; } = 4;
		public bool HasIcons { get { return _iconItemList.Count > 0;  } }
		private List<IconItem> _iconItemList = new List<IconItem>();

		public IconPanel(List<IconItem> temp, int col, int row)
		{
			ItemsPerRow = col;
			NumberOfRows = row;
			UpdateDisplay(temp);
		}

		public void UpdateDisplay()
		{
			UpdateDisplay(_iconItemList);
		}

		/// <summary>
		/// Tallest icon, or -1 with no icons; Xamarin reports a Height of -1 before layout.
		/// </summary>
		public double GetIconHeight
		{
			get
			{
				double height = -1;
				foreach (IconItem _item in _iconItemList)
				{
					if (_item.Height > height)
					{
						height = _item.Height;
					}
				}        
				return height;
			}
		}

		private void UpdateDisplay(List<IconItem> temp)
		{
			// A null or empty list leaves the previous grid and list in place.
			if (temp != null && temp.Count > 0)
			{
				Children.Clear();
				_iconItemList = temp;

				Grid mainGrid = new Grid()
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					ColumnSpacing = 0,
					RowSpacing = 0,
				};

				for (int i = 0; i < ItemsPerRow; i++)
				{
					mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), });
				}

				int row = 0, col = 0;
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				foreach (IconItem _icon in temp)
				{
					if (col >= ItemsPerRow)
					{
						col = 0;
						row++;
						mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					}
					_icon.MakeIcon();
					_icon.SetValue(Grid.RowProperty, row);
					_icon.SetValue(Grid.ColumnProperty, col);
					mainGrid.Children.Add(_icon);
					col++;
				}

				Children.Add(mainGrid);
			}
		}
	}
}
