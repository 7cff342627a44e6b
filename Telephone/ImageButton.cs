/*
 * A WPF button that adds dependency properties for a background image, for showing or hiding its
 * content and image separately, and for aligning that image, so each can be set from styles or
 * bound. The static ChangeImage helper turns a relative path into a BitmapImage that can be
 * assigned to BackImageSource.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Telephone
{
    public class ImageButton : Button
    {
        public ImageButton() { }

        //背景图像依赖属性
        public static readonly DependencyProperty BackImageSourceProperty =
            DependencyProperty.Register("BackImageSource", typeof(ImageSource), typeof(ImageButton));

        //根据相对路径创建图像，失败时返回null
        public static BitmapImage ChangeImage(string imagePath)
        {
            // Starts as null and stays null for a null or empty path, so callers must handle a
            // null result.
            BitmapImage bi = null;
            if (!string.IsNullOrEmpty(imagePath))
            {
                Uri uri = null;
                try
                {
                    // UriKind.Relative makes TryCreate reject strings that parse as absolute URIs,
                    // such as a full file path, so those also return null.
                    if (Uri.TryCreate(imagePath, UriKind.Relative, out uri) && (uri != null))
                    {
                        // The catch below turns any exception from this constructor into a null
                        // result instead of letting it propagate.
                        bi = new BitmapImage(uri);
                    }
                }
                catch
                {
                    bi = null;
                }
            }
            return bi;
        }

        //目标图像资源
        public ImageSource BackImageSource
        {
            // BackImageSource is registered without metadata, so it reads null until something
            // sets it.
            get { return (ImageSource)GetValue(BackImageSourceProperty); }
            set { SetValue(BackImageSourceProperty, value); }
        }

        //返回此元素可绑定的“visible”，visible或collapse
        public static readonly DependencyProperty ContentVisibleProperty =
            DependencyProperty.Register("ContentVisible", typeof(Visibility), typeof(ImageButton),
            new PropertyMetadata(Visibility.Visible));

        //获取或设置用户是否可以看到内容。
        public Visibility ContentVisible
        {
            // Defaults to Visible; Collapsed also gives up the layout space, while Hidden keeps
            // it.
            get { return (Visibility)GetValue(ContentVisibleProperty); }
            set { SetValue(ContentVisibleProperty, value); }
        }

        //返回此元素可绑定的图像“visible”
        public static readonly DependencyProperty ImageVisibleProperty =
            DependencyProperty.Register("ImageVisible", typeof(Visibility), typeof(ImageButton),
            new PropertyMetadata(Visibility.Visible));
        //获取或设置用户是否可以看到图像。
        public Visibility ImageVisible
        {
            // Independent of ContentVisible, so the image can be hidden while the content stays
            // shown.
            get { return (Visibility)GetValue(ImageVisibleProperty); }
            set { SetValue(ImageVisibleProperty, value); }
        }

        //返回图像的水平排列枚举类型
        public static readonly DependencyProperty HorizontalImageAlignmentProperty =
            DependencyProperty.Register("HorizontalImageAlignment", typeof(HorizontalAlignment), typeof(ImageButton),
            new PropertyMetadata(HorizontalAlignment.Stretch));
        //图片水平对齐方式，默认拉伸
        public HorizontalAlignment HorizontalImageAlignment
        {
            // Defaults to Stretch, as registered in the property metadata above.
            get { return (HorizontalAlignment)GetValue(HorizontalImageAlignmentProperty); }
            set { SetValue(HorizontalImageAlignmentProperty, value); }
        }

        //返回图像的垂直排列枚举类型
        public static readonly DependencyProperty VerticalImageAlignmentProperty =
            DependencyProperty.Register("VerticalImageAlignment", typeof(VerticalAlignment), typeof(ImageButton),
            new PropertyMetadata(VerticalAlignment.Stretch));
        //图片垂直对齐方式，默认拉伸
        public VerticalAlignment VerticalImageAlignment
        {
            // Also defaults to Stretch, as registered in the property metadata above.
            get { return (VerticalAlignment)GetValue(VerticalImageAlignmentProperty); }
            set { SetValue(VerticalImageAlignmentProperty, value); }
        }

    }
}
