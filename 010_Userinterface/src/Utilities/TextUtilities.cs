/*
 * Turns numbers and durations into display strings: abbreviated numbers with K, M or B suffixes,
 * compact two-unit durations with localized unit labels, colon-separated machine timers, dates,
 * percentages and tag-free text. The FormatTime overloads all lead to the version that takes a
 * label array. That version splits a duration into day, hour, minute and second slots and prints
 * the first non-zero slot plus the next one. Unit labels come from localization keys that are
 * looked up on each call.
 */
using System;
using Game;
using Game.Components.PlayerProfile;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Managers;

namespace UserInterface.Utilities
{
    public class TextUtilities
    {
        /// <summary>
        /// A number with more integer digits than maxDigits is scaled and given a suffix. For
        /// example, 12345 has 5 digits, is divided by 1000 and prints as "12.3K", and 1234567
        /// prints as "1.2M". The recursive call passes maxDigits 0, so scaling happens only once.
        /// </summary>
        public static string FormatNumber(double number, int maxDigits = 4, int maxDecimals = 2, int childMaxDecimals = 1)
        {
            if (maxDigits > 0)
            {
                // Counts integer digits with Log10: 999 gives 3 and 1000 gives 4.
                var digits = (int)Math.Log10(number) + 1;
                if (digits > maxDigits)
                {
                    if (digits > 8)
                        return FormatNumber(number / 1000000000.0, 0, childMaxDecimals, 1) + "B";
                    else if (digits > 6)
                        return FormatNumber(number / 1000000.0, 0, childMaxDecimals, 1) + "M";
                    else
                        return FormatNumber(number / 1000.0, 0, childMaxDecimals, 1) + "K";
                }
            }

            var decStr = maxDecimals > 0 ? "." : "";
            for (int i = 0; i < maxDecimals; i++)
                decStr += "#";

            // Builds a pattern such as "#,0.##": culture group separators, at least one integer
            // digit, and up to maxDecimals decimals with trailing zeros dropped, so 1000.5 prints
            // as "1,000.5" in an English culture.
            var outStr = string.Format("{0:#,0" + decStr + "}", number);

            return outStr;
        }

        /// <summary>
        /// Shows the two largest leading units, padded to two digits after the first, and drops the
        /// second when it is zero. So 2 days 0 hours shows only days even if minutes remain, while
        /// 3 hours 5 minutes shows hours and minutes.
        /// </summary>
        public static string LocalizedFormatTime(TimeSpan time)
        {

            string day = "menu.common_time_label_day_abbr".LocString(false).ToLocalUpper();
            string hour = "menu.common_time_label_hour_abbr".LocString(false).ToLocalUpper();
            string min = "menu.common_time_label_minute_abbr".LocString(false).ToLocalUpper();
            string sec = "menu.common_time_label_second_abbr".LocString(false).ToLocalUpper();

            string outStr = "{0:D1}" + day + " {1:D2}" + hour + " {2:D2}" + min + " {3:D2}" + sec;

            if (time.Days > 0)
            {
                if (time.Hours > 0)
                {
                    outStr = "{0:D1}" + day + " {1:D2}" + hour;
                }
                else
                {
                    outStr = "{0:D1}" + day;
                }
            }
            else if (time.Hours > 0)
            {
                if (time.Minutes > 0)
                {
                    outStr = "{1:D2}" + hour + " {2:D2}" + min;
                }
                else
                {
                    outStr = "{1:D2}" + hour;
                }
            }
            else if (time.Minutes > 0)
            {
                outStr = "{2:D2}" + min + " {3:D2}" + sec;
            }
            else
            {
                outStr = "{3:D2}" + sec;
            }

            // All four values are always passed; each format string just leaves out the
            // placeholders it does not show.
            return string.Format(outStr, time.Days, time.Hours, time.Minutes, time.Seconds);
        }

        public static string FormatPercentage(float percentage)
        {
            return Game.MoreLocalization.FormatPercentage(LocalizationManager.LocalizationComponent, percentage);
        }

        public static string FormatTime(double time, bool roundToNextSecond = true)
        {
            // The number is read as milliseconds.
            return TextUtilities.FormatTime(Ixtarex.Engine.Time.FromMilliseconds((float)time), roundToNextSecond);
        }

        public static string FormatTime(System.DateTime time)
        {
            // Only the DateTime's Millisecond component, 0 to 999, is passed on.
            return TextUtilities.FormatTime(Ixtarex.Engine.Time.FromMilliseconds((float)time.Millisecond), true);
        }

        public static string FormatTime(System.TimeSpan time)
        {
            return TextUtilities.FormatTime(Ixtarex.Engine.Time.FromMilliseconds((float)time.TotalMilliseconds), true);
        }

