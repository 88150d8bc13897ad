// Stand-in for LibVLCSharp.WPF (the WPF video surface of LibVLCSharp): a plain control that holds the
// media player the view attaches to it; it draws no video.
using System.Windows.Controls;
using LibVLCSharp.Shared;

namespace LibVLCSharp.WPF
{
    public class VideoView : ContentControl
    {
        public MediaPlayer? MediaPlayer { get; set; }
    }
}
