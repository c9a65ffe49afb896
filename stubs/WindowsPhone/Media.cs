// Stand-in for the Windows Phone runtime: colors, brushes, effects, shapes and storyboards (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public enum TextWrapping
    {
        NoWrap,
        Wrap
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class PointCollection : List<Point>
    {
    }
}

namespace System.Windows.Media.Effects
{
    public class Effect : DependencyObject
    {
    }

    public class DropShadowEffect : Effect
    {
        public Color Color { get; set; }
        public double Opacity { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Rectangle : Shape
    {
    }

    public class Ellipse : Shape
    {
    }

    public class Polyline : Shape
    {
        public PointCollection Points { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        internal string TargetName;
        internal string TargetProperty;

        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    public class EasingDoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }
    }

    // Keyframe animations only "run": they change nothing.
    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public DoubleAnimationUsingKeyFrames()
        {
            KeyFrames = new List<EasingDoubleKeyFrame>();
        }

        public List<EasingDoubleKeyFrame> KeyFrames { get; private set; }
    }

    public class Storyboard : Timeline
    {
        internal Dictionary<string, object> NameScope;

        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public void Begin()
        {
            foreach (Timeline timeline in Children)
            {
                DoubleAnimation animation = timeline as DoubleAnimation;
                object target;
                if (animation == null || !animation.To.HasValue || NameScope == null || !NameScope.TryGetValue(animation.TargetName, out target))
                {
                    continue;
                }
                // "Opacity" or "(UIElement.Opacity)"
                string name = animation.TargetProperty.Trim('(', ')');
                name = name.Substring(name.LastIndexOf('.') + 1);
                // The property jumps straight to To when Begin is called, and BeginTime and
                // Duration are ignored. Silverlight moves the value there over the Duration.
                target.GetType().GetProperty(name).SetValue(target, animation.To.Value);
            }
        }

        /// <summary>
        /// Stop does nothing here, so the values set by Begin stay. Silverlight's Stop returns the
        /// animated properties to the values they had before the storyboard ran.
        /// </summary>
        public void Stop()
        {
        }
    }
}
