/*
 * Pulls the shown text out of a PDF as a list of strings, one per "<hex> Tj" operator, in stream
 * order. Lines first inflates every stream that zlib accepts. It then builds a single
 * glyph-to-character map from the bfrange and bfchar sections of all those streams, and only after
 * that decodes the Tj operands, so a font map may sit in any stream. A glyph missing from the map
 * makes Lines throw KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Phoneword.Tests
{
    /// <summary>
    /// The text lines of a SkiaSharp PDF: its streams are zlib-compressed, its text is glyph
    /// numbers (4 hex digits each, "&lt;...&gt; Tj") that the font's ToUnicode map turns back into
    /// characters.
    /// </summary>
    static class PdfText
    {
        public static List<string> Lines(string path)
        {
            // Latin-1 maps each byte to the char of the same value, so the GetBytes call below
            // gives the stream bytes back unchanged.
            string pdf = Encoding.Latin1.GetString(File.ReadAllBytes(path));
            List<string> streams = new List<string>();
            // The lookbehind skips the "stream" inside "endstream"; each stream's data runs to the
            // next "endstream".
            foreach (Match m in Regex.Matches(pdf, @"(?<!end)stream\r?\n"))
            {
                int start = m.Index + m.Length;
                byte[] data = Encoding.Latin1.GetBytes(pdf.Substring(start, pdf.IndexOf("endstream", start) - start));
                try
                {
                    using (var zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
                    using (var text = new MemoryStream())
                    {
                        zlib.CopyTo(text);
                        streams.Add(Encoding.Latin1.GetString(text.ToArray()));
                    }
                }
                catch (InvalidDataException)
                {
                    // not a compressed stream
                }
            }
            Dictionary<int, char> glyphs = new Dictionary<int, char>();
            foreach (string s in streams)
            {
                // A range <lo> <hi> <dst> maps glyph g to dst + g - lo, so <0003> <0005> <0041>
                // gives 3→'A', 4→'B' and 5→'C'; a later entry for the same glyph overwrites an
                // earlier one.
                foreach (Match m in Regex.Matches(s, @"beginbfrange(.*?)endbfrange", RegexOptions.Singleline))
                    foreach (Match r in Regex.Matches(m.Groups[1].Value, @"<(\w+)>\s*<(\w+)>\s*<(\w+)>"))
                        for (int g = Hex(r.Groups[1].Value); g <= Hex(r.Groups[2].Value); g++)
                            glyphs[g] = (char)(Hex(r.Groups[3].Value) + g - Hex(r.Groups[1].Value));
                foreach (Match m in Regex.Matches(s, @"beginbfchar(.*?)endbfchar", RegexOptions.Singleline))
                    foreach (Match c in Regex.Matches(m.Groups[1].Value, @"<(\w+)>\s*<(\w+)>"))
                        glyphs[Hex(c.Groups[1].Value)] = (char)Hex(c.Groups[2].Value);
            }
            // Each operand is read in 4-digit groups, so "00030004" gives glyphs[3] then
            // glyphs[4]; trailing digits short of a full group are dropped.
            return streams.SelectMany(s => Regex.Matches(s, @"<(\w+)> Tj").Select(m => m.Groups[1].Value))
                .Select(hex => new string(Enumerable.Range(0, hex.Length / 4).Select(i => glyphs[Hex(hex.Substring(4 * i, 4))]).ToArray()))
                .ToList();
        }

        static int Hex(string hex)
        {
            // A token with a non-hex character makes int.Parse throw FormatException.
            return int.Parse(hex, NumberStyles.HexNumber);
        }
    }
}
