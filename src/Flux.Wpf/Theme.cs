using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Flux
{
    /// <summary>The program's look: fonts and the colours of screens, dialogs, choosers and drawings</summary>
    public static class Theme
    {
        /// <summary>The font kinds (each a size and weight of the standard font)</summary>
        public enum EFont { Normal, Base, UI, Dialog, Tree, IBody, Parmtr, Updater, Bold, DialogCaption, Title, Large, Small, Tooltip, Tiny }

        public const string StdFont = "Segoe UI";
        public const string StdFontWeight = "Normal";
        public const double StdFontSize = 12;
        public const double SmallFontSize = 11;

        /// <summary>The size of a font kind</summary>
        public static double Size(EFont f) => f switch
        {
            EFont.Tiny => 9,
            EFont.Small or EFont.Tooltip => SmallFontSize,
            EFont.DialogCaption => 14,
            EFont.Large => 15,
            EFont.Title => 18,
            _ => StdFontSize,
        };

        /// <summary>The weight of a font kind</summary>
        public static FontWeight Weight(EFont f) => f switch
        {
            EFont.Bold or EFont.Title => FontWeights.Bold,
            EFont.DialogCaption => FontWeights.SemiBold,
            _ => FontWeights.Normal,
        };

        public static readonly Color32 ScreenBgrd = new(240, 240, 246);
        public static readonly Color32 TabBgrd = new(232, 232, 238);
        public static readonly Color32 MsgBoxBgrd = new(250, 250, 252);
        public static readonly Color32 MsgBoxTextColor = new(51, 51, 55);
        public static readonly Color32 MsgBoxHighlightTextColor = new(0, 90, 200);
        public static readonly Color32 ChooserBgrd = new(45, 45, 52);
        public static readonly Color32 ChooserText = new(235, 235, 242);
        public static readonly Color32 ChooserSelection = new(0, 110, 210);
        public static readonly Color32 ChooserScrollBar = new(96, 96, 103);
        public static readonly Color32 DrawingFill = new(200, 206, 255);
        public static readonly Color32 ThumbnailBgrd = new(255, 255, 255);
        /// <summary>The glow behind a hovered or pressed icon</summary>
        public static readonly Color32 IconGlowColor = new(255, 200, 64);
        public const double IconGlowRadius = 8;

        /// <summary>The i-th of a cycle of bright colours that tell drawings apart</summary>
        public static Color32 GetABrightColor(int i) => sBright[((i % sBright.Length) + sBright.Length) % sBright.Length];
        static readonly Color32[] sBright =
            [new(255, 224, 128), new(160, 224, 255), new(176, 255, 176), new(255, 176, 208), new(208, 192, 255), new(255, 208, 160)];

        /// <summary>Gives the element (a control, text block or window) the standard font in the size and weight of the kind</summary>
        public static T SetFont<T>(this T elem, EFont font = EFont.Normal) where T : DependencyObject
        {
            elem.SetValue(TextElement.FontFamilyProperty, new FontFamily(StdFont));
            elem.SetValue(TextElement.FontSizeProperty, Size(font));
            elem.SetValue(TextElement.FontWeightProperty, Weight(font));
            return elem;
        }
    }
}
