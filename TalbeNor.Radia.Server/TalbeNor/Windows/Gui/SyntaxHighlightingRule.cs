using System.Drawing;
using System.Text.RegularExpressions;

namespace TalbeNor.Windows.Gui
{
    /// <summary>
    /// Lines that the pattern matches take these colours; Color.Empty leaves that colour as it is.
    /// </summary>
    public class SyntaxHighlightingRule
    {
        public SyntaxHighlightingRule(string pattern, Color foreColor, Color backColor)
        {
            Pattern = new Regex(pattern, RegexOptions.Compiled);
            ForeColor = foreColor;
            BackColor = backColor;
        }

        public Regex Pattern { get; private set; }
        public Color ForeColor { get; private set; }
        public Color BackColor { get; private set; }
    }
}
