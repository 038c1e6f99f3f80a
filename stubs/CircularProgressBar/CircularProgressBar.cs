// Stand-in for the CircularProgressBar WinForms control (not served by the package registry):
// a ring filled Value/Maximum of the way round in ProgressColor, with Text and the value inside.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CircularProgressBar
{
    public class CircularProgressBar : Control
    {
        int value, maximum = 100;
        Color progressColor = Color.Blue;

        public CircularProgressBar() { DoubleBuffered = true; }

        /// <summary>
        /// Any int is stored here and is clamped only when painted, whereas the package's control
        /// derives from ProgressBar, whose Value setter throws outside Minimum..Maximum.
        /// </summary>
        public int Value { get { return value; } set { this.value = value; Invalidate(); } }
        public int Maximum { get { return maximum; } set { maximum = value; Invalidate(); } }
        public Color ProgressColor { get { return progressColor; } set { progressColor = value; Invalidate(); } }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            int d = Math.Min(Width, Height) - 12;
            if (d <= 0) return;
            var r = new Rectangle((Width - d) / 2, (Height - d) / 2, d, d);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var back = new Pen(Color.Gainsboro, 10)) e.Graphics.DrawEllipse(back, r);
            float sweep = maximum > 0 ? 360f * Math.Max(0, Math.Min(value, maximum)) / maximum : 0;
            using (var pen = new Pen(progressColor, 10)) e.Graphics.DrawArc(pen, r, -90, sweep);
            var fmt = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            using (var brush = new SolidBrush(ForeColor))
                e.Graphics.DrawString(value + "\n" + Text, Font, brush, r, fmt);
        }
    }
}
