// Stand-in for the AVPro Video plug-in, which can't be had here: only the members that the scripts,
// the tests and the example call. No video is decoded; ffprobe reads the file's size and timing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo {
    public enum MediaPathType { AbsolutePathOrURL }

    public enum FileFormat { Unknown }

    public enum ErrorCode { None }

    public class MediaPath {
        public string Path { get; }

        public MediaPath(string path, MediaPathType pathType) => Path = path;
    }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> {
        public enum EventType { FirstFrameReady, FinishedSeeking }
    }

    // Control, Info and TextureProducer are the player itself. Events raised by a call come on the
    // next frame; while playing, each frame moves the position on by one video frame.
    public class MediaPlayer : MonoBehaviour {
        public MediaPlayerEvent Events { get; } = new MediaPlayerEvent();
        public FileFormat ForceFileFormat;
        public bool MediaOpened { get; private set; }
        public MediaPlayer Control => this;
        public MediaPlayer Info => this;
        public MediaPlayer TextureProducer => this;

        private List<MediaPlayerEvent.EventType> _pending = new List<MediaPlayerEvent.EventType>();
        private bool _isPlaying;
        private int _width, _height, _frame, _frameCount;
        private float _frameRate;
        private double _duration;
        private Texture2D _texture;

        // Reads the video's size, frame rate, duration and frame count with ffprobe; false where it can't.
        public bool OpenMedia(MediaPath path, bool autoPlay) {
            CloseMedia();
            ProcessStartInfo start = new ProcessStartInfo("ffprobe", new[] { "-v", "error", "-select_streams", "v:0", "-count_packets",
                "-show_entries", "stream=width,height,r_frame_rate,nb_read_packets:format=duration", "-of", "default=nw=1", path.Path }) {
                RedirectStandardOutput = true
            };
            Dictionary<string, string> values = new Dictionary<string, string>();
            using (Process process = Process.Start(start)) {
                foreach (string line in process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries)) {
                    string[] pair = line.Split('=', 2);
                    values[pair[0]] = pair[1];
                }
                process.WaitForExit();
                if (process.ExitCode != 0 || !values.ContainsKey("width")) {
                    return false;
                }
            }
            _width = int.Parse(values["width"]);
            _height = int.Parse(values["height"]);
            string[] rate = values["r_frame_rate"].Split('/');
            _frameRate = float.Parse(rate[0], CultureInfo.InvariantCulture) / float.Parse(rate[1], CultureInfo.InvariantCulture);
            _frameCount = int.Parse(values["nb_read_packets"]);
            _duration = double.Parse(values["duration"], CultureInfo.InvariantCulture);
            MediaOpened = true;
            _isPlaying = autoPlay;
            _pending.Add(MediaPlayerEvent.EventType.FirstFrameReady);
            return true;
        }

        public void CloseMedia() {
            MediaOpened = false;
            _isPlaying = false;
            _frame = 0;
            _texture = null;
            _pending.Clear();
        }

        public void Play() => _isPlaying = MediaOpened;

        public void Pause() => _isPlaying = false;

        public void Stop() => _isPlaying = false;

        public bool IsPlaying() => _isPlaying;

        // Does nothing while no media is open, like Play.
        public void SeekToFrame(int frame) {
            if (!MediaOpened) {
                return;
            }
            _frame = frame;
            _pending.Add(MediaPlayerEvent.EventType.FinishedSeeking);
        }

        public void SeekToFrameRelative(int frameOffset) => SeekToFrame(_frame + frameOffset);

        // The position in frames at the given rate, or at the video's own where that is 0.
        public int GetCurrentTimeFrames(float overrideFrameRate = 0f) => overrideFrameRate > 0f ? (int)(_frame * overrideFrameRate / _frameRate) : _frame;

        public int GetVideoWidth() => _width;

        public int GetVideoHeight() => _height;

        public float GetVideoFrameRate() => _frameRate;

        public double GetDuration() => _duration;

        public int GetDurationFrames() => _frameCount;

        // A blank texture of the video's size once the first frame is ready, else null.
        public Texture GetTexture() => _texture;

        private void Update() {
            if (_isPlaying) {
                _frame = Math.Min(_frame + 1, _frameCount - 1);
            }
            List<MediaPlayerEvent.EventType> raised = _pending;
            _pending = new List<MediaPlayerEvent.EventType>();
            foreach (MediaPlayerEvent.EventType eventType in raised) {
                if (eventType == MediaPlayerEvent.EventType.FirstFrameReady) {
                    _texture = new Texture2D(_width, _height);
                }
                Events.Invoke(this, eventType, ErrorCode.None);
            }
        }
    }
}
