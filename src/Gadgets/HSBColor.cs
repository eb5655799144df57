/*
 * Holds a color as hue, saturation, brightness and alpha, each normally from 0 to 1, with hue
 * stored as a fraction of a full turn (0.5 means 180°). FromColor converts a Unity Color into
 * these components, and ToColor converts back, clamping each RGB channel to 0..1; the Color
 * constructor and the instance ToColor delegate to them. Lerp blends two values the short way
 * around the hue circle. When one end is black or gray, Lerp borrows hue and saturation from the
 * other end.
 */
using System;
using UnityEngine;


namespace Gadgets
{
    /// <summary>
    /// HSB 色码
    /// </summary>
    [Serializable]
    public struct HSBColor
    {
        public float h;
        public float s;
        public float b;
        public float a;

        public HSBColor(float h, float s, float b, float a)
        {
            this.h = h;
            this.s = s;
            this.b = b;
            this.a = a;
        }

        public HSBColor(float h, float s, float b)
        {
            this.h = h;
            this.s = s;
            this.b = b;
            // The three-value constructor makes the color fully opaque.
            this.a = 1f;
        }

        public HSBColor(Color color)
        {
            // Converts through FromColor and copies its four fields, so the source alpha is kept.
            HSBColor temp = FromColor(color);
            
            h = temp.h;
            s = temp.s;
            b = temp.b;
            a = temp.a;
        }

        /// <summary>
        /// 转为HSB码值
        /// 黑: r,g,b均为0
        /// 白: r,g,b均为1
        /// 红色: r为1, 其余为0
        /// 绿色: g为1, 其余为0
        /// 蓝色: b为1, 其余为0
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static HSBColor FromColor(Color color)
        {
            // color: 需要转换成hsb的颜色.
            // outputResult: 输出.
            HSBColor outputResult = new HSBColor(0f, 0f, 0f, color.a);

            // rgb 赋值
            float r = color.r;
            float g = color.g;
            float b = color.b;

            // 最大值, 最小值
            float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            // 如果全黑, 就停止了. 跳过后续环节. 因为没有色.
            if (max <= 0)
            {
                // Black returns early with hue, saturation and brightness all 0, which also keeps
                // the saturation step from dividing by a zero max.
                return outputResult;
            }

            float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
            float dif = max - min;

            // Worked example for orange (1, 0.5, 0): max is 1, min is 0 and dif is 1. Red is the
            // maximum and g ≥ b, so h = (0.5 − 0) / 1 × 60 = 30°, stored as 30 / 360 ≈ 0.083, with
            // s = 1 and b = 1.
            if (max > min)
            {
                if (g == max)
                {
                    outputResult.h = (b - r) / dif * 60f + 120f;
                }
                else if (b == max)
                {
                    outputResult.h = (r - g) / dif * 60f + 240f;
                }
                else if (b > g)
                {
                    // Red is the maximum and blue exceeds green, so the raw angle is negative, and
                    // adding 360 moves it into 300..360.
                    outputResult.h = (g - b) / dif * 60f + 360f;
                }
                else
                {
                    outputResult.h = (g - b) / dif * 60f;
                }

                if (outputResult.h < 0)
                {
                    outputResult.h = outputResult.h + 360f;
                }

            }
            else
            {
                // Grays, where max equals min, have no hue; 0 is used, and saturation also comes
                // out as 0.
                outputResult.h = 0;
            }

            // 饱和度也需要最低和最高点作为两个端点
            outputResult.h *= 1.0f / 360f; // 1.0 = 360°
            // Saturation is the spread relative to the brightest channel; max is positive here
            // because black returned earlier.
            outputResult.s = (dif / max) * 1f;
            outputResult.b = max;

            return outputResult;
        }

