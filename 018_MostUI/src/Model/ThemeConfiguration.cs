using System;
using System.Windows.Media;

namespace Most.UI.Model
{
    /// <summary>
    /// The colours of one theme (the Theme.Color.* / Theme.Brush.* resources) and where the theme
    /// debug window was left. Saved as JSON by ThemeConfigurationService.
    /// </summary>
    public class ThemeConfiguration : ICloneable
    {
        public Color AccentPrimary { get; set; }
        public Color AccentSecondary { get; set; }
        public Color AccentPressed { get; set; }
        public Color BackgroundPrimary { get; set; }
        public Color BackgroundSecondary { get; set; }
        public Color BackgroundTertiary { get; set; }
        public Color TextPrimary { get; set; }
        public Color TextSecondary { get; set; }
        public Color BackgroundDark { get; set; }
        public Color StatusWarning { get; set; }
        public Color StatusError { get; set; }
        public Color UpdatedHighlight { get; set; }
        public Color HolidayButton { get; set; }

        // No preset sets the grays, so these are what every theme uses.
        public Color Gray1 { get; set; } = Color.FromRgb(128, 128, 128);
        public Color Gray2 { get; set; } = Color.FromRgb(110, 110, 110);
        public Color Gray3 { get; set; } = Color.FromRgb(58, 58, 63);
        public Color Gray4 { get; set; } = Color.FromRgb(37, 37, 38);

        public double PanelOpacity { get; set; } = 0.95;

        // Zero left/top means "not placed yet": the debug window keeps its own position.
        public double DebugWindowLeft { get; set; }
        public double DebugWindowTop { get; set; }
        public double DebugWindowWidth { get; set; } = 420;
        public double DebugWindowHeight { get; set; } = 800;
        public double DebugWindowOpacity { get; set; } = 1.0;
        public bool DebugWindowIsTopmost { get; set; }

        public object Clone()
        {
            // Every member is a value, so a member-wise copy is a full copy.
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return $"Accent={AccentPrimary}, Background={BackgroundPrimary}, Text={TextPrimary}, PanelOpacity={PanelOpacity}";
        }
    }
}
