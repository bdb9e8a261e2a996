using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

/// <summary>
/// Displays one image inside a rounded, bordered frame and, when asked, cross-fades it in over the
/// previous image for 230 ms, with a 16 ms timer driving the repaints.
/// </summary>
internal sealed class Showcase : Control
{
    private Image previous;
    private Image current;
    private bool centered;
    private bool previousCentered;
    /// <summary>
    /// Holds the tick count when the current image was set; elapsed time is taken by subtraction,
    /// so it stays correct when Environment.TickCount wraps past int.MaxValue.
    /// </summary>
    private int started;
    private readonly Timer transition = new Timer { Interval = 16 };
    internal Showcase()
    {
        DoubleBuffered = true;
        ResizeRedraw = true;
        AccessibleRole = AccessibleRole.Graphic;
        transition.Tick += delegate(object sender, EventArgs args)
        {
            // The 230 ms limit must match the divisor in OnPaint; once it passes, dropping the old
            // image ends the fade and makes the new one fully opaque.
            if (Environment.TickCount - started >= 230)
            {
                transition.Stop();
                previous = null;
            }
            Invalidate();
        };
    }
    internal void SetImage(Image image, bool animate, bool centered)
    {
        transition.Stop();
        // The fade runs only when animation is requested and the new image is not centered;
        // otherwise the new image replaces the old one at once.
        previous = animate && !centered ? current : null;
        current = image;
        // The old centered flag must be saved before it is overwritten, so the fading image keeps
        // its own size.
        previousCentered = this.centered;
        this.centered = centered;
        started = Environment.TickCount;
        if (previous != null) transition.Start();
        Invalidate();
    }
    protected override void OnPaint(PaintEventArgs args)
    {
        if (current == null) return;
        Graphics canvas = args.Graphics;
        canvas.SmoothingMode = SmoothingMode.AntiAlias;
        canvas.InterpolationMode = InterpolationMode.HighQualityBicubic;
        // The frame is inset by one pixel on each side, which leaves room for the border pen along
        // the edges.
        Rectangle frame = new Rectangle(1, 1, Width - 3, Height - 3);
        if (frame.Width < 2 || frame.Height < 2) return;
        using (GraphicsPath outline = SetupProgress.Rounded(frame, 11))
        using (SolidBrush background = new SolidBrush(SetupWindow.Graphite))
        using (Pen border = new Pen(Color.FromArgb(79, 69, 62)))
        {
            canvas.FillPath(background, outline);
            // Saving the state lets the clip be undone after the images are drawn, so the border
            // drawn afterwards is not clipped away.
            GraphicsState state = canvas.Save();
            canvas.SetClip(outline);
            if (previous != null) DrawImage(canvas, previous, frame, previousCentered, 1);
            // The opacity rises linearly over 230 ms; for example, 115 ms after SetImage it is
            // 0.5.
            float opacity = previous == null ? 1 : Math.Min(1, Math.Max(0, (Environment.TickCount - started) / 230f));
            DrawImage(canvas, current, frame, centered, opacity);
            canvas.Restore(state);
            canvas.DrawPath(border, outline);
        }
    }
    private static void DrawImage(Graphics canvas, Image image, Rectangle frame, bool centered, float opacity)
    {
        // The image is fitted inside the frame with its aspect ratio kept; a 400x100 image in a
        // 200x100 frame gets a scale of 0.5 and is drawn at 200x50. A centered image is shrunk to
        // 0.24 and drawn at 96x24.
        float scale = Math.Min((float)frame.Width / image.Width, (float)frame.Height / image.Height);
        if (centered) scale *= 0.48f;
        int width = Math.Max(1, (int)(image.Width * scale));
        int height = Math.Max(1, (int)(image.Height * scale));
        Rectangle area = new Rectangle(frame.X + (frame.Width - width) / 2, frame.Y + (frame.Height - height) / 2, width, height);
        using (ImageAttributes attributes = new ImageAttributes())
        {
            // Matrix33 scales the alpha channel; the rest of the matrix is left as the identity.
            attributes.SetColorMatrix(new ColorMatrix { Matrix33 = opacity });
            canvas.DrawImage(image, area, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
        }
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing) transition.Dispose();
        base.Dispose(disposing);
    }
}
internal sealed class SetupProgress : Control
{
    private bool indeterminate;
    private int completed;
    private readonly Timer animation = new Timer { Interval = 32 };
    private readonly int started = Environment.TickCount;
    internal SetupProgress()
    {
        DoubleBuffered = true;
        ResizeRedraw = true;
        AccessibleRole = AccessibleRole.ProgressBar;
        AccessibleName = "Progression de l’installation";
        animation.Tick += delegate { Invalidate(); };
    }
    internal void UpdateFill(int steps, bool unknown)
    {
        completed = steps;
        indeterminate = unknown;
        // The sweep is animated only when the system menu animation setting is on; otherwise the
        // indeterminate bar is drawn still, starting at offset 0.
        if (unknown && SystemInformation.IsMenuAnimationEnabled) animation.Start();
        else animation.Stop();
        AccessibleDescription = unknown ? SetupLocale.Text("Étape en cours", "Step in progress") : SetupLocale.Text(steps + " étapes terminées sur 3", steps + " of 3 steps complete");
        Invalidate();
    }
    internal static GraphicsPath Rounded(Rectangle area, int radius)
    {
        // The diameter is limited to the shorter side, so the four corner arcs never overlap on
        // small rectangles.
        int diameter = Math.Min(radius * 2, Math.Min(area.Width, area.Height));
        GraphicsPath path = new GraphicsPath();
        path.AddArc(area.Left, area.Top, diameter, diameter, 180, 90);
        path.AddArc(area.Right - diameter, area.Top, diameter, diameter, 270, 90);
        path.AddArc(area.Right - diameter, area.Bottom - diameter, diameter, diameter, 0, 90);
        path.AddArc(area.Left, area.Bottom - diameter, diameter, diameter, 90, 90);
        path.CloseFigure();
        return path;
    }
    protected override void OnPaint(PaintEventArgs args)
    {
        // The track is 9 pixels tall, centered vertically, and cannot start above the top edge.
        Rectangle track = new Rectangle(0, Math.Max(0, Height / 2 - 5), Width - 1, 9);
        if (track.Width < 2) return;
        Graphics canvas = args.Graphics;
        canvas.SmoothingMode = SmoothingMode.AntiAlias;
        using (GraphicsPath outline = Rounded(track, 5))
        using (SolidBrush trackBrush = new SolidBrush(Color.FromArgb(59, 53, 50)))
        using (LinearGradientBrush fill = new LinearGradientBrush(track, Color.FromArgb(182, 114, 76), SetupWindow.Copper, LinearGradientMode.Horizontal))
        {
            canvas.FillPath(trackBrush, outline);
            canvas.SetClip(outline);
            if (indeterminate)
            {
                int fillWidth = track.Width / 3;
                // Over each 1300 ms the bar slides from -fillWidth to track.Width; with a width of
                // 300, fillWidth is 100, and at 650 ms the offset is 0.5 × 400 − 100 = 100.
                int offset = animation.Enabled ? (int)((Environment.TickCount - started) % 1300 / 1300f * (track.Width + fillWidth)) - fillWidth : 0;
                canvas.FillRectangle(fill, offset, track.Y, fillWidth, track.Height);
            }
            else if (completed > 0)
            {
                // The width is multiplied before it is divided, so integer division keeps the
                // precision; for example, 2 of 3 steps on a 300-pixel track fills 200 pixels.
                canvas.FillRectangle(fill, track.X, track.Y, track.Width * completed / 3, track.Height);
            }
            canvas.ResetClip();
        }
    }
    protected override void Dispose(bool disposing)
    {
        // Only the timer is owned and released here.
        if (disposing) animation.Dispose();
        base.Dispose(disposing);
    }
}
