/*
 * Turns a zoom step and a lighting type into a focus compensation value by straight-line
 * interpolation in fixed tables. ZOOM_STEP_LIST holds 38 zoom steps spaced 0x80 (128) apart, from
 * 0 to 0x1280 (4736), and each light has its own 38-entry table whose entries line up with those
 * steps by index. ZoomAndLightToValue chooses the table, finds the pair of steps around the input,
 * asks ComplementValue for the value between them, and then divides by 100 with rounding. The
 * tables are only read, so one instance can serve any number of lookups.
 */
namespace Angle.Tools
{
    using System;

    internal class DayNightFocusCompensation
    {
        /// <summary>
        /// 補正値デフォルト値
        /// </summary>
        public const int DEFAULT_COMPENSATION_VALUE = 35;

        /// <summary>
        /// ズームステップ値
        /// </summary>
        private readonly uint[] ZOOM_STEP_LIST = 
            {
                    0x00000000, 
                    0x00000080, 
                    0x00000100, 
                    0x00000180, 
                    0x00000200, 
                    0x00000280, 
                    0x00000300, 
                    0x00000380, 
                    0x00000400, 
                    0x00000480, 
                    0x00000500, 
                    0x00000580, 
                    0x00000600, 
                    0x00000680, 
                    0x00000700, 
                    0x00000780, 
                    0x00000800, 
                    0x00000880, 
                    0x00000900, 
                    0x00000980, 
                    0x00000A00, 
                    0x00000A80, 
                    0x00000B00, 
                    0x00000B80, 
                    0x00000C00, 
                    0x00000C80, 
                    0x00000D00, 
                    0x00000D80, 
                    0x00000E00, 
                    0x00000E80, 
                    0x00000F00, 
                    0x00000F80, 
                    0x00001000, 
                    0x00001080, 
                    0x00001100, 
                    0x00001180, 
                    0x00001200,
                    0x00001280
            };

        /// <summary>
        /// 補正値一覧(0 : 蛍光灯, 1 : ハロゲンライト, 2 : 740nm赤外線, 3 : 850nm赤外線, 4 : 940nm赤外線)
        /// </summary>
        private readonly int[] FLUORESCENT_LIST = 
            {
                    3751,  
                    3751,  
                    3731,  
                    3672,  
                    3617,  
                    3563,  
                    3513,  
                    3464,  
                    3417,  
                    3373,  
                    3330,  
                    3289,  
                    3250,  
                    3213,  
                    3178,  
                    3144,  
                    3112,  
                    3081,  
                    3052,  
                    3023,  
                    2996,  
                    2968,  
                    2941,  
                    2914,  
                    2886,  
                    2857,  
                    2827,  
                    2794,  
                    2761,  
                    2725,  
                    2688,  
                    2649,  
                    2609,  
                    2569,  
                    2530,  
                    2496,  
                    2489,  
                    2489
            };

        /// <summary>
        /// ハロゲンライト
        /// </summary>
        private readonly int[] HALOGEN_LIST = 
            {
                    3397,  
                    3397,  
                    3372,  
                    3304,  
                    3245,  
                    3187,  
                    3127,  
                    3063,  
                    2994,  
                    2919,  
                    2839,  
                    2755,  
                    2669,  
                    2582,  
                    2496,  
                    2411,  
                    2330,  
                    2254,  
                    2183,  
                    2117,  
                    2058,  
                    2005,  
                    1959,  
                    1919,  
                    1884,  
                    1855,  
                    1831,  
                    1812,  
                    1797,  
                    1787,  
                    1784,  
                    1788,  
                    1803,  
                    1831,  
                    1879,  
                    1952,  
                    1972,  
                    1972
            };

