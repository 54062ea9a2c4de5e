/*
 * Animates a horizontal row of 16 accent-coloured bars with a 100 ms DispatcherTimer. Setting Mode
 * starts the timer, and each tick either gives every bar a new random height or lowers every bar
 * toward its rest height. The timer stops itself only when the mode is STOPPING and every bar is
 * at rest, so the last Mode set decides whether the bars keep jumping or settle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace MusicGameTest
{
    public enum VisualizerMode
    {
        ACTIVE,
        STOPPING
    }

    /// <summary>
    /// A row of spectrum bars. While ACTIVE they jump to new heights; while STOPPING they sink to rest, and then the
    /// timer stops.
    /// </summary>
    public class SpectrumVisualizer : StackPanel
    {
        int barCount = 16;
        double restHeight = 4;
        double maxHeight = 80;
        double sinkStep = 10;
        Random r = new Random();
        DispatcherTimer timer;
        VisualizerMode mode = VisualizerMode.STOPPING;

        public SpectrumVisualizer()
        {
            Orientation = Orientation.Horizontal;
            for (int i = 0; i < barCount; i++)
            {
                Children.Add(new Rectangle()
                {
                    Width = 24,
                    Height = restHeight,
                    Margin = new Thickness(2, 0, 2, 0),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Fill = (Brush)Application.Current.Resources["PhoneAccentBrush"]
                });
            }

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += new EventHandler(timer_Tick);
        }

        public VisualizerMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                // Both modes start the timer, so setting STOPPING lets raised bars sink step by
                // step before the tick stops the timer.
                timer.Start();
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            bool atRest = true;
            foreach (Rectangle bar in Children)
            {
                if (mode == VisualizerMode.ACTIVE)
                {
                    // Heights span restHeight to maxHeight: a draw of 0.5 gives 4 + 0.5 × 76 = 42.
                    bar.Height = restHeight + r.NextDouble() * (maxHeight - restHeight);
                }
                else
                {
                    // Math.Max clamps at restHeight so the atRest test can match exactly: a bar at
                    // 42 goes 32, 22, 12, then 4 on the fourth tick.
                    bar.Height = Math.Max(restHeight, bar.Height - sinkStep);
                }
                atRest &= bar.Height == restHeight;
            }
            if (mode == VisualizerMode.STOPPING && atRest)
            {
                timer.Stop();
            }
        }
    }
}
