/*
 * Gives static access to a single preview media player, the child object named "Media Player".
 * Other code uses it to open a file, read its size, rate, duration and a frame texture, then close
 * it. Ready and seek notifications use one-shot listeners: each is added before the request and
 * removes itself when its matching event arrives, then runs the stored callback. All state is
 * static, so the last component to Awake owns it. Calls made after OnDestroy reach null fields.
 */
using System.IO;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using VirtualStudio3.Timing3;

namespace VirtualStudio3.Media3 {
    /// <summary>
    /// Singleton Wrapper for live MediaPlayer
    /// </summary>
    public class MediaPlayerTmp3 : MonoBehaviour {
        private static GameObject _mediaPlayerObject;
        private static MediaPlayer _mediaPlayer;
        private static AudioSource _audioSource;
        private static UnityAction _onMediaReady;
        /// <summary>
        /// Each stored callback is overwritten by the next request, so only the latest open or seek
        /// is notified.
        /// </summary>
        private static UnityAction _onSeekFinished;

        public static bool MediaOpened => _mediaPlayer.MediaOpened;
        public static MediaPlayerEvent Events => _mediaPlayer.Events;

        private void Awake() {
            // Requires a direct child named exactly "Media Player"; the AudioSource is taken from
            // that same object.
            _mediaPlayerObject = transform.Find("Media Player").gameObject;
            _mediaPlayer = _mediaPlayerObject.GetComponent<MediaPlayer>();
            _audioSource = _mediaPlayer.GetComponent<AudioSource>();
        }

        private void OnDestroy() {
            _mediaPlayerObject = null;
            _mediaPlayer = null;
            _audioSource = null;
        }

        public static void SetActive(bool active) {
            _mediaPlayerObject.SetActive(active);
        }

        /// <summary>
        /// Reactivates the player object, which CloseMedia deactivates. Unlike MediaPlayer3, a
        /// missing file silently opens the offline placeholder video and sets no error flag.
        /// </summary>
        public static bool OpenMedia(string path, UnityAction onMediaReady) {
            _mediaPlayerObject.SetActive(true);
            _onMediaReady = onMediaReady;

            _mediaPlayer.Events.AddListener(OnFirstFrameReady);

            if (!System.IO.File.Exists(path)) {
                string mediaFilePath = System.IO.Path.Combine(Application.streamingAssetsPath, "Sources", "MediaOffline-Video.mov");
                return _mediaPlayer.OpenMedia(new MediaPath(mediaFilePath, MediaPathType.AbsolutePathOrURL), false);
            }
            else {
                return _mediaPlayer.OpenMedia(new MediaPath(path, MediaPathType.AbsolutePathOrURL), false);
            }
        }

        private static void OnFirstFrameReady(MediaPlayer mp, MediaPlayerEvent.EventType eventType, ErrorCode code) {
            if (eventType == MediaPlayerEvent.EventType.FirstFrameReady) {
                // The listener removes itself before the callback runs, so a new OpenMedia issued
                // inside the callback registers afresh.
                _mediaPlayer.Events.RemoveListener(OnFirstFrameReady);
                _onMediaReady?.Invoke();
            }
        }

        /// <summary>
        /// Fire-and-forget seek; use the overload with a callback to learn when seeking has
        /// finished.
        /// </summary>
        public static void SeekToFrame(int frame) {
            _mediaPlayer.Control.SeekToFrame(frame);
        }

        public static void SeekToFrame(int frame, UnityAction onFinish) {
            _onSeekFinished = onFinish;
            _mediaPlayer.Events.AddListener(OnSeekFinished);
            _mediaPlayer.Control.SeekToFrame(frame);
        }

        /// <summary>
        /// Same one-shot pattern as OnFirstFrameReady, triggered by FinishedSeeking.
        /// </summary>
        private static void OnSeekFinished(MediaPlayer mp, MediaPlayerEvent.EventType eventType, ErrorCode code) {
            if (eventType == MediaPlayerEvent.EventType.FinishedSeeking) {
                _mediaPlayer.Events.RemoveListener(OnSeekFinished);
                _onSeekFinished?.Invoke();
            }
        }

        public static Vector2Int GetVideoSize() {
            return new Vector2Int(_mediaPlayer.Info.GetVideoWidth(), _mediaPlayer.Info.GetVideoHeight());
        }

        public static float GetVideoFrameRate() {
            return _mediaPlayer.Info.GetVideoFrameRate();
        }

        public static float GetDuration() {
            return (float)_mediaPlayer.Info.GetDuration();
        }

        public static int GetDurationFrames() {
            return _mediaPlayer.Info.GetDurationFrames();
        }

        public static Texture GetTexture() {
            return _mediaPlayer.TextureProducer.GetTexture();
        }

        /// <summary>
        /// Stops, closes and hides the player; reopening goes through OpenMedia.
        /// </summary>
        public static void CloseMedia() {
            _mediaPlayer.Stop();
            _mediaPlayer.CloseMedia();
            _mediaPlayerObject.SetActive(false);
        }

        public static void Play() {
            _mediaPlayer.Play();
        }

        public static void Pause() {
            _mediaPlayer.Pause();
        }

        public static int GetCurrentFrame() {
            // Frames are counted at the timeline's TimeBase3.frameRate, not the video's own rate.
            return _mediaPlayer.Control.GetCurrentTimeFrames(TimeBase3.frameRate);
        }

        public static void OffsetFrame(int frameOffset) {
            // Moves by frameOffset frames from the current position; negative values step back.
            _mediaPlayer.Control.SeekToFrameRelative(frameOffset);
        }

        public static void SetAudioVolume(float audioVolume) {
            _audioSource.volume = audioVolume;
        }

        public static string GetFormat() {
            // Returns the player's forced-format setting as text, not a value read from the file.
            return _mediaPlayer.ForceFileFormat.ToString();
        }
    }
}
