/*
 * Builds a 16×16×16 colour-grading lookup texture from per-hue CMYK offsets and global brightness,
 * contrast and saturation, and caches it on the asset. GradingTexture is the entry point: it calls
 * UpdateGradingTexture when no texture exists or when a rolling checksum of every setting differs
 * from the one stored at the last build. CreateGradingTexture walks every grid colour. It applies
 * brightness and contrast in HSB space, adds the offsets of the two neighbouring hues and of the
 * white, neutral and black tones in CMYK space, and then scales saturation in HSB space. The
 * static converters between RGB, HSB and CMYK serve that pipeline.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Seltalia.Client;
using UnityEditor;
using UnityEngine;

public class EvilColorGradingSettings : ScriptableObject
{
    /// <summary>
    /// Grid resolution per channel, so the lookup holds 16³ = 4096 colours.
    /// </summary>
    private const int texsize = 16;

    [Serializable]
    public class CMYK
    {
        /// <summary>
        /// Each component is a signed offset added to a colour's CMYK values; Range only limits the
        /// inspector slider, and the sum is clamped later in cmykToRgb.
        /// </summary>
        [Range(-.3f, .3f)]
        public float c;
        [Range(-.3f, .3f)]
        public float m;
        [Range(-.3f, .3f)]
        public float y;
        [Range(-.3f, .3f)]
        public float k;
    }

    public CMYK red;
    public CMYK yellow;
    public CMYK green;
    public CMYK cyan;
    public CMYK blue;
    public CMYK magenta;
    public CMYK white;
    public CMYK neutral;
    public CMYK black;

    [Range(-1, 1)]
    public double brightness;
    [Range(-1, 1)]
    public double contrast;
    [Range(-1, 1)]
    public double saturation;
    
    /// <summary>
    /// Not serialized, so after a load both fields start at their defaults, and the null texture
    /// makes the first GradingTexture read rebuild it.
    /// </summary>
    [NonSerialized]
    private ulong checksum;

    [NonSerialized]
    private Texture3D lut;
    
    /// <summary>
    /// The nine colour offsets are folded in before the three globals, and each value is mixed in
    /// turn. Changing the order changes the result, but it stays consistent between the build and
    /// the later comparison because both use this method.
    /// </summary>
    private ulong CalculateChecksum()
    {
        ulong result = 0;

        AddChecksum(red, ref result);
        AddChecksum(yellow, ref result);
        AddChecksum(green, ref result);
        AddChecksum(cyan, ref result);
        AddChecksum(blue, ref result);
        AddChecksum(magenta, ref result);
        AddChecksum(white, ref result);
        AddChecksum(neutral, ref result);
        AddChecksum(black, ref result);

        AddChecksum(brightness, ref result);
        AddChecksum(contrast, ref result);
        AddChecksum(saturation, ref result);

        return result;
    }

    /// <summary>
    /// The float components widen to double and go through the same rotate-and-add step as the
    /// globals.
    /// </summary>
    private void AddChecksum(CMYK input, ref ulong checksum)
    {
        AddChecksum(input.c, ref checksum);
        AddChecksum(input.m, ref checksum);
        AddChecksum(input.y, ref checksum);
        AddChecksum(input.k, ref checksum);
    }

    private void AddChecksum(double input, ref ulong checksum)
    {
        // Rotates the running sum right by one bit and then adds the raw IEEE bits of the value,
        // so equal values at different positions contribute differently. For example, a sum of 1
        // rotates to 0x8000000000000000 before the add; the ulong addition wraps on overflow.
        checksum = checksum >> 1 | checksum << (64 - 1);
        checksum = checksum + (ulong)BitConverter.DoubleToInt64Bits(input);
    }

    public Texture3D GradingTexture
    {
        get
        {
            // The Unity bool conversion is false both for null and for a destroyed texture, so
            // either case triggers a rebuild.
            if (!(bool)lut)
            {
                UpdateGradingTexture();
            }
            else
            {
                // Settings edited since the last build change the checksum, so the stale texture
                // is replaced on the next read.
                if(checksum != CalculateChecksum())
                {
                    UpdateGradingTexture();
                }
            }
            return lut;
        }
    }

    public void UpdateGradingTexture()
    {
        // The old texture is destroyed before the reference is overwritten, so it is not left
        // alive alongside the new one.
        if ((bool)lut)
        {
            DestroyImmediate(lut);
        }
        lut = CreateGradingTexture();
        // The checksum is taken after the build so it matches the settings this texture was made
        // from.
        checksum = CalculateChecksum();
        EditorUtility.SetDirty(this);
    }
    
    /// <summary>
    /// Unity calls Reset when the asset is created or reset in the inspector, so every offset is
    /// zeroed and a neutral texture is built straight away.
    /// </summary>
    public void Reset()
    {
        red = new CMYK();
        yellow = new CMYK();
        green = new CMYK();
        cyan = new CMYK();
        blue = new CMYK();
        magenta = new CMYK();
        white = new CMYK();
        neutral = new CMYK();
        black = new CMYK();
        brightness = contrast = saturation = 0;

        UpdateGradingTexture();
    }

    private Texture3D CreateGradingTexture()
    {
        Color[] colors = new Color[texsize * texsize * texsize];

        // k1 is the steepness of the logistic contrast curve, and k2 is that curve's value at -k1.
        // For contrast 0.3, k1 = 1 and k2 = 1/(1+e) ≈ 0.269; at contrast 0, k2 = 0.5.
        double k1 = Math.Abs(contrast * 100 / 30);
        double k2 = 1 / (1 + Math.Pow(Math.E, k1));

        for (int i = 0; i < texsize * texsize * texsize; i++)
        {
            // i enumerates the grid with blue varying fastest, so i = red·256 + green·16 + blue.
            byte blue = (byte)(i % texsize);
            byte green = (byte)(i / texsize % texsize);
            byte red = (byte)(i / texsize / texsize % texsize);

            // Each grid step maps to a 0..1 channel value through a rounded byte: step 5 gives
            // 255·5/15 = 85, which gives 0.333.
            double[] rgb = new double[] { NonGammaDecode((byte)Math.Round(255 * red / ((double)(texsize - 1)))), NonGammaDecode((byte)Math.Round(255 * green / ((double)(texsize - 1)))), NonGammaDecode((byte)Math.Round(255 * blue / ((double)(texsize - 1)))) };

            if (brightness != 0 || contrast != 0)
            {
                double[] hsb = rgbToHsb(rgb[0], rgb[1], rgb[2]);

                // These steps reduce to k3 = 5^brightness: brightness 0 gives an exponent of 1,
                // brightness 1 gives 5, and brightness -1 gives 0.2.
                double k3 = (1 - brightness) * .5;
                double k4 = .5;
                double k5 = .5;
                double k6 = .5;
                k3 = Math.Pow(5, 1 - 2 * k3);

                // The curve is skipped when contrast is close enough to zero that k2 is above
                // 0.499 (|contrast| below about 0.0012), where the logistic is nearly flat and
                // dividing by 1 - 2·k2 would blow up.
                if (k2 <= 0.499)
                {
                    if (contrast > 0)
                    {
                        // Remaps brightness through a logistic curve normalised so 0 stays 0 and 1
                        // stays 1, which steepens mid-tones. At hsb[2] = 1 the logistic term
                        // equals k2, so the result is 1.
                        hsb[2] = 1 - 1 / (1 - 2 * k2) * (1 / (1 + Math.Pow(Math.E, -((1 - hsb[2]) * 2 * k1 - k1))) - k2);
                    }
                    else if (contrast < 0)
                    {
                        // Applies the inverse of the positive curve, which flattens mid-tones;
                        // clamping catches rounding past the ends.
                        hsb[2] = (k1 - Math.Log(1 / (hsb[2] / (1 / (1 - 2 * k2)) + k2) - 1)) / (2 * k1);
                        if (hsb[2] > 1)
                        {
                            hsb[2] = 1;
                        }
                        else if (hsb[2] < 0)
                        {
                            hsb[2] = 0;
                        }
                    }
                }

                // With k4, k5 and k6 all 0.5, the next three lines leave f unchanged, so the new
                // brightness is 1 - (1 - v)^k3. For v = 0.5 and brightness 1: f = 0.5^5 = 0.03125,
                // giving 0.969.
                double f = Math.Pow(1 - hsb[2], k3);
                f = ((f - 0.5) * (.5 + k5) + 0.5);
                f = f + k4 - 0.5;
                f = f * (1 + (k6 * .98 - 0.49));

                if (f < 0)
                {
                    f = 0;
                }
                else if (f > 1)
                {
                    f = 1;
                }

                rgb = hsbToRgb(hsb[0], hsb[1], 1 - f);
            }

            double[] hsb2 = rgbToHsb(rgb[0], rgb[1], rgb[2]);
            // Black is the shared part (1 - max), and the offsets are then added to these values.
            double[] cmyk = rgbToCmyk(rgb[0], rgb[1], rgb[2]);
            
            CMYK firstColor;
            CMYK secondColor;
            double r2a;
            double r2b;

            // Red to yellow is cmRY
            if (hsb2[0] <= 1.0/6)
            {
                firstColor = this.red;
                secondColor = yellow;
                r2a = 1 - hsb2[0] * 6;
                r2b = 1 - r2a;
            }
            // Yellow to Green is cmYG
            else if (hsb2[0] <= 2.0/6)
            {
                firstColor = yellow;
                secondColor = this.green;
                r2a = 2 - hsb2[0] * 6;
                r2b = 1 - r2a;
            }
            // Green to Cyan is cmGC
            else if (hsb2[0] <= 3.0/6)
            {
                firstColor = this.green;
                secondColor = cyan;
                r2a = 3 - hsb2[0] * 6;
                r2b = 1 - r2a;
            }
            // Cyan to Blue is cmCB
            else if (hsb2[0] <= 4.0/6)
            {
                firstColor = cyan;
                secondColor = this.blue;
                r2a = 4 - hsb2[0] * 6;
                r2b = 1 - r2a;
            }
            // Blue to Magenta is cmBM
            else if (hsb2[0] <= 5.0/6)
            {
                firstColor = this.blue;
                secondColor = magenta;
                r2a = 5 - hsb2[0] * 6;
                r2b = 1 - r2a;
            }
            // Magenta to Red is cmMR
            else if (hsb2[0] <= 6.0/6)
            {
                firstColor = magenta;
                secondColor = this.red;
                r2a = 6 - hsb2[0] * 6;
                r2b = 1 - r2a;
            }
            else
            {
                throw new Exception();
            }

            double r1c, r1m, r1y, r1k;
            {
                double max = Math.Max(rgb[0], Math.Max(rgb[1], rgb[2]));
                double min = Math.Min(rgb[0], Math.Min(rgb[1], rgb[2]));

                // These are weights for the black, neutral and white tones. Dark colours blend
                // black into neutral: max 0.25 gives r1c 0.5 and r1m 0.5. Light colours blend
                // neutral into white: min 0.75 gives r1m 0.5 and r1y 0.5. Everything else is fully
                // neutral.
                if (max < .5)
                {
                    r1c = 1 - 2 * max;
                    r1m = 1 - r1c;
                    r1y = 0;
                }
                else if (min > .5)
                {
                    r1c = 0;
                    r1m = 2 * (1 - min);
                    r1y = 1 - r1m;
                }
                else
                {
                    r1c = 0;
                    r1m = 1;
                    r1y = 0;
                }
            }
            // Scale by how desaturated the base color is.
            r2a *= hsb2[1];
            r2b *= hsb2[1];
            r1c *= 1 - hsb2[1];
            r1m *= 1 - hsb2[1];
            r1y *= 1 - hsb2[1];

            {
                // Each offset is added scaled by its weight, with no clamping; out-of-range sums
                // are clamped only when cmykToRgb converts back.
                cmyk = cmykAddUnconstrained(1, cmyk, r2a, firstColor);
                cmyk = cmykAddUnconstrained(1, cmyk, r2b, secondColor);

                cmyk = cmykAddUnconstrained(1, cmyk, r1y, white);
                cmyk = cmykAddUnconstrained(1, cmyk, r1m, neutral);
                cmyk = cmykAddUnconstrained(1, cmyk, r1c, black);
            }

            rgb = cmykToRgb(cmyk[0], cmyk[1], cmyk[2], cmyk[3]);

            if (saturation != 0)
            {
                double[] tempHsb = rgbToHsb(rgb[0], rgb[1], rgb[2]);
                // Saturation -1 gives greyscale, and positive values are capped at full
                // saturation.
                tempHsb[1] *= (saturation + 1);
                if (tempHsb[1] > 1)
                {
                    tempHsb[1] = 1;
                }

                rgb = hsbToRgb(tempHsb[0], tempHsb[1], tempHsb[2]);
            }

            // The index is rebuilt with red varying fastest, so in Unity's SetPixels layout (x
            // fastest, then y, then z) red lies on x, green on y and blue on z.
            int index = blue * texsize * texsize + green * texsize + red;
            colors[index] = new Color((float)rgb[0], (float)rgb[1], (float)rgb[2]);
        }

        // Linear filtering between the 16 grid steps happens at sampling time; no mipmaps are
        // generated.
        Texture3D result = new Texture3D(texsize, texsize, texsize, TextureFormat.ARGB32, false);
        result.SetHideFlags(GoodHideFlags.HideAndDontSave);
        result.SetPixels(colors);
        result.Apply();
        return result;
    }

    /// <summary>
    /// Hexcone HSB to RGB conversion: h is scaled to 0..6 and values above 5 wrap to negative, so
    /// the red sector covers -1..1. Channels are the brightness, the brightness minus chroma, and a
    /// linear ramp between them.
    /// </summary>
    private static double[] hsbToRgb(double h, double s, double b)
    {
        double red, green, blue;
        var max = b;
        var chroma = s * max;
        h *= 6;
        if (h > 5)
        {
            h -= 6;
        }
        if (h > 3)
        {
            blue = max;
            if (h > 4)
            {
                green = max - chroma;
                red = (h - 4) * chroma + green;
            }
            else
            {
                red = max - chroma;
                green = red - (h - 4) * chroma;
            }
        }
        else if (h > 1)
        {
            green = max;
            if (h > 2)
            {
                red = max - chroma;
                blue = (h - 2) * chroma + red;
            }
            else
            {
                blue = max - chroma;
                red = blue - (h - 2) * chroma;
            }
        }
        else
        {
            red = max;
            if (h > 0)
            {
                blue = max - chroma;
                green = h * chroma + blue;
            }
            else
            {
                green = max - chroma;
                blue = green - h * chroma;
            }
        }

        System.Diagnostics.Debug.Assert(red >= 0 && green >= 0 && blue >= 0 && red <= 1 && green <= 1 && blue <= 1);
        return new double[] { red, green, blue };
    }

    /// <summary>
    /// Brightness is the maximum channel, saturation is chroma over the maximum, and hue is taken
    /// from whichever channel is largest. Negative hue wraps into 0..1. Black and greys get hue 0
    /// and saturation 0.
    /// </summary>
    public static double[] rgbToHsb(double red, double green, double blue)
    {
        var min = Math.Min(red, Math.Min(green, blue));
        var max = Math.Max(red, Math.Max(green, blue));
        var chroma = max - min;

        double brightness = max;
        double saturation;
        if (max > 0)
        {
            saturation = chroma / max;
        }
        else
        {
            saturation = 0;
        }

        double hue;
        if (saturation > 0)
        {
            if (red == max)
            {
                hue = (green - blue) / chroma;
            }
            else if (green == max)
            {
                hue = 2 + (blue - red) / chroma;
            }
            else
            {
                hue = 4 + (red - green) / chroma;
            }
        }
        else
        {
            hue = 0;
        }
        hue /= 6;
        if (hue < 0)
        {
            hue += 1;
        }

        System.Diagnostics.Debug.Assert(hue >= 0 && brightness >= 0 && saturation >= 0 && hue <= 1 && brightness <= 1 && saturation <= 1);
        return new double[] { hue, saturation, brightness };
    }

    /// <summary>
    /// K is 1 minus the largest channel. For (1, 0.5, 0): c, m, y = (0, 0.5, 1) and k = 0, so the
    /// result is (0, 0.5, 1, 0).
    /// </summary>
    public static double[] rgbToCmyk(double red, double green, double blue)
    {
        double c = 1 - red;
        double m = 1 - green;
        double y = 1 - blue;

        double k = Math.Min(Math.Min(c, m), y);

        return new double[] { c - k, m - k, y - k, k };
    }

    /// <summary>
    /// Each ink sum is clamped to 0..1 before inversion, which also absorbs the unconstrained
    /// offset sums.
    /// </summary>
    public static double[] cmykToRgb(double cyan, double magenta, double yellow, double black)
    {
        double r = 1 - Math.Min(1, Math.Max(0, cyan + black));
        double g = 1 - Math.Min(1, Math.Max(0, magenta + black));
        double b = 1 - Math.Min(1, Math.Max(0, yellow + black));

        return new double[] { r, g, b };
    }

    /// <summary>
    /// Weighted sum of two CMYK arrays with each component clamped to 0..1.
    /// </summary>
    public static double[] cmykAdd(double factor1, double[] cmyk1, double factor2, double[] cmyk2)
    {
        return new double[4] { Math.Max(0, Math.Min(1, factor1 * cmyk1[0] + factor2 * cmyk2[0])), Math.Max(0, Math.Min(1, factor1 * cmyk1[1] + factor2 * cmyk2[1])), Math.Max(0, Math.Min(1, factor1 * cmyk1[2] + factor2 * cmyk2[2])), Math.Max(0, Math.Min(1, factor1 * cmyk1[3] + factor2 * cmyk2[3])) };
    }

    public static double[] cmykAddUnconstrained(double factor1, double[] cmyk1, double factor2, CMYK cmyk2)
    {
        // No max / min
        return new double[4] { factor1 * cmyk1[0] + factor2 * cmyk2.c, factor1 * cmyk1[1] + factor2 * cmyk2.m, factor1 * cmyk1[2] + factor2 * cmyk2.y, factor1 * cmyk1[3] + factor2 * cmyk2.k };
    }

    private static byte GammaEncode(double f)
    {
        // Applies a 1/2.2 power curve and then scales to a rounded byte; clamping keeps the cast
        // in range.
        f = (float)Math.Round(Math.Pow(f, 1 / 2.2) * 255);
        if (f > 255)
        {
            f = 255;
        }
        else if (f < 0)
        {
            f = 0;
        }
        return (byte)f;
    }

    /// <summary>
    /// Inverse of GammaEncode, apart from rounding.
    /// </summary>
    private static float GammaDecode(byte b)
    {
        return (float)Math.Pow(b / 255d, 2.2d);
    }

    private static byte NonGammaEncode(double f)
    {
        // Linear scaling to a byte, clamped before the cast.
        f = (float)Math.Round(f * 255);
        if (f > 255)
        {
            f = 255;
        }
        else if (f < 0)
        {
            f = 0;
        }
        return (byte)f;
    }

    /// <summary>
    /// Linear byte-to-0..1 scaling that feeds the grid sample values.
    /// </summary>
    private static float NonGammaDecode(byte b)
    {
        return (float)(b / 255d);
    }
}
