/*
 * A busy overlay that starts collapsed at run time but stays visible in the designer. Show either
 * plays a spinning storyboard or draws a flat line, and UpdateWaveform redraws that line from
 * 16-bit PCM bytes. Show and Hide queue their work on the Dispatcher, so any thread may call them.
 * Message and UpdateWaveform touch elements directly and need the UI thread. While the overlay is
 * visible, Show only replaces the text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace WaitIndicator
{
    public partial class WaitIndicator : UserControl
    {
        public WaitIndicator()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        // Show indicator using BeginInvoke to ensure it's created on the main
        // Dispatcher's thread.
        public void Show(string Msg = "", bool ShowSpin = true)
        {
            Dispatcher.BeginInvoke(() =>
            {
                this.WaitMessage.Text = Msg;
                if (this.Visibility == Visibility.Collapsed)
                {
                    this.Visibility = Visibility.Visible;

                    if (ShowSpin)
                    {
                        this.Waveform.Visibility = Visibility.Collapsed;
                        this.Wait.Visibility = Visibility.Visible;
                        IndicatorStoryboard.Begin();
                    }
                    else
                    {
                        System.Windows.Media.PointCollection pointColl = new System.Windows.Media.PointCollection();
                        // The idle line sits at one third of the height, inset 31 units from each
                        // side.
                        pointColl.Add(new System.Windows.Point(31, (int)this.Height / 3));
                        pointColl.Add(new System.Windows.Point(this.Width - 31, (int)this.Height / 3));
                        Waveform.Points = pointColl;

                        this.Wait.Visibility = Visibility.Collapsed;
                        this.Waveform.Visibility = Visibility.Visible;
                    }
                }
            });
        }

        // Hide the indicator using BeginInvoke to ensure it's removed on the
        // main Dispatcher's thread.
        public void Hide()
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (this.Visibility == Visibility.Visible)
                {
                    this.Waveform.Visibility = Visibility.Visible;
                    this.Visibility = Visibility.Collapsed;
                    IndicatorStoryboard.Stop();
                }
            });
        }

        // Update the status message.
        public string Message
        {
            set
            {
                WaitMessage.Text = value;
            }	
        }

        // Update the waveform representation from a raw PCM blob
        public void UpdateWaveform(ref byte[] rawData)
        {
            System.Windows.Media.PointCollection pointColl = new System.Windows.Media.PointCollection();
            if (rawData != null)
            {
                // Each 2-byte sample becomes one point, one unit apart, so the trace is centered:
                // 200 bytes give 100 points, and a width of 300 gives left = 100.
                int left = (int)(this.Width - rawData.Length / 2) / 2;
                int baseline = (int)this.Height / 3;
                for (int i = 0; i < rawData.Length; i += 2)
                {
                    int value = BitConverter.ToInt16(rawData, i);
                    if (value != 0)
                    {
                        // ~value | 1 negates the sample, with the low bit forced on, so positive
                        // samples draw upward: 1024 becomes -1025, then -1025/512 = -2. Zero skips
                        // this step and stays on the baseline.
                        value = Convert.ToInt16(~value | 1);
                    }
                    // value/512 scales 16 bits to about ±64 units, and y is clamped to at least
                    // 10.
                    pointColl.Add(new Point(i / 2 + left, Math.Max(10, baseline + value/512)));
                }
            }
            // A null buffer assigns an empty collection, which clears the trace.
            Waveform.Points = pointColl;
        }
    }
}
