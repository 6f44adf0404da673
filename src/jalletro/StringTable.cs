/*
 * Maps numeric ids to texts that are loaded once, on the first Get, from an embedded resource
 * where each line holds an id, a tab and the text. A literal backslash followed by n in a text
 * becomes a newline.
 */
using System.Collections.Generic;
using System.IO;

namespace jalletro
{
    /// <summary>The packed string table: id, a tab, the text, one entry a line (embedded StringTable.txt).</summary>
    public static class StringTable
    {
        private static Dictionary<int, string> moTexts;

        public static string Get(int tnId)
        {
            if (moTexts == null)
            {
                var loTexts = new Dictionary<int, string>();
                using (var loReader = new StreamReader(typeof(StringTable).Assembly.GetManifestResourceStream("jalletro.StringTable.txt")))
                {
                    string lcLine;
                    while ((lcLine = loReader.ReadLine()) != null)
                    {
                        int lnTab = lcLine.IndexOf('\t');
                        // A line with no tab is skipped, and so is one that starts with a tab;
                        // when an id repeats, its last text wins.
                        if (lnTab > 0)
                        {
                            loTexts[int.Parse(lcLine.Substring(0, lnTab))] = lcLine.Substring(lnTab + 1).Replace("\\n", "\n");
                        }
                    }
                }
                moTexts = loTexts;
            }
            // Asking for an id that is not in the resource throws KeyNotFoundException.
            return moTexts[tnId];
        }
    }
}
