using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using VirtualStudio3.Composition3;
using VirtualStudio3.UI3;

namespace VirtualStudio3.Media3 {
    /// <summary>
    /// Describes one imported file; inFrame and outFrame default to -1.
    /// </summary>
    public class MediaPoolItem3 {
        public int inFrame = -1;
        public int outFrame = -1;
        public float audioVolume = 1f;
        public MediaType3 type;
        public string uid;
        public string customName;
        public string originalFilePath;
        public string fileName;
        public float fileSize;
        public Vector2Int size;
        public float fps;
        public string format;
        public float durationSeconds;
        public int durationFrames;
        /// <summary>
        /// Icon and selection are runtime state and are left out of serialization.
        /// </summary>
        [System.NonSerialized]public Texture2D icon;
        [System.NonSerialized]public bool isSelected;
        public int width;
        public int height;
    }

    public class MediaPool3 : MonoBehaviour {
        private static MediaPool3 _instance;

        /// <summary>
        /// Thumbnail size in pixels, a 310 by 174 preview.
        /// </summary>
        public static Vector2Int thumbnailSize = new Vector2Int(310, 174);

        private void Awake() {
            _instance = this;
        }

        private void OnDestroy() {
            _instance = null;
        }

        public static void Initialize(UnityAction onFinish) {
        }

        public static void ImportImageDialog() {
            MediaImporter3.OpenFileBrowser(MediaType3.Image, (path) => {
                // An empty or null path means the dialog was cancelled, so nothing is imported.
                if (string.IsNullOrEmpty(path)) {
                    return;
                }
                ImportImage(path);
            });
        }

        public static void ImportVideoDialog() {
            MediaImporter3.OpenFileBrowser(MediaType3.Video, (path) => {
                if (string.IsNullOrEmpty(path)) {
                    return;
                }
                ImportVideo(path);
            });
        }

        public static void ImportAudioDialog() {
            Debug.Log("<color=red>ImportAudioDialog() not implemented yet</color>");
        }

        private static void ImportImage(string path) {
        }

        private static void ImportVideo(string path) {
        }
    }
}
