/*
 * Supplies text colors as 0xRRGGBB `uint` constants, factories that each return a new `StyleSheet`
 * mapping style names to `TextFormat`s, and a set of shared glow-filter arrays. Because every
 * factory call builds a fresh sheet, callers may change the returned sheet without affecting
 * others. The filter arrays are public static, non-readonly fields, so reassigning one or altering
 * its elements is seen by every later reader.
 */
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Config
{
    public class TextColors
    {
        /// <summary>
        /// Same names and values as `Constants.MenuColors`, but typed `uint` so they can be passed
        /// as colors without casts.
        /// </summary>
        public const uint BasicBeige = 0xD5CCB2;
        public const uint BasicBlack = 0x3A3532;
        public const uint BasicBlue = 0x8892C8;
        public const uint BasicGreen = 0x00FF00;
        public const uint BasicRed = 0xFF0000;
        public const uint BasicPurple = 0x9698F4;
        public const uint BasicWhite = 0xEAECF6;
        public const uint Silver = 0xC0C0C0;
        public const uint LightGrey = 0xD3D3D3;
        public const uint BasicYellow = 0xFFDD76;
        public const uint TutorialHighligth = 0xFFFEC2;
        public const uint MenuYellow = 0xFBFC84;
        public const uint MenuLightYellow = 0xFFFEC2;
        public const uint MenuCyan = 0x00F8F8;
        public const uint MenuGrey = 0x555555;
        public const uint MenuGreenButtonText = 0x2D3141;
        public const uint MenuDarkGrey = 0x34424E;
        public const uint MenuMediumGrey = 0x7E7E7F;
        public const uint MenuLightGrey = 0xC7C7C7;
        public const uint MenuLightBlue = 0x89E3F3;
        public const uint MenuPowderBlue = 0xB8F1FF;
        public const uint MenuRaceGreen = 0xBBFF02;
        public const uint MenuBluePurple = 0x5665A6;
        public const uint MenuPurple = 0xBA5CFF;
        public const uint MenuLightGreen = 0xCFFEAE;
        public const uint MenuGreen = 0x00FF7E;
        public const uint MenuDarkGreen = 0x006638;
        public const uint MenuTeal = 0x0096B8;
        public const uint MenuRed = 0xFC5775;
        public const uint MenuWhite = 0xD9E9F6;
        public const uint MenuInactiveGrey = 0x4D5154;
        /// <summary>
        /// `MenuNavy` exists only here, not in `Constants.MenuColors`.
        /// </summary>
        public const uint MenuNavy = 0x1C2E66;
        public const uint Black = 0x000000;
        /// <summary>
        /// Aliases are consts built from other consts, so they follow their source value at compile
        /// time; for example, `Gray` equals whatever `MenuGrey` holds.
        /// </summary>
        public const uint Gray = MenuGrey;
        public const uint Green = MenuGreen;
        public const uint Blue = BasicBlue;
        public const uint BlueLight = MenuLightBlue;
        public const uint BlueLight2 = MenuPowderBlue;

        /// <summary>
        /// The three ints set font sizes only. Note the order: the first argument feeds
        /// `mediumBig`, the second `big `, the third `veryBig`, which differs from the order of the
        /// `SetStyle` calls. The red and blue styles are fixed colors.
        /// </summary>
        public static StyleSheet GetInboxStyleSheet(int mediumBig, int bigFontSize, int veryBigFontSize)
        {
            var styleSheet = new StyleSheet ();
            styleSheet.SetStyle("big ", new TextFormat() { FontSize = bigFontSize});
            styleSheet.SetStyle("red ", new TextFormat() { Color=0xEE1111});
            styleSheet.SetStyle("veryBig", new TextFormat() { FontSize = veryBigFontSize});
            styleSheet.SetStyle("mediumBig", new TextFormat() { FontSize = mediumBig});
            styleSheet.SetStyle("blue", new TextFormat() { Color=0x1111EE});
    
    		return styleSheet;
        }
    
        /// <summary>
        /// One style, "time", at size 60 in `RALEWAY_SEMIBOLD`; `(int)60d` is simply 60.
        /// </summary>
        public static StyleSheet GetTimerStyleSheet() {
            var styleSheet = new StyleSheet();
            styleSheet.SetStyle("time", new TextFormat() { FontSize = (int)60d, FontName = Constants.RALEWAY_SEMIBOLD});
            return styleSheet;
        }
    
        /// <summary>
        /// Four color styles, all at size 60, so tagged runs of any color render at the same size.
        /// </summary>
        public static StyleSheet GetRaceTutoSlideStyleSheet() {
            var styleSheet = new StyleSheet();
            styleSheet.SetStyle("red", new TextFormat() { FontSize = (int)60d, Color=     (int)0xF02656});
            styleSheet.SetStyle("green", new TextFormat() { FontSize = (int)60d, Color=     (int)0x3EEC55});
            styleSheet.SetStyle("yellow", new TextFormat() { FontSize = (int)60d, Color=     (int)0xFFB400});
            styleSheet.SetStyle("blue", new TextFormat() { FontSize = (int)60d, Color=     (int)0x84FFFE});
            return styleSheet;
        }
    
        /// <summary>
        /// A single "blue" style whose color is given as a decimal integer rather than hex.
        /// </summary>
        public static StyleSheet GetCurrencyStyleSheet()
        {
            var stylesheet = new StyleSheet();
            stylesheet.SetStyle("blue", new TextFormat() { Color=58623});
            return stylesheet;
        }
    
        public static StyleSheet GetCarBundleStyleSheet()
        {
            var stylesheet = new StyleSheet();
            stylesheet.SetStyle("iap_green", new TextFormat() { Color=0xA5E700});
            return stylesheet;
        }
    
        /// <summary>
        /// Same two style names as `GetRequirementsStyleSheet`; only the `has_requirements` color
        /// differs, while `no_has_requirements` is `MenuRed` in both.
        /// </summary>
        public static StyleSheet GetRequirementsStyleSheetWhiteBg()
        {
            StyleSheet styleSheet = new StyleSheet();
            styleSheet.SetStyle("has_requirements", new TextFormat() { Color=0x06A6F0  });
            styleSheet.SetStyle("no_has_requirements", new TextFormat() { Color=MenuRed  });
            return styleSheet;
        }
        
        public static StyleSheet GetRequirementsStyleSheet()
        {
            var styleSheet = new StyleSheet();
            styleSheet.SetStyle("has_requirements", new TextFormat() { Color=     (int)0xBBFF00  });
            styleSheet.SetStyle("no_has_requirements", new TextFormat() { Color=MenuRed  });
            return styleSheet;
        }
    
        /// <summary>
        /// Font and size are the same in both modes; only the color depends on `isEvent`. For
        /// example, calling with no arguments yields Rajdhani at size 35 with color 0xB9F2FF;
        /// passing `isEvent` true switches only the color, to 0x0F2844.
        /// </summary>
        public static StyleSheet GetBlueprintQuantityStyleSheet(int fontSize = 35, bool isEvent = false)
        {
            var stylesheet = new StyleSheet();
            stylesheet.SetStyle("bigBlue", new TextFormat(){FontName = Constants.RAJDHANI_SEMIBOLD ,FontSize=fontSize, Color= (uint)(isEvent ? 0x0F2844 : 0xB9F2FF)});
            return stylesheet;
        }
    
        public static StyleSheet GetAlertPromptStyleSheet()
        {
            var styleSheet = new StyleSheet();
            styleSheet.SetStyle("red", new TextFormat() { Color=MenuRed  });
            return styleSheet;
        }

        /// <summary>
        /// The caller picks the size of the single "big" style; no color is set.
        /// </summary>
        public static StyleSheet GetIAPBadgeStyleSheet(int fontSize)
        {
            var styleSheet = new StyleSheet();
            styleSheet.SetStyle("big", new TextFormat() { FontSize = fontSize });
            return styleSheet;
        }

        /// <summary>
        /// Each array holds one `GlowFilter`. Colors come either from `Color32.FromARGB` with a
        /// packed value or from the component constructor; with three components the fourth is left
        /// to the constructor's default.
        /// </summary>
        public static Filter[] BasicShadow			= new Filter[] {new GlowFilter(Ixtarex.Engine.Color32.FromARGB(0x66000000),2f,2f,6)};
        public static Filter[] LightBlueShadow		= new Filter[] {new GlowFilter(new Ixtarex.Engine.Color32(0, 0x66, 0xff) ,12f,12f,	2),};
        public static Filter[] LightRedShadow		= new Filter[] {new GlowFilter(new Ixtarex.Engine.Color32(0xDC, 0x50, 0x50, 0xB4) ,12f,12f,	2)};
        public static Filter[] YellowShadow			= new Filter[] {new GlowFilter(Ixtarex.Engine.Color32.FromARGB(0xFFFFF59E),18f,18f,	4)};
        public static Filter[] LightYellowShadow	= new Filter[] {new GlowFilter(Ixtarex.Engine.Color32.FromARGB(0xFFFFF59E),10f,10f,	1)};
        public static Filter[] BlueShadow 			= new Filter[] {new GlowFilter(Ixtarex.Engine.Color32.FromARGB(0x880066FF),18f,18f,	4)};
        public static Filter[] DarkRedShadow 		= new Filter[] {new GlowFilter(Ixtarex.Engine.Color32.FromARGB(0x887E0056),18f,18f,	4)};
        public static Filter[] RedShadow 			= new Filter[] {new GlowFilter(Ixtarex.Engine.Color32.FromARGB(0xFFE90808),10f,10f,	1)};
        public static Filter[] DarkBlueShadow 		= new Filter[] {new GlowFilter(Ixtarex.Engine.Color32.FromARGB(0x33050FDE),4f,4f,	10f)};
        public static Filter[] LightGreenShadow 	= new Filter[] {new GlowFilter(new Ixtarex.Engine.Color32(0x5D, 0xB1, 0x12) ,10f,10f,2f), };
        public static Filter[] GreenShadow 			= new Filter[] {new GlowFilter(new Ixtarex.Engine.Color32(0x5D, 0xB1, 0x12) ,18f,18f,4f), };
        /// <summary>
        /// `BlackShadow` and `BlackShadowRace` differ only in the fourth `Color32` component, 255
        /// versus 61.
        /// </summary>
        public static Filter[] BlackShadow			= new Filter[] {new GlowFilter(new Ixtarex.Engine.Color32(0, 0, 0 ,255) ,2f,2f,255),};
        public static Filter[] BlackShadowRace	    = new Filter[] {new GlowFilter(new Ixtarex.Engine.Color32(0, 0, 0 ,61) ,2f,2f,255),};
        /// <summary>
        /// An empty array, letting callers drop all filters without assigning null.
        /// </summary>
        public static Filter[] None					= new Filter[] {};
    }
}
