/*
 * Fills one reused color buffer, sized height times width, from per-cell callbacks and writes it
 * to a texture with SetPixels. Rows are read from the last down to 0 and columns left to right.
 * Since SetPixels fills from the bottom row up, grid row m_Height - 1 ends up at the texture's
 * bottom. The texture must be width by height for the buffer to fit.
 */
using UnityEngine;

internal class TextureEncoderUtil
{
    static Color[] s_OneHotColors = new Color[] {Color.red, Color.green, Color.blue };
    Color[] m_Colors;
    int m_Height;
    int m_Width;

    public delegate float FloatGridValueProvider(int x, int y);
    public delegate int IntGridValueProvider(int x, int y);

    public TextureEncoderUtil(int height, int width)
    {
        m_Colors = new Color[height * width];
        m_Height = height;
        m_Width = width;
    }

    public void OneHotEncodeToTexture(IntGridValueProvider gridValueProvider, Texture2D texture, int channelOffset)
    {
        var colorIndex = 0;
        for (var row = m_Height - 1; row >= 0; --row)
        {
            for (var col = 0; col < m_Width; ++col)
            {
                var value = gridValueProvider(row, col);
                // Only three values map to a color: with channelOffset 3, value 4 gives green and
                // value 6 gives black.
                if (value < channelOffset || value >= (channelOffset + 3))
                {
                    m_Colors[colorIndex++] = Color.black;
                }
                else
                {
                    m_Colors[colorIndex++] = s_OneHotColors[value - channelOffset];
                }

            }
        }

        texture.SetPixels(m_Colors);
    }

    public void EncodeToHeatMapTexture(FloatGridValueProvider redValueProvider, FloatGridValueProvider greenValueProvider, FloatGridValueProvider blueValueProvider, Texture2D texture)
    {
        var colorIndex = 0;
        for (var row = m_Height - 1; row >= 0; --row)
        {
            for (var col = 0; col < m_Width; ++col)
            {
                var red = redValueProvider(row, col);
                var green = greenValueProvider(row, col);
                var blue = blueValueProvider(row, col);

                m_Colors[colorIndex++] = new Color(red, green, blue);
            }
        }

        texture.SetPixels(m_Colors);
    }
}
