/*
 * Turns a text string into bullet offsets by rendering its characters into a font atlas and adding
 * one offset wherever a sampled glyph pixel has alpha above zero. The constructor reads the text
 * plus optional font, size, style, precision and spacing. Initialize lays the characters out in
 * one horizontal row centered on the origin.
 */
using KVLib;
using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion.Danmaku
{
    public class TextEmitter : BulletEmitter
    {
        private string m_Font;
        private string m_Text;
        private float m_Spacing;
        private FontStyle m_FontStyle;
        /// <summary>
        /// Defaults when a key is absent: size 20 and precision 0.1; spacing stays 0.
        /// </summary>
        private int m_FontSize = 20;

        private float m_Precision = 0.1f;

        public TextEmitter(DanmakuCmp danmakuCmp, KeyValue keyValue) : base(danmakuCmp, keyValue)
        {
            m_Text = keyValue["Text"].Value;

            if (keyValue["Font"] != null)
                m_Font = keyValue["Font"].Value;

            if (keyValue["FontSize"] != null)
                m_FontSize = keyValue["FontSize"].GetInt();

            if (keyValue["FontStyle"] != null)
            {
                // An unrecognized style string leaves the style unchanged.
                switch (keyValue["FontStyle"].Value)
                {
                    case "Normal":
                        m_FontStyle = FontStyle.Normal;
                        break;
                    case "Bold":
                        m_FontStyle = FontStyle.Bold;
                        break;
                    case "Italic":
                        m_FontStyle = FontStyle.Italic;
                        break;
                    case "BoldAndItalic":
                        m_FontStyle = FontStyle.BoldAndItalic;
                        break;
                }
            }

            if (keyValue["Precision"] != null)
                m_Precision = keyValue["Precision"].GetFloat();

            if (keyValue["Spacing"] != null)
                m_Spacing = keyValue["Spacing"].GetFloat();
        }

        public override void Initialize(Transform transform)
        {
            base.Initialize(transform);

            Offsets.Clear();

            Font font;

            if (string.IsNullOrEmpty(m_Font))
            {
                // Without a Font key, Arial from the OS at size 16 is used.
                font = Font.CreateDynamicFontFromOSFont("Arial", 16);
            }
            else
            {
                font = AssetBundleManager.LoadAsset<Font>(m_Font);
            }

            // Characters must be requested into the atlas before their glyph info and pixels are
            // read.
            font.RequestCharactersInTexture(m_Text, font.fontSize, m_FontStyle);

            Texture2D fontTexture = font.material.mainTexture as Texture2D;
            // Pixels are sampled from this same-size, same-format copy of the atlas data, which is
            // destroyed at the end.
            Texture2D copyTexture = new Texture2D(fontTexture.width, fontTexture.height, fontTexture.format, false);

            byte[] daata = fontTexture.GetRawTextureData();

            copyTexture.LoadRawTextureData(daata);

            // Each character takes FontSize plus Spacing, with no spacing after the last. For
            // "AB", size 20, spacing 4: length 44, start -22 + 10 = -12, so glyph centers sit at
            // -12 and 12. FontSize / 2 is integer division.
            float fullLength = (m_FontSize + m_Spacing) * m_Text.Length - m_Spacing;
            Vector2 startPosition = new Vector2(-fullLength / 2.0f + m_FontSize / 2, 0.0f);

            for (int i = 0; i < m_Text.Length; i++)
            {
                var ch = m_Text[i];

                if (font.GetCharacterInfo(ch, out CharacterInfo info, font.fontSize, m_FontStyle))
                {
                    // The slot uses i, so a character without glyph info still leaves its gap.
                    Vector2 offset = new Vector2((m_FontSize + m_Spacing) * i, 0.0f);

                    // Sampling step in UV units; precision 0.1 with a 16-point font gives 0.00625.
                    // y walks downward, so the loop runs only when uvBottomLeft.y is at least
                    // uvTopRight.y.
                    float f = m_Precision / font.fontSize;

                    Vector2 center = new Vector2((info.uvBottomLeft.x + info.uvTopRight.x) / 2.0f, (info.uvBottomLeft.y + info.uvTopRight.y) / 2.0f);

                    float ratio = (float)m_FontSize / (float)font.fontSize;

                    for (float y = info.uvBottomLeft.y; y >= info.uvTopRight.y; y -= f)
                    {
                        for (float x = info.uvBottomLeft.x; x <= info.uvTopRight.x; x += f)
                        {
                            var color = copyTexture.GetPixelBilinear(x, y);

                            if (color.a > 0.0f)
                            {
                                // The UV distance from the glyph center is scaled to atlas pixels,
                                // then by FontSize over the font's own size.
                                Vector2 pos = new Vector2((x - center.x) * fontTexture.width * ratio, (y - center.y) * fontTexture.height * ratio);

                                Offsets.Add(startPosition + offset + pos);
                            }
                        }
                    }
                }
            }

            UnityEngine.Object.Destroy(copyTexture);
        }
    }
}
