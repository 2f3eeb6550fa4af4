/*
 * Button subclass whose only addition is an Image dependency property holding an Image control,
 * which is null unless set.
 */
namespace Utils.Controls {
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// ImageButton.xaml 的互動邏輯
	/// </summary>
	public partial class ImageButton: Button {
		public ImageButton() {
			InitializeComponent();
		}

		public static readonly DependencyProperty ImageProperty =
			DependencyProperty.Register(
				"Image", typeof(Image), typeof(ImageButton),
				new PropertyMetadata());
		public Image Image {
			get { return (Image)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}
	}
}
