/*
 * Shows text as a list of lines in a scrolling view. Lines holds the text, and the two child
 * scroll bars hold the view offset: the vertical bar counts lines and the horizontal bar counts
 * pixels. OnPaint starts at the line given by the vertical Value and shifts the text left by the
 * horizontal Value. Changes to the lines, size or font recompute the bar ranges and repaint;
 * scrolling only repaints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeNor.Windows.Gui
{
    /// <summary>
    /// Shows Lines read-only, one per row, in its Font. Only the rows in sight are drawn, so long
    /// logs stay fast. Colour rules apply in the order they were added, a later match overriding
    /// an earlier one; a click selects a line, which is drawn on HighlightColor.
    /// </summary>
    public class SyntaxHighlightingTextBox : Control
    {
        private List<string> _lines = new List<string>();
        private List<SyntaxHighlightingRule> _rules = new List<SyntaxHighlightingRule>();
        private VScrollBar _vScroll = new VScrollBar();
        private HScrollBar _hScroll = new HScrollBar();
        /// <summary>
        /// Chosen by character count rather than measured width, and used only to size the
        /// horizontal range.
        /// </summary>
        private string _longestLine = "";
        /// <summary>
        /// -1 means no line is selected; any other value is an index into _lines.
        /// </summary>
        private int _selectedLine = -1;

        public SyntaxHighlightingTextBox()
        {
            // Every paint clears the whole area, so double buffering keeps that from flickering.
            DoubleBuffered = true;
            _vScroll.Dock = DockStyle.Right;
            _hScroll.Dock = DockStyle.Bottom;
            _vScroll.ValueChanged += (sender, e) => Invalidate();
            _hScroll.ValueChanged += (sender, e) => Invalidate();
            Controls.Add(_vScroll);
            Controls.Add(_hScroll);
        }

        public Color HighlightColor { get; set; }

        public List<string> Lines
        {
            get { return _lines; }
            set
            {
                // The list is kept by reference, not copied. Later edits to it do not update
                // _longestLine or the scroll ranges until Lines is assigned again.
                _lines = value;
                _longestLine = "";
                foreach (string line in _lines)
                {
                    if (line.Length > _longestLine.Length)
                        _longestLine = line;
                }
                // Selection and both offsets are reset so that old values cannot point past the
                // new lines.
                _selectedLine = -1;
                _vScroll.Value = 0;
                _hScroll.Value = 0;
                updateScrollBars();
                Invalidate();
            }
        }

        /// <summary>
        /// The lines joined by new lines; setting it splits the text into Lines, "" into none.
        /// </summary>
        public override string Text
        {
            get { return string.Join(Environment.NewLine, _lines); }
            set
            {
                // Splitting on "\r\n" before "\n" keeps carriage returns out of the lines; for
                // example, "a\r\nb\nc" gives a, b and c.
                Lines = string.IsNullOrEmpty(value)
                    ? new List<string>()
                    : new List<string>(value.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
            }
        }

        public void AddColorRule(SyntaxHighlightingRule rule)
        {
            _rules.Add(rule);
            Invalidate();
        }

        private int visibleLines
        {
            // Counts the whole rows that fit above the horizontal bar, at least 1. For example, a
            // height of 200, a bar of 17 and a font height of 13 give 183 / 13 = 14.
            get { return Math.Max(1, (ClientSize.Height - _hScroll.Height) / Font.Height); }
        }

        private void updateScrollBars()
        {
            // The vertical Value ranges over line indices. With LargeChange set to the visible
            // rows, the highest reachable top is Maximum - LargeChange + 1; for example, 100 lines
            // with 14 visible stop at 86, so the last page is full.
            _vScroll.Maximum = Math.Max(0, _lines.Count - 1);
            _vScroll.LargeChange = visibleLines;
            // The horizontal range is in pixels, the width of the longest line in the current
            // font.
            _hScroll.Maximum = TextRenderer.MeasureText(_longestLine, Font).Width;
            _hScroll.LargeChange = Math.Max(1, ClientSize.Width - _vScroll.Width);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            // Row runs up to visibleLines inclusive so that a partly visible last row is also
            // drawn. The second condition stops at the end of the lines.
            for (int row = 0; row <= visibleLines && _vScroll.Value + row < _lines.Count; row++)
            {
                int index = _vScroll.Value + row;
                Color fore = ForeColor;
                Color back = BackColor;
                // Every rule is matched against the whole line. An empty colour in a rule keeps
                // the colour chosen so far, so a rule can change only the foreground.
                foreach (SyntaxHighlightingRule rule in _rules)
                {
                    if (!rule.Pattern.IsMatch(_lines[index]))
                        continue;
                    if (!rule.ForeColor.IsEmpty)
                        fore = rule.ForeColor;
                    if (!rule.BackColor.IsEmpty)
                        back = rule.BackColor;
                }
                // The selection colour wins over every rule.
                if (index == _selectedLine)
                    back = HighlightColor;

                Rectangle bounds = new Rectangle(0, row * Font.Height, ClientSize.Width, Font.Height);
                using (SolidBrush brush = new SolidBrush(back))
                    e.Graphics.FillRectangle(brush, bounds);
                // The negative x shifts the text left by the horizontal scroll. NoPrefix keeps '&'
                // literal, and ExpandTabs draws tabs as spaces.
                TextRenderer.DrawText(e.Graphics, _lines[index], Font, new Point(-_hScroll.Value, bounds.Y), fore,
                                      TextFormatFlags.NoPrefix | TextFormatFlags.ExpandTabs);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            // The row comes from integer division of y; for example, y = 4 * 13 + 2 with a font
            // height of 13 gives row 4. A click below the last line clears the selection.
            int index = _vScroll.Value + e.Y / Font.Height;
            _selectedLine = index < _lines.Count ? index : -1;
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Uses the same top limit the bar allows. Delta is 120 per notch and negative when
            // scrolling down, so one notch down at 3 lines per notch raises Value by 3, clamped to
            // 0..lastTop. A Delta below 120 moves nothing.
            int lastTop = Math.Max(0, _vScroll.Maximum - _vScroll.LargeChange + 1);
            _vScroll.Value = Math.Min(lastTop, Math.Max(0, _vScroll.Value - e.Delta / 120 * SystemInformation.MouseWheelScrollLines));
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            updateScrollBars();
            Invalidate();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            updateScrollBars();
            Invalidate();
        }
    }
}