        public static string FormatTime(Ixtarex.Engine.Time time, bool roundToNextSecond = true)
        {
            return FormatTime(time, new string[]
            {
                // 5D 16H // 13M 42S // 42S
                "menu.common_time_label_day_abbr".LocString(false).ToLocalUpper(),
                "menu.common_time_label_hour_abbr".LocString(false).ToLocalUpper(),
                "menu.common_time_label_minute_abbr".LocString(false).ToLocalUpper(),
                "menu.common_time_label_second_abbr".LocString(false).ToLocalUpper(),
            }
            , roundToNextSecond);
        }

        public static string FormatChatTime(Ixtarex.Engine.Time time)
        {
            // Only three labels are passed, so seconds never appear: anything under one minute
            // falls through to "0" plus the second label in the core formatter.
            string result = FormatTime(time, new string[]
            {
                "menu.common_time_label_day_abbr".LocString(false).ToLocalUpper(),
                "menu.common_time_label_hour_abbr".LocString(false).ToLocalUpper(),
                "menu.common_time_label_minute_abbr".LocString(false).ToLocalUpper(),
            }
            , true);

            // because time can be negative, do not display negative times and strings that start with "0s"
            if (result.StartsWith("0s") || result.StartsWith("-"))
                return "";
            else
                return result;
        }

        public static string FormatTime(Ixtarex.Engine.Time time, string[] dateFormat, bool roundToNextSecond = true)
        {
            // The sign is saved and only the magnitude is split, so -90 s and 90 s differ only by
            // the "-" prefix added later.
            bool negative = time < Ixtarex.Engine.Time.Zero;
            time = Ixtarex.Engine.Time.FromMilliseconds(GameMath.Abs(time.Milliseconds));

            Ixtarex.Engine.Time t = time;
            // Adding 500 ms rounds to the nearest second before splitting: 1499 ms shows as 1
            // second and 1500 ms as 2.
            if(roundToNextSecond)
                t = Ixtarex.Engine.Time.FromMilliseconds(time.Milliseconds + 500);

            float[] arr =
            {
                GameMath.FloorInt(t.Days),
                0, 0, 0
            };

            // Each slot subtracts the larger units already taken, so it holds only the remainder:
            // 1 day 2 h 3 min 4 s gives slots 1, 2, 3 and 4.
            arr[0 + 1] = GameMath.FloorInt((float)(t.Hours - arr[0] * 24));
            arr[1 + 1] = GameMath.FloorInt((float)(t.Minutes - (arr[0] * 24 + arr[1]) * 60));

            // Without rounding, the seconds slot keeps its fraction, which the one-decimal branch
            // below can print.
            if(roundToNextSecond)
                arr[2 + 1] = GameMath.FloorInt((float)t.Seconds - 60.0f * ((arr[0] * 24 + arr[1]) * 60 + arr[2]));    //round seconds
            else
                arr[2 + 1] = (float)(t.Seconds - 60.0f * ((arr[0] * 24 + arr[1]) * 60 + arr[2]));

            int breakIndex = -1;
            string prefix = "";

            // breakIndex is the first non-zero slot; if none exists the result is "0" plus the
            // second label, with no minus sign.
            for (int i = 0; i < 4; i++)
            {
                if (arr[i] > 0)
                {
                    breakIndex = i;

                    if (negative)
                        prefix = "-";

                    break;
                }
            }

            string res = "";
            // A first slot beyond the supplied labels also falls through to the "0" branch.
            if (breakIndex != -1 && breakIndex < dateFormat.Length)
            {
                // Prints a whole number unless rounding is off, the slot is seconds and the value
                // is from 0.1 up to 1; that case prints one decimal, so 400 ms gives "0.4" plus
                // the second label.
                if (!(!roundToNextSecond && breakIndex == 3 && arr[breakIndex] < 1.0f) || arr[breakIndex] < 0.1f)
                {
                    res += ((int)arr[breakIndex]).ToString() + dateFormat[breakIndex];
                }
                else
                {
                    res += arr[breakIndex].ToString("0.0") + dateFormat[breakIndex];
                }

                if ((breakIndex + 1) < dateFormat.Length)
                {
                    // The second unit is added only when its whole part is non-zero, so 5 days 0
                    // hours prints just the days.
                    if ((int)arr[breakIndex + 1] > 0)
                    {
                        if (!(!roundToNextSecond && breakIndex + 1 == 3 && arr[breakIndex + 1] < 1.0f) || arr[breakIndex + 1] < 0.1f)
                        {
                            res += " " + ((int)arr[breakIndex + 1]).ToString() + dateFormat[breakIndex + 1];
                        }
                        else
                        {
                            res += " " + arr[breakIndex + 1].ToString("0.0") + dateFormat[breakIndex + 1];
                        }
                    }
                }
            }
            else
            {
                res = "0" + "menu.common_time_label_second_abbr".LocString(false).ToLocalUpper();
            }

            return prefix + res;
        }

