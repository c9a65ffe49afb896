/*
 * Provides a button whose normal and pressed images swap storage slots depending on the phone
 * theme. IsDarkTheme is checked again on every property read and write, and the Image and
 * PressedImage accessors use it to route values between the two dependency properties. In the dark
 * theme, each accessor uses its own property. In the light theme, each accessor uses the other
 * one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace VoiceTranslator
{
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageButton), null);
        public static readonly DependencyProperty PressedImageProperty =
            DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(ImageButton), null);

        public ImageButton()
        {
            // Makes the control look up a default style keyed on ImageButton instead of inheriting
            // the Button style.
            base.DefaultStyleKey = typeof(ImageButton);
        }

        private bool IsDarkTheme
        {
            get
            {
                try
                {
                    // A Visible light-theme visibility resource means the light theme, so anything
                    // else counts as dark.
                    return
                        !((System.Windows.Visibility)Application.Current.Resources["PhoneLightThemeVisibility"] ==
                          System.Windows.Visibility.Visible);
                }
                catch
                {
                    // A missing resource key or a value that is not a Visibility falls back to the
                    // dark theme.
                    return true;
                }
            }
        }

        public ImageSource Image
        {
            get
            {
                // In the light theme this reads the PressedImage slot, matching where the
                // light-theme setter stores the value.
                if (!IsDarkTheme)
                    return (ImageSource)base.GetValue(PressedImageProperty);
                else
                    return (ImageSource)base.GetValue(ImageProperty);
            }
            set
            {
                if (IsDarkTheme)
                    base.SetValue(ImageProperty, value);
                else
                    base.SetValue(PressedImageProperty, value);
            }
        }

        public ImageSource PressedImage
        {
            get
            {
                // This mirrors Image, so in the light theme the pressed image lives in
                // ImageProperty.
                if (!IsDarkTheme)
                    return (ImageSource)base.GetValue(ImageProperty);
                else
                    return (ImageSource)base.GetValue(PressedImageProperty);
            }
            set
            {
                if (IsDarkTheme)
                    base.SetValue(PressedImageProperty, value);
                else
                    base.SetValue(ImageProperty, value);
            }
        }
    }
}