        /// <summary>
        /// 740nm赤外線
        /// </summary>
        private readonly int[] INFRARED_740_LIST = 
            {
                    2044,  
                    2044,  
                    2034,  
                    2000,  
                    1964,  
                    1926,  
                    1888,  
                    1850,  
                    1812,  
                    1776,  
                    1740,  
                    1706,  
                    1672,  
                    1639,  
                    1606,  
                    1574,  
                    1543,  
                    1512,  
                    1482,  
                    1452,  
                    1423,  
                    1394,  
                    1366,  
                    1337,  
                    1308,  
                    1279,  
                    1248,  
                    1215,  
                    1178,  
                    1136,  
                    1087,  
                    1029,  
                     959,  
                     874,  
                     771,   
                     646,   
                     616,
                     616
            };

        /// <summary>
        /// 850nm赤外線
        /// </summary>
        private readonly int[] INFRARED_850_LIST = 
            {
                    1096,  
                    1096,  
                    1086,  
                    1052,  
                    1014,  
                     975,  
                     935,  
                     895,  
                     856,  
                     818,  
                     781,  
                     744,  
                     708,  
                     673,  
                     639,  
                     604,  
                     571,  
                     537,  
                     504,  
                     471,  
                     438,  
                     406,  
                     373,  
                     340,  
                     306,  
                     270,  
                     231,  
                     189,  
                     141,  
                      85,  
                      18,  
                     -62,  
                    -159,  
                    -278,  
                    -425,  
                    -605,  
                    -649,  
                    -649
            };

        /// <summary>
        /// 940nm赤外線
        /// </summary>
        private readonly int[] INFRARED_940_LIST = 
            {
                     152,  
                     152,  
                     144,  
                     112,  
                      73,  
                      31,  
                     -12,  
                     -56,  
                     -99,  
                    -141,  
                    -182,  
                    -222,  
                    -260,  
                    -297,  
                    -334,  
                    -370,  
                    -406,  
                    -441,  
                    -477,  
                    -513,  
                    -550,  
                    -588,  
                    -626,  
                    -666,  
                    -708,  
                    -752,  
                    -800,  
                    -853,  
                    -912,  
                    -980,  
                   -1059,  
                   -1152,  
                   -1264,  
                   -1398,  
                   -1562,  
                   -1762,  
                   -1811,  
                   -1811
            };

        /// <summary>
        /// DayNightフォーカス補正状態列挙型
        /// </summary>
        public enum DayNightFocusMode : int
        {
            /// <summary>
            /// 補正オフ
            /// </summary>
            NotControl = 0,

            /// <summary>
            /// ワンショットオートフォーカスモード
            /// </summary>
            OneShotAF = 0x10,

            /// <summary>
            /// 映り優先モード
            /// </summary>
            ForLight = 0x20,
        }

        /// <summary>
        /// DayNight対応照明列挙型
        /// </summary>
        public enum DayNightFocusLight : int
        {
            /// <summary>
            /// なし
            /// </summary>
            None = 0,

            /// <summary>
            /// Fluorescent
            /// </summary>
            Fluorescent = 1,

            /// <summary>
            /// Halogen
            /// </summary>
            Halogen = 2,

            /// <summary>
            /// Infrared_740
            /// </summary>
            Infrared_740 = 3,

            /// <summary>
            /// Infrared_850
            /// </summary>
            Infrared_850 = 4,

            /// <summary>
            /// Infrared_940
            /// </summary>
            Infrared_940 = 5,
        }

        /// <summary>
        /// Constructor of DayNightFocusCompensation class.
        /// </summary>
        public DayNightFocusCompensation()
        {
        }

