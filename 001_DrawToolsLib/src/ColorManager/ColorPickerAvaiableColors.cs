/*
 * Keeps one shared static list of ColorItem entries that a color picker can offer as its available
 * colors. Each Set method first calls Initialize, which replaces the list with a new empty
 * ObservableCollection, and then fills it with one of four choices: black and white, eight named
 * colors, a given ColorItem list, or a given Color list labelled by hex value. Each call creates a
 * new collection object, so anyone holding the earlier CustomColors reference does not see later
 * sets and must read the property again. CustomColors is null until some Set method has run.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using TELREVIO.Core;

namespace DrawToolsLib.ColorManager
{
    public static class ColorPickerAvaiableColors
    {
        private static ObservableCollection<ColorItem> customColors;
        /// <summary>
        /// Gets only the custom Available Colors, see more in SetAvailableColors(...) methods
        /// </summary>
        public static ObservableCollection<ColorItem> CustomColors
        {
            get { return customColors; }
        }

        /// <summary>
        /// Replaces the collection instead of clearing it, so every Set call starts from an empty
        /// list and never adds to the colors of an earlier call.
        /// </summary>
        private static void Initialize()
        {
            customColors = new ObservableCollection<ColorItem>();
        }

        public static void SetBlackAndWhite(bool includeTransparent = false)
        {
            Initialize();

            // Transparent is added before the others, so when it is requested it is always the
            // first entry.
            if (includeTransparent)
            {
                customColors.Add(new ColorItem(Colors.Transparent, Strings.colorTransparent));
            }

            customColors.Add(new ColorItem(Colors.Black, Strings.colorBlack));
            customColors.Add(new ColorItem(Colors.White, Strings.colorWhite));
        }
        public static void SetEightColors(bool includeTransparent = false)
        {
            Initialize();

            if (includeTransparent)
            {
                customColors.Add(new ColorItem(Colors.Transparent, Strings.colorTransparent));
            }

            customColors.Add(new ColorItem(Colors.Black, Strings.colorBlack));
            customColors.Add(new ColorItem(Colors.White, Strings.colorWhite));
            customColors.Add(new ColorItem(Colors.Blue, Strings.colorBlue));
            customColors.Add(new ColorItem(Colors.Red, Strings.colorRed));
            customColors.Add(new ColorItem(Colors.Magenta, Strings.colorMagenta));
            customColors.Add(new ColorItem(Colors.Green, Strings.colorGreen));
            customColors.Add(new ColorItem(Colors.Aqua, Strings.colorAqua));
            customColors.Add(new ColorItem(Colors.Yellow, Strings.colorYellow));
           
        }
        public static void SetColors(IList<ColorItem> colors)
        {
            Initialize();

            // The empty collection from Initialize is dropped here. The new one copies the given
            // items, so later changes to the caller's list are not reflected.
            customColors = new ObservableCollection<ColorItem>(colors);
        }

        public static void SetColors(IList<Color> colors)
        {
            Initialize();

            foreach (Color color in colors)
            {
                // Labels each color by its ARGB hex value with alpha first. For example, opaque
                // red (A=255, R=255, G=0, B=0) becomes "#FFFF0000".
                customColors.Add(new ColorItem(color, string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B)));
            }

        }
    }
}
