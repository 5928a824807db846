/*
 * Builds MAUI FormattedStrings from text marked with a small tag set, and generates random
 * passwords. GetFormattedStringFromText scans the text once and keeps the current style flags in a
 * FormattedText. Each recognised tag flushes the pending characters into a list and replaces that
 * object with a copy in which one flag is changed. At the end, every non-empty run becomes a Span
 * through ToSpan, which maps the flag mix to a font family resource and an underline. The tags are
 * <u>, <b>, <i>, <s> and <n> with their closing forms; <s> and <n> both set SemiBold, and </n>
 * also ends its run with a line break.
 */
using FenvaTix.Base.Student.Managers;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Security.Cryptography;
using System.Text;

namespace FenvaTix.App.Base.Helpers;

public class TextUtil
{
    /// <summary>
    /// One run of text with the style flags in force while it was read; the parser never changes a
    /// run after adding it, but creates a new one at each tag.
    /// </summary>
    private class FormattedText
    {
        public string Text { get; set; }
        public bool Bold { get; set; }
        public bool SemiBold { get; set; }
        public bool Underline { get; set; }
        public bool Italic { get; set; }

        public bool IsNullOrEmpty()
        {
            return string.IsNullOrEmpty(Text);
        }

        public Span ToSpan()
        {
            Span span = new Span();
            span.Text = Text ?? string.Empty;

            // Branch order settles mixes: Bold beats SemiBold, so Bold+SemiBold gives the bold
            // font, and Bold+SemiBold+Italic gives bold italic because Bold && Italic is tested
            // before SemiBold && Italic.
            if (Bold && !Italic)
            {
                span.FontFamily = DCApplication.Instance.GetStringResource("AppBoldFontFamily");
            }
            else if (SemiBold && !Italic)
            {
                span.FontFamily = DCApplication.Instance.GetStringResource("AppSemiboldFontFamily");
            }
            else if (!Bold && Italic && !SemiBold && Italic)
            {
                span.FontFamily = DCApplication.Instance.GetStringResource("AppItalicFontFamily");
            }
            else if (Bold && Italic)
            {
                span.FontFamily = DCApplication.Instance.GetStringResource("AppBoldItalicFontFamily");
            }
            else if (SemiBold && Italic)
            {
                span.FontFamily = DCApplication.Instance.GetStringResource("AppSemiBoldItalicFontFamily");
            }
            else
            {
                // No flags, or Underline alone, fall through to the regular font family.
                span.FontFamily = DCApplication.Instance.GetStringResource("AppFontFamily");
            }

            // Underline does not affect the font choice and only adds a decoration.
            if (Underline)
            {
                span.TextDecorations = TextDecorations.Underline;
            }

            return span;
        }
    }