        /// <summary>
        /// ズーム位置と照明から補正値を割り出す
        /// </summary>
        /// <param name="zoomStep">ズームステップ値</param>
        /// <param name="light">DayNight対応照明</param>
        /// <param name="value">補正値</param>
        public bool ZoomAndLightToValue(uint zoomStep, DayNightFocusLight light, ref int value)
        {
            // 適合するテーブル設定
            int[] compensationTable = null;
            // Each named light maps to exactly one table; None and any value not listed, such as a
            // cast (DayNightFocusLight)9, leave compensationTable null.
            switch (light)
            {
                case DayNightFocusLight.Fluorescent:
                    compensationTable = FLUORESCENT_LIST;
                    break;
                case DayNightFocusLight.Halogen:
                    compensationTable = HALOGEN_LIST;
                    break;
                case DayNightFocusLight.Infrared_740:
                    compensationTable = INFRARED_740_LIST;
                    break;
                case DayNightFocusLight.Infrared_850:
                    compensationTable = INFRARED_850_LIST;
                    break;
                case DayNightFocusLight.Infrared_940:
                    compensationTable = INFRARED_940_LIST;
                    break;
            }
            // The switch has no default branch, so this null check is what rejects an unknown
            // light.
            if (null == compensationTable)
            {
                // Returning false leaves value untouched, so callers must check the result before
                // using it.
                return false;
            }

            // 値の存在確認
            if (zoomStep < ZOOM_STEP_LIST[0] || ZOOM_STEP_LIST[ZOOM_STEP_LIST.Length - 1] < zoomStep)
            {
                // A step above 0x1280 (4736), for example 5000, is rejected before the search and
                // also leaves value unchanged.
                return false;
            }

            // 補正値を算出
            int complement = 0;
            // The loop runs index from 0 to 36 and examines the pair (index, index + 1). The last
            // step, 0x1280, is therefore reached through the interpolation branch at index 36,
            // where targetx equals x2 and the result is the table's last entry.
            for (int index = 0; index < ZOOM_STEP_LIST.Length - 1; ++index)
            {
                if (index == (ZOOM_STEP_LIST.Length - 1))
                {
                    return false;
                }

                // An exact step match takes the table entry directly; step 0x100 (256) with
                // Fluorescent gives 3731, which then becomes 37.
                if (ZOOM_STEP_LIST[index] == zoomStep)
                {
                    complement = compensationTable[index];
                    break;
                }

                // A step equal to the upper bound of the pair also lands here; ComplementValue
                // then returns that bound's table entry exactly, because the gap of 128 divides
                // and multiplies back without loss.
                if ((ZOOM_STEP_LIST[index] < zoomStep) && (zoomStep <= ZOOM_STEP_LIST[index + 1]))
                {
                    // Example: step 0x140 (320) with Fluorescent lies between 256 and 384 at index
                    // 2, so ComplementValue(320, 256, 384, 3731, 3672) returns 3701.
                    complement = this.ComplementValue((int)zoomStep, (int)ZOOM_STEP_LIST[index], (int)ZOOM_STEP_LIST[index + 1], compensationTable[index], compensationTable[index + 1]);
                    break;
                }
            }

            // The table units are divided by 100 and rounded half away from zero: 3701 becomes
            // 37.01 and then 37, 3750 would become 38, and -250 would become -3. value is written
            // only here, on success.
            value = (int)Math.Round(((double)complement / 100), MidpointRounding.AwayFromZero);              // 小数点以下四捨五入
            // True tells the caller that value now holds a result from a known light and an
            // in-range step.
            return true;
        }

        /// <summary>
        /// 範囲値から補完値を割り当てる
        /// </summary>
        /// <param name="targetx">ターゲット</param>
        /// <param name="x1">範囲値 x1</param>
        /// <param name="x2">範囲値 x2</param>
        /// <param name="y1">角度 y1</param>
        /// <param name="y2">角度 y2</param>
        private int ComplementValue(int targetx, int x1, int x2, int y1, int y2)
        {
            // Callers always pass two adjacent table steps, so x2 - x1 is 128 and the division
            // below never divides by zero.
            int complement = 0;

            // 傾き
            double a = (double)(y2 - y1) / (double)(x2 - x1);
            // Straight line through (x1, y1) and (x2, y2). For (320, 256, 384, 3731, 3672) the
            // slope is -59/128 = -0.4609375, so 64 × slope + 3731 = 3701.5, and the int cast
            // truncates toward zero to 3701. Negative results truncate toward zero too, so -12.7
            // becomes -12 before the division by 100.
            complement = (int)(((targetx - x1) * a) + y1);

            // The result is still in table units; ZoomAndLightToValue does the scaling and
            // rounding.
            return complement;
        }
    }
}