        public enum TimeType
        {
            Days,
            Hours,
            Minutes,
            Seconds,
            Milliseconds
        }

        /// <summary>
        /// Pads each unit to two digits and joins three consecutive units with colons, starting at
        /// firstTimeTypeToShow. When days are zero, the Days start moves to hours, so 3723 s gives
        /// "01:02:03", or "01HH:02mm:03ss" with showTimeType. Starting at Seconds shows only
        /// seconds and milliseconds, because the end index is clamped to 4.
        /// </summary>
        public static string GetMachineTimer(Ixtarex.Engine.Time time, TimeType firstTimeTypeToShow = TimeType.Days, bool showTimeType = false)
        {
            // The sign is dropped, so negative input formats like its magnitude.
            time = Ixtarex.Engine.Time.FromMilliseconds(GameMath.Abs(time.Milliseconds));
            Ixtarex.Engine.Time t = time;

            float[] arr =
            {
                 GameMath.FloorInt(t.Days),
                 0, 0, 0, 0,
            };

            arr[0 + 1] = GameMath.FloorInt((float)(t.Hours - arr[0] * 24));
            arr[1 + 1] = GameMath.FloorInt((float)(t.Minutes - (arr[0] * 24 + arr[1]) * 60));
            arr[2 + 1] = GameMath.FloorInt((float)(t.Seconds - 60.0f * ((arr[0] * 24 + arr[1]) * 60 + arr[2])));
            // The milliseconds slot is what is left after removing whole days, hours, minutes and
            // seconds.
            arr[3 + 1] = GameMath.FloorInt((float)(t.Milliseconds - 1000.0f * ((arr[0] * 24 + arr[1]) * 60 * 60 + arr[2] * 60 + arr[3])));

            if (arr[0] <= 0 && firstTimeTypeToShow == TimeType.Days)
            {
                firstTimeTypeToShow = TimeType.Hours;
            }

            string stringTime = "";

            int minimumIndex = (int)firstTimeTypeToShow;
            int maximumIndex = GameMath.Clamp(minimumIndex + 2, 0, 4);

            for (int i = 0; i <= maximumIndex; i++)
            {
                bool zeroAdded = false;
                if (i >= minimumIndex)
                {
                    // A single-digit value gets one leading zero, so 7 becomes "07"; longer values
                    // are printed in full.
                    if (System.Math.Round(arr[i]).ToString().Length == 1)
                    {
                        stringTime += "0";
                        zeroAdded = true;
                    }

                    // Milliseconds are padded on the left to three digits, e.g. 5 becomes "0" +
                    // "0" + "5" and 50 becomes "0" + "50".
                    if (i == 4)
                    {
                        if (System.Math.Round(arr[i]).ToString().Length == 1)
                        {
                            if (!zeroAdded)
                            {
                                stringTime += "0";
                            }

                            stringTime += "0";
                        }
                        else if (System.Math.Round(arr[i]).ToString().Length == 2)
                        {
                            stringTime += "0";
                        }
                    }

                    stringTime += System.Math.Round(arr[i]).ToString();

                    if (showTimeType)
                    {
                        switch (i)
                        {
                            case 0:
                                stringTime += "DD";
                                break;
                            case 1:
                                stringTime += "HH";
                                break;
                            case 2:
                                stringTime += "mm";
                                break;
                            case 3:
                                stringTime += "ss";
                                break;
                            case 4:
                                stringTime += "ms";
                                break;
                        }
                    }

                    // No colon follows the last unit shown.
                    stringTime += i != maximumIndex ? ":" : "";
                }
            }
            return stringTime;
        }

        public static string FormatDate(System.DateTime time)
        {
            // Uses the current culture's short date pattern.
            return time.ToShortDateString();
        }

        public static string GetLocalizedString(string stringlabel)
        {
            // When no localization component is set, a fixed error text is returned instead of a
            // lookup.
            if (LocalizationManager.LocalizationComponent != null)
            {
                return LocalizationManager.LocalizationComponent.FormatString(new LocId(stringlabel));
            }
            else
            {
                return "ERROR Loc Cmpt Not Found";
            }
        }

        public static string StripHTML(string text)
        {
            // Removes each "<...>" span with a lazy match, so "a<b>x</b>" becomes "ax"; a tag that
            // spans a line break stays, because "." does not match newlines.
            return System.Text.RegularExpressions.Regex.Replace(text, "<.*?>", string.Empty);
        }
    }
}
