/*
 * Shows either a still image or a video for one composition clip, and exposes the current picture
 * through texture. The open methods set the media type and report readiness through a callback.
 * Images report at once. Videos store the callback and run it once, on the player's
 * FirstFrameReady event. Playback then follows the global timeline: onBeginPlay starts an active
 * player and onStop stops it. While the timeline is not playing, UpdateFrame seeks the player to
 * each relative frame, offset by inFrame.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using VirtualStudio3.Base3;
using VirtualStudio3.Composition3;
using VirtualStudio3.Timing3;

namespace VirtualStudio3.Media3 {
    public class MediaPlayer3 : MonoBehaviour {
        [SerializeField] private MediaPlayer _mediaPlayer;
        [SerializeField] private AudioSource _audioSource;

        /// <summary>
        /// Offset added to timeline-relative frames in SeekToFrame; with inFrame 30, relative frame
        /// 10 seeks to media frame 40.
        /// </summary>
        public int inFrame;
        public bool isActive;

        private UnityAction _onMediaReady;
        /// <summary>
        /// Armed by OpenVideo and cleared when the ready callback runs, so the callback fires once
        /// per open.
        /// </summary>
        private bool _sendFirstFrameReady;
        /// <summary>
        /// Last relative frame passed to UpdateFrame.
        /// </summary>
        private int _relativeFrame;
        [SerializeField] private Texture _imageTexture;
        private MediaType3 _mediaType;

        /// <summary>
        /// For video, the texture is fetched from the player's texture producer on each read; any
        /// type other than Image or Video yields null.
        /// </summary>
        public Texture texture => _mediaType switch {
            MediaType3.Image => _imageTexture,
            MediaType3.Video => _mediaPlayer.TextureProducer.GetTexture(),
            _ => null
        };

        /// <summary>
        /// Listeners added here are removed in OnDestroy, so the static timeline events stop
        /// calling this component once it is destroyed.
        /// </summary>
        private void Awake() {
            ApiEvents3.onBeginPlay.AddListener(OnBeginPlay);
            ApiEvents3.onStop.AddListener(OnStop);

            _mediaPlayer.Events.AddListener(OnMediaPlayerEvent);
        }

        private void OnDestroy() {
            ApiEvents3.onBeginPlay.RemoveListener(OnBeginPlay);
            ApiEvents3.onStop.RemoveListener(OnStop);

            _mediaPlayer.Events.RemoveListener(OnMediaPlayerEvent);
        }

        private void OnStop(int frame) {
            _mediaPlayer.Control.Stop();
        }

        /// <summary>
        /// Only the first FirstFrameReady after OpenVideo is forwarded; later ones for the same
        /// open are ignored.
        /// </summary>
        private void OnMediaPlayerEvent(MediaPlayer mp, MediaPlayerEvent.EventType eventType, ErrorCode code) {
            if (eventType == MediaPlayerEvent.EventType.FirstFrameReady) {
                if (_sendFirstFrameReady) {
                    OnFirstFrameReady();
                }
            }
        }

        private void OnFirstFrameReady() {
            // The flag is cleared before the callback runs, so the callback fires once even if
            // more events follow.
            _sendFirstFrameReady = false;
            _onMediaReady?.Invoke();
        }

        private void OnBeginPlay(int frame) {
            if (isActive) {
                // Skips Play when the player is already running, so an active player is not
                // restarted.
                if (!_mediaPlayer.Control.IsPlaying()) {
                    _mediaPlayer.Control.Play();
                }
            }
        }

        public void SetActive(bool active) {
            isActive = active;
            // When the timeline is not playing, neither branch touches the player.
            if (isActive) {
                if (TimeBase3.isPlaying) {
                    _mediaPlayer.Control.Play();
                }
            }
            if (!isActive) {
                if (TimeBase3.isPlaying) {
                    _mediaPlayer.Control.Pause();
                }
                //! else Settled at correct frame in UpdateFrame() below
            }
        }

        public void UpdateFrame(int relativeFrame) {
            _relativeFrame = relativeFrame;
            // During playback the player runs by itself; only while stopped is it driven frame by
            // frame by seeking.
            if (!TimeBase3.isPlaying) {
                SeekToFrame(_relativeFrame);
            }
        }

        public void SeekToFrame(int frame) {
            //! Seems to work much better when we stop before we seek
            if (_mediaPlayer.Control.IsPlaying()) {
                _mediaPlayer.Stop();
            }
            // Target frame includes inFrame, unlike SeekInFrame.
            _mediaPlayer.Control.SeekToFrame(frame + inFrame);
        }

        /// <summary>
        /// The ready callback is invoked synchronously before returning, whether or not the file
        /// exists.
        /// </summary>
        public void OpenImage(string filePath, UnityAction onMediaReady) {
            _mediaType = MediaType3.Image;
            // A missing file sets the global load-error flag and shows the "MediaOffline" resource
            // instead.
            if (!System.IO.File.Exists(filePath)) {
                Api3.hasMediaLoadErrors = true;
                _imageTexture = Resources.Load<Texture2D>("MediaOffline");
                _imageTexture = MediaImporter3.FlipImage(_imageTexture, false);
            }
            else {
                _imageTexture = MediaImporter3.LoadImage(filePath);
                _imageTexture = MediaImporter3.FlipImage(_imageTexture, true);
            }
            onMediaReady.Invoke();
        }

        /// <summary>
        /// Returns the result of OpenMedia; the ready callback arrives later through
        /// OnMediaPlayerEvent.
        /// </summary>
        public bool OpenVideo(string filePath, UnityAction onMediaReady) {
            _mediaType = MediaType3.Video;
            _mediaPlayer.gameObject.SetActive(true);
            _onMediaReady = onMediaReady;
            _sendFirstFrameReady = true;
            // A missing file sets the global error flag and opens the offline placeholder video
            // from streaming assets.
            if (!System.IO.File.Exists(filePath)) {
                Api3.hasMediaLoadErrors = true;
                string mediaFilePath = System.IO.Path.Combine(Application.streamingAssetsPath, "Sources", "MediaOffline-Video.mov");
                return _mediaPlayer.OpenMedia(new MediaPath(mediaFilePath, MediaPathType.AbsolutePathOrURL), false);
            }
            else {
                return _mediaPlayer.OpenMedia(new MediaPath(filePath, MediaPathType.AbsolutePathOrURL), false);
            }
        }

        /// <summary>
        /// Seeks to the absolute frame given, with no inFrame offset and without stopping first.
        /// </summary>
        public void SeekInFrame(int frame) {
            _mediaPlayer.Control.SeekToFrame(frame);
        }

        public void SetAudioMixerGroup(UnityEngine.Audio.AudioMixerGroup mixerGroup) {
            _audioSource.outputAudioMixerGroup = mixerGroup;
        }
    }
}