        public static Color ToColor(HSBColor hsbColor)
        {
            float r = hsbColor.b;
            float g = hsbColor.b;
            float b = hsbColor.b;
            // Zero saturation leaves all three channels at the brightness, which gives a gray.
            if (hsbColor.s != 0)
            {

                // min holds the brightest channel's value (the brightness), and midPointByMaxMin
                // holds the lowest channel's value, brightness × (1 − s). In each 60° sector, one
                // channel sits at each of these values and the third ramps between them.
                float min = hsbColor.b;
                float dif = hsbColor.b * hsbColor.s;
                float midPointByMaxMin = hsbColor.b - dif;

                // h is color popsition in full color transition sequence
                float h = Mathf.Repeat(hsbColor.h, 1f) * 360f;
                if (h < 60f)
                {
                    // Tracing orange back (h = 30°, s = 1, b = 1): dif is 1 and the low value is
                    // 0, so r = 1, g = 30 × 1 / 60 + 0 = 0.5 and b = 0. This is the color
                    // FromColor started from.
                    r = min;
                    g = h * dif / 60f + midPointByMaxMin;
                    b = midPointByMaxMin;
                }
                else if (h < 120f)
                {
                    r = -(h - 120f) * dif / 60f + midPointByMaxMin;
                    g = min;
                    b = midPointByMaxMin;
                }
                else if (h < 180f)
                {
                    r = midPointByMaxMin;
                    g = min;
                    b = (h - 120f) * dif / 60f + midPointByMaxMin;
                }
                else if (h < 240f)
                {
                    r = midPointByMaxMin;
                    g = -(h - 240f) * dif / 60f + midPointByMaxMin;
                    b = min;
                }
                else if (h < 300f)
                {
                    r = (h - 240f) * dif / 60f + midPointByMaxMin;
                    g = midPointByMaxMin;
                    b = min;
                }
                else if (h <= 360f)
                {
                    r = min;
                    g = midPointByMaxMin;
                    b = -(h - 360f) * dif / 60 + midPointByMaxMin;
                }
                else
                {
                    r = 0;
                    g = 0;
                    b = 0;
                }
            }

            // Clamp01 keeps the channels valid when brightness or saturation lie outside 0..1;
            // alpha passes through unclamped.
            return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(b), hsbColor.a);
        }

        public Color ToColor()
        {
            return ToColor(this);
        }

        /// <summary>
        /// 转化为 3 floats 的元素串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "H:" + h + " S:" + s + " B:" + b;
        }

        /// <summary>
        /// Brightness and alpha are always interpolated linearly; only hue and saturation have
        /// special cases.
        /// </summary>
        public static HSBColor Lerp(HSBColor a, HSBColor b, float t)
        {
            float h, s;

            // check special case were color is black
            if (a.b == 0)
            {
                // When a is black, its hue and saturation carry no meaning, so b's are used for
                // the whole blend and a fade to or from black keeps one tint; the next branch does
                // the same the other way round.
                h = b.h;
                s = b.s;
            }
            else if (b.b == 0)
            {
                h = a.h;
                s = a.s;
            }
            else
            {
                // h
                // if colors are the same do not interpolate, keep current tint value
                if (a.s == 0)
                {
                    // An unsaturated end has no meaningful hue either, so the saturated end's hue
                    // is kept while saturation still blends.
                    h = b.h;
                }
                else if (b.s == 0)
                {
                    h = a.h;
                }
                else
                {
                    // LerpAngle takes the shorter arc. With a at 350°, b at 10° and t = 0.5, it
                    // gives 360°. The loops leave this unchanged, so it is stored as 1.0, which
                    // equals 0 after ToColor's wrap.
                    float angle = Mathf.LerpAngle(a.h * 360f, b.h * 360f, t);
                    while (angle < 0f)
                        angle += 360f;
                    while (angle > 360f)
                        angle -= 360f;
                    h = angle / 360f;
                }
                s = Mathf.Lerp(a.s, b.s, t);
            }

            return new HSBColor(
                h,
                s,
                Mathf.Lerp(a.b, b.b, t),
                Mathf.Lerp(a.a, b.a, t));
        }
    }
}
