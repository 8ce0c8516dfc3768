/*
 * Gives a button a content template that lays out a 20x20 image, then the button's content, side
 * by side, with the image taken from the Image property of the enclosing SubMenuButton.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace com.dormetro.iw_driver
{
    /// <summary>
    /// A menu button that shows its Image before its content.
    /// </summary>
    public class SubMenuButton : Button
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(SubMenuButton), new UIPropertyMetadata(null));

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }

            set { SetValue(ImageProperty, value); }
        }

        public SubMenuButton()
        {
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            image.SetValue(WidthProperty, 20.0);
            image.SetValue(HeightProperty, 20.0);
            image.SetValue(MarginProperty, new Thickness(0, 0, 6, 0));
            // The binding uses FindAncestor because inside the template the data context is the
            // button's Content, not the button itself; level 1 is the nearest SubMenuButton.
            image.SetBinding(System.Windows.Controls.Image.SourceProperty,
                new Binding("Image") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(SubMenuButton), 1) });

            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            // A path-less Binding takes the whole data context, which here is the button's
            // Content.
            content.SetBinding(ContentPresenter.ContentProperty, new Binding());
            content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(image);
            panel.AppendChild(content);

            // The template is set in the constructor, so every SubMenuButton gets it unless a
            // caller replaces ContentTemplate afterwards.
            ContentTemplate = new DataTemplate { VisualTree = panel };
            HorizontalContentAlignment = HorizontalAlignment.Left;
        }
    }
}