    /// <summary>
    /// Returns length characters, each picked uniformly from chars by
    /// RandomNumberGenerator.GetInt32, whose bound is exclusive, so every index 0..53 is reachable.
    /// </summary>
    public static string GeneratePassword(int length)
    {
        StringBuilder sb = new StringBuilder();
        // 54 characters; the letters i, l, o, I, L, O and the digits 0 and 1 are left out.
        string chars = "abcdefghjkmnpqrstuvwxyzABCDEFGHJKMNPQRSTUVWXYZ23456789";

        // Post-decrement runs the body exactly length times: for 3 the test sees 3, 2, 1 and stops
        // at 0; a zero or negative length gives an empty string.
        while (0 < length--)
        {
            sb.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// text must not be null, since text.Length is read directly; an empty string yields no spans.
    /// Styles are flags, not a stack: in &lt;b&gt;a&lt;b&gt;b&lt;/b&gt;c, the c is not bold because
    /// one &lt;/b&gt; clears Bold.
    /// </summary>
    public static FormattedString GetFormattedStringFromText(string text)
    {
        List<FormattedText> stringParts = new List<FormattedText>();

        FormattedText currentText = new FormattedText()
        {
            Bold = false,
            Underline = false,
            Italic = false
        };

        StringBuilder currentStringpart = new StringBuilder();

        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '<')
            {
                // A tag is tried only when at least four characters remain from '<', because
                // Substring(i, 4) needs them; so a three-character tag at the very end, as in
                // "ab<b>", stays literal text.
                if (i + 3 < text.Length)
                {
                    string tag = text.Substring(i, 4);
                    // Lower-casing makes tags case-insensitive, so <B> and </I> are recognised
                    // too. Opening tags use StartsWith because the fourth character belongs to the
                    // text after them.
                    tag = tag.ToLower();

                    if (tag.StartsWith("<u>"))
                    {
                        // Moves to the tag's last character, and the loop's i++ then lands just
                        // past it: <u>x at i = 0 sets i to 2, and the next pass reads x at 3.
                        i = i + 3 - 1;
                        // Flushes the text read so far under the old flags; empty runs, such as
                        // between two adjacent tags, are dropped.
                        currentText.Text = currentStringpart.ToString();
                        currentStringpart.Clear();
                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        // The initializer reads the old currentText before the variable is
                        // reassigned, so the other flags carry over and only Underline changes.
                        currentText = new FormattedText()
                        {
                            Bold = currentText.Bold,
                            Underline = true,
                            Italic = currentText.Italic,
                            SemiBold = currentText.SemiBold
                        };

                        continue;
                    }
                    else if (tag.Equals("</u>"))
                    {
                        // Closing tags are four characters, so i jumps by 3 to the '>' before the
                        // loop's increment.
                        i = i + 4 - 1;
                        currentText.Text = currentStringpart.ToString();
                        currentStringpart.Clear();

                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        currentText = new FormattedText()
                        {
                            Bold = currentText.Bold,
                            Underline = false,
                            Italic = currentText.Italic,
                            SemiBold = currentText.SemiBold
                        };

                        continue;
                    }
                    else if (tag.StartsWith("<b>"))
                    {
                        i = i + 3 - 1;
                        currentText.Text = currentStringpart.ToString();
                        currentStringpart.Clear();

                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        currentText = new FormattedText()
                        {
                            Bold = true,
                            Underline = currentText.Underline,
                            Italic = currentText.Italic,
                            SemiBold = currentText.SemiBold
                        };

                        continue;
                    }
                    else if (tag.Equals("</b>"))
                    {
                        i = i + 4 - 1;
                        currentText.Text = currentStringpart.ToString();
                        currentStringpart.Clear();

                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        currentText = new FormattedText()
                        {
                            Bold = false,
                            Underline = currentText.Underline,
                            Italic = currentText.Italic,
                            SemiBold = currentText.SemiBold
                        };

                        continue;
                    }
                    else if (tag.StartsWith("<i>"))
                    {
                        i = i + 3 - 1;
                        currentText.Text = currentStringpart.ToString();
                        currentStringpart.Clear();

                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        currentText = new FormattedText()
                        {
                            Bold = currentText.Bold,
                            Underline = currentText.Underline,
                            Italic = true,
                            SemiBold = currentText.SemiBold
                        };

                        continue;
                    }
                    else if (tag.Equals("</i>"))
                    {
                        i = i + 4 - 1;
                        currentText.Text = currentStringpart.ToString();
                        currentStringpart.Clear();

                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        currentText = new FormattedText()
                        {
                            Bold = currentText.Bold,
                            Underline = currentText.Underline,
                            Italic = false,
                            SemiBold = currentText.SemiBold
                        };

                        continue;
                    }
                    else if (tag.StartsWith("<s>"))
                    {
                        i = i + 3 - 1;
                        currentText.Text = currentStringpart.ToString();
                        currentStringpart.Clear();

                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        currentText = new FormattedText()
                        {
                            Bold = currentText.Bold,
                            Underline = currentText.Underline,
                            Italic = currentText.Italic,
                            SemiBold = true
                        };

                        continue;
                    }
                    else if (tag.Equals("</s>"))
                    {
                        i = i + 4 - 1;
                        currentText.Text = currentStringpart.ToString();
                        currentStringpart.Clear();

                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        currentText = new FormattedText()
                        {
                            Bold = currentText.Bold,
                            Underline = currentText.Underline,
                            Italic = currentText.Italic,
                            SemiBold = false
                        };

                        continue;
                    }
                    else if (tag.StartsWith("<n>"))
                    {
                        i = i + 3 - 1;
                        currentText.Text = currentStringpart.ToString();
                        currentStringpart.Clear();

                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        currentText = new FormattedText()
                        {
                            Bold = currentText.Bold,
                            Underline = currentText.Underline,
                            Italic = currentText.Italic,
                            SemiBold = true
                        };

                        continue;
                    }
                    else if (tag.Equals("</n>"))
                    {
                        i = i + 4 - 1;
                        // The line break is added before the emptiness check, so even <n></n>
                        // yields a span holding just a newline; <n>Title</n>Body gives a semibold
                        // "Title" plus newline, then a regular "Body".
                        currentText.Text = currentStringpart.ToString() + Environment.NewLine;
                        currentStringpart.Clear();

                        if (!currentText.IsNullOrEmpty())
                        {
                            stringParts.Add(currentText);
                        }

                        currentText = new FormattedText()
                        {
                            Bold = currentText.Bold,
                            Underline = currentText.Underline,
                            Italic = currentText.Italic,
                            SemiBold = false
                        };

                        continue;
                    }

                }
            }

            // Characters that are not part of a recognised tag, including an unknown one such as
            // <x>, are copied unchanged.
            currentStringpart.Append(text[i]);
        }

        // Flushes the trailing run; unclosed tags just leave their flags set on it.
        currentText.Text = currentStringpart.ToString();
        currentStringpart.Clear();

        if (!currentText.IsNullOrEmpty())
        {
            stringParts.Add(currentText);
        }

        FormattedString formattedString = new FormattedString();

        stringParts.ForEach(x => { formattedString.Spans.Add(x.ToSpan()); });

        return formattedString;
    }
}
