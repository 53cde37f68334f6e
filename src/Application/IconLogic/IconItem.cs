/*
 * One icon view: MakeIcon turns the string fields into an optional 50×50 image and an optional
 * centered label. Updatedisplay lays these out in a grid inside Display, with an invisible label
 * stretched over them to catch taps. The outer layout takes the border color and Display takes the
 * background color. A tap either switches the application to SetPage or runs the page action named
 * by SetPageMeta.
 */
using System;
using Xamarin.Forms;

using LandeTec.Ui.Controls;
using LandeTec.Ui.Dynamic;
using System.Runtime.CompilerServices;
using LandeTec.GarneLorMods;

namespace LandeTec.Application.IconLogic
{
	public class IconItem : VC_StackLayout
	{
		private VC_Label OnClickLabel = new VC_Label();
		public int Order { get; set; }
		public string Code { get; set; }
		public string ImageName { get; set; }
		public string Description { get; set; }
		public double FontSize { get; set; }
		public string ImageMeta { get; set; }
		public string DescriptionMeta { get; set; }
		public string SetPage { get; set; }
		public string SetPageMeta { get; set; }
		public string Attributes { get; set; }
		public string TextColor { get; set; }
		public string IconBackgroundColor { get; set; }
		public string IconBorderColor { get; set; }
		public StackLayout Display { get; protected set; } = new StackLayout();
		public VC_Image IconImage { get; protected set; }
		public VC_Label IconDescription { get; protected set; }

		/// <summary>
		/// The three Has checks trim their field, so it must not be null; SetupIcons fills missing
		/// fields with empty strings.
		/// </summary>
		public bool HasAttributes
		{
			get
			{
				return !String.IsNullOrEmpty(Attributes.Trim());
            }
		}

		public bool HasImageMeta
		{
			get
			{
				return !String.IsNullOrEmpty(ImageMeta.Trim());
			}
		}

		public bool HasDescriptionMeta
		{
			get
			{
				return !String.IsNullOrEmpty(DescriptionMeta.Trim());
			}
		}

		/// <summary>
		/// Can run more than once: the image and label are made new each time, and Updatedisplay
		/// clears the old children first. An image is made only when Utilities.HasImage accepts
		/// ImageName, and a label only for a non-empty Description.
		/// </summary>
		public void MakeIcon()
		{

			if (NotNullOrEmpty(IconBackgroundColor))
			{
				Display.BackgroundColor = LayoutFactory.getColor(IconBackgroundColor);
			}
			
			if (NotNullOrEmpty(IconBorderColor))
			{
				BackgroundColor = LayoutFactory.getColor(IconBorderColor);
			}

			if (GarneLorMods.Utilities.HasImage(ImageName))
			{
				IconImage = new VC_Image
				{
					Source = GarneLorMods.Utilities.GetImageSorce(ImageName),
					name = ImageMeta,
					HeightRequest = 50,
					WidthRequest = 50,
				};
			}

			if (NotNullOrEmpty(Description))
			{
				IconDescription = new VC_Label
				{
					Text = Description,
					name = DescriptionMeta,
					TextColor = LayoutFactory.getColor(TextColor)
				};
				IconDescription.FontSize = FontSize;
                IconDescription.HorizontalTextAlignment = TextAlignment.Center;
				IconDescription.VerticalTextAlignment = TextAlignment.Center;
			}

			Updatedisplay();
		}

		private void Updatedisplay()
		{
			Children.Clear();
			Display.Children.Clear();

			Grid subGrid = new Grid();
			// The rows are top padding, image, label and bottom padding. The auto column between
			// two star columns centers the image and label.
			subGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });
			subGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			subGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			subGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });
			subGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			subGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			subGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			if (IconImage != null)
			{
				IconImage.SetValue(Grid.RowProperty, 1);
				IconImage.SetValue(Grid.ColumnProperty, 1);
				subGrid.Children.Add(IconImage);
			}

			if (IconDescription != null)
			{
				IconDescription.SetValue(Grid.RowProperty, 2);
				IconDescription.SetValue(Grid.ColumnProperty, 1);
				subGrid.Children.Add(IconDescription);
			}

			// Covers rows 0–2 and columns 0–1. It is added after the image and label, so it sits
			// above them and receives the taps.
			OnClickLabel.SetValue(Grid.RowProperty, 0);
			OnClickLabel.SetValue(Grid.ColumnProperty, 0);
			OnClickLabel.SetValue(Grid.ColumnSpanProperty, 2);
			OnClickLabel.SetValue(Grid.RowSpanProperty, 3);
			OnClickLabel.VerticalOptions = LayoutOptions.FillAndExpand;
			OnClickLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            var tgr = new TapGestureRecognizer();
            
            // The page is looked up at tap time. SetPage wins when both fields are set, and
            // SetPageMeta acts only when the page logic has that name.
            tgr.Tapped += (s, e) => {
                LandeTec.Ui.Dynamic.Page currentPage = GarnelorXamarinApplication.Instance.getCurrentPage();
				if (NotNullOrEmpty(SetPage))
				{
					currentPage.ContentApplication.setPage(SetPage);
					currentPage.ContentApplication.RefreshPage(true);
				}
				else if (NotNullOrEmpty(SetPageMeta) && currentPage.PageLogic.ContainsKey(SetPageMeta))
				{
					currentPage.action(SetPageMeta);
				}
			};
			// MakeIcon runs more than once on the same label: one tap, one handler.
			OnClickLabel.GestureRecognizers.Clear();
			OnClickLabel.GestureRecognizers.Add(tgr);
			subGrid.Children.Add(OnClickLabel);
			Display.Children.Add(subGrid);
			Children.Add(Display);
		}

		private bool NotNullOrEmpty(string str)
		{
			return !String.IsNullOrEmpty(str);
		}
	}
}
