// Stands in for MagicGradients' LinearGradient and GradientStop: a CSS-style angle (0 = bottom to
// top, 90 = left to right) and its stops, turned into a Xamarin.Forms LinearGradientBrush.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MagicGradients
{
    [ContentProperty(nameof(Stops))]
    public class LinearGradient
    {
        public double Angle { get; set; }

        public List<GradientStop> Stops { get; } = new List<GradientStop>();

        internal LinearGradientBrush ToBrush()
        {
            var radians = Angle * Math.PI / 180;
            var dx = Math.Sin(radians) / 2;
            var dy = -Math.Cos(radians) / 2;
            var brush = new LinearGradientBrush
            {
                StartPoint = new Point(0.5 - dx, 0.5 - dy),
                EndPoint = new Point(0.5 + dx, 0.5 + dy)
            };
            foreach (var stop in Stops)
            {
                brush.GradientStops.Add(new Xamarin.Forms.GradientStop(stop.Color, stop.Offset));
            }

            return brush;
        }
    }

    public class GradientStop
    {
        public float Offset { get; set; }

        public Color Color { get; set; }
    }
}
