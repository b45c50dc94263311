// Stand-in for the TextureScale helper (global class TextureScale).
// Bilinear resamples the texture's pixels to the new size in place: each new pixel is the
// bilinear blend of the four source pixels around its centre, and the texture is resized and
// given the new pixels.
using UnityEngine;

public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        if (tex == null || newWidth <= 0 || newHeight <= 0)
        {
            return;
        }
        int srcWidth = tex.width;
        int srcHeight = tex.height;
        Color[] src = tex.GetPixels();
        Color[] dst = new Color[newWidth * newHeight];
        if (srcWidth > 0 && srcHeight > 0 && src.Length >= srcWidth * srcHeight)
        {
            for (int y = 0; y < newHeight; y++)
            {
                float sy = Clamp((y + 0.5f) * srcHeight / newHeight - 0.5f, srcHeight - 1);
                int y0 = (int)sy;
                int y1 = y0 + 1 < srcHeight ? y0 + 1 : y0;
                float fy = sy - y0;
                for (int x = 0; x < newWidth; x++)
                {
                    float sx = Clamp((x + 0.5f) * srcWidth / newWidth - 0.5f, srcWidth - 1);
                    int x0 = (int)sx;
                    int x1 = x0 + 1 < srcWidth ? x0 + 1 : x0;
                    float fx = sx - x0;
                    Color bottom = Lerp(src[y0 * srcWidth + x0], src[y0 * srcWidth + x1], fx);
                    Color top = Lerp(src[y1 * srcWidth + x0], src[y1 * srcWidth + x1], fx);
                    dst[y * newWidth + x] = Lerp(bottom, top, fy);
                }
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(dst);
        tex.Apply();
    }

    private static float Clamp(float v, int max)
    {
        if (v < 0f)
        {
            return 0f;
        }
        return v > max ? max : v;
    }

    private static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
