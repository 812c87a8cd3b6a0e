using System.Globalization;
using System.IO;

namespace System.Windows.Extension
{
    /// <summary>
    /// Window helpers: centring on an owner, and keeping the position in a file as one line
    /// "left TAB top TAB width TAB height TAB state".
    /// </summary>
    public static class WindowExtension
    {
        public static void PositionToCenter(this Window window, Window owner)
        {
            window.Owner = owner;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public static void LoadPosition(this Window window, string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            var fields = File.ReadAllText(file).Trim().Split('\t');
            double left, top, width, height;
            WindowState state;
            if (fields.Length < 5
                || !double.TryParse(fields[0], NumberStyles.Float, CultureInfo.InvariantCulture, out left)
                || !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out top)
                || !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out width)
                || !double.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out height)
                || !Enum.TryParse(fields[4], out state))
            {
                return;
            }
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = left;
            window.Top = top;
            window.Width = width;
            window.Height = height;
            // A window closed minimised comes back in its normal state.
            window.WindowState = state == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
        }

        public static void SavePosition(this Window window, string file)
        {
            // A maximised or minimised window keeps the bounds it has in its normal state.
            Rect bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            File.WriteAllText(file, string.Join("\t",
                bounds.Left.ToString(CultureInfo.InvariantCulture),
                bounds.Top.ToString(CultureInfo.InvariantCulture),
                bounds.Width.ToString(CultureInfo.InvariantCulture),
                bounds.Height.ToString(CultureInfo.InvariantCulture),
                window.WindowState.ToString()));
        }
    }
}
