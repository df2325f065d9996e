using System.Windows;
using System.Windows.Media;

namespace ModuleConfigurator.Common.Styles
{
    /// <summary>
    /// Fills of the round indicator lamps: a radial brush of the named colour, lighter towards
    /// the upper left. Each call makes a new brush, owned by the calling thread.
    /// </summary>
    public static class IndicatorBrushes
    {
        public static Brush GetGrayRadialBrush() => GetRadialBrush(Colors.Gray);

        public static Brush GetRedRadialBrush() => GetRadialBrush(Colors.Red);

        public static Brush GetGreenRadialBrush() => GetRadialBrush(Colors.LimeGreen);

        public static Brush GetOrangeRadialBrush() => GetRadialBrush(Colors.Orange);

        public static Brush GetGhostWhiteRadialBrush() => GetRadialBrush(Colors.GhostWhite);

        private static Brush GetRadialBrush(Color color)
        {
            return new RadialGradientBrush(Colors.White, color) { GradientOrigin = new Point(0.3, 0.3) };
        }
    }
}
