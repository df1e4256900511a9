/*
 * Holds the media a user has imported as MediaPoolItem3 records in a static list. Images are
 * loaded and added straight away. Videos are opened in the MediaPlayerTmp3 preview player, and
 * their item is built once the first frame is ready. File dialogs come through MediaImporter3, and
 * a null or empty path means no import. Each item gets a new GUID uid, file details and a
 * thumbnail scaled to thumbnailSize.
 */
using System.Collections.Generic;
using System.IO;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using VirtualStudio3.Composition3;

namespace VirtualStudio3.Media3 {
    /// <summary>
    /// In- and out-frames default to -1; icon and isSelected are marked NonSerialized so
    /// serializers skip them; size is repeated in width and height.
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
        [System.NonSerialized]public Texture2D icon;
        [System.NonSerialized]public bool isSelected;
        public int width;
        public int height;
    }

    public class MediaPool3 : MonoBehaviour {
        private static MediaPool3 _instance;

        /// <summary>
        /// Thumbnail dimensions in pixels, 310 by 174.
        /// </summary>
        public static Vector2Int thumbnailSize = new Vector2Int(310, 174);

        /// <summary>
        /// The imported items, in the order imported.
        /// </summary>
        public static List<MediaPoolItem3> items = new List<MediaPoolItem3>();

        private void Awake() {
            _instance = this;
        }

        private void OnDestroy() {
            _instance = null;
        }

        public static void Initialize(UnityAction onFinish) {
            // Nothing to prepare; onFinish runs synchronously.
            onFinish.Invoke();
        }

        public static void ImportImageDialog() {
            MediaImporter3.OpenFileBrowser(MediaType3.Image, (path) => {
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
            Texture2D image = MediaImporter3.LoadImage(path);
            // The loaded image supplies both the item's size and the source of its thumbnail.
            items.Add(CreateItem(MediaType3.Image, path, new Vector2Int(image.width, image.height), image));
        }

        /// <summary>
        /// Opens the file in the preview player; the item is added once its first frame is ready.
        /// </summary>
        private static void ImportVideo(string path) {
            MediaPlayerTmp3.OpenMedia(path, () => {
                // Size, frame texture and metadata are read before CloseMedia releases the player;
                // the thumbnail comes from the first ready frame.
                MediaPoolItem3 item = CreateItem(MediaType3.Video, path, MediaPlayerTmp3.GetVideoSize(), MediaPlayerTmp3.GetTexture());
                item.fps = MediaPlayerTmp3.GetVideoFrameRate();
                item.durationSeconds = MediaPlayerTmp3.GetDuration();
                item.durationFrames = MediaPlayerTmp3.GetDurationFrames();
                // Overwrites the extension-based format set in CreateItem with the player's format
                // setting.
                item.format = MediaPlayerTmp3.GetFormat();
                MediaPlayerTmp3.CloseMedia();
                // The item appears only after this callback, so it is added some time after
                // ImportVideo returns.
                items.Add(item);
            });
        }

        /// <summary>
        /// fileSize is in MiB; a 5,242,880-byte file gives 5.0. format is the extension without its
        /// dot, so "clip.mov" gives "mov".
        /// </summary>
        private static MediaPoolItem3 CreateItem(MediaType3 type, string path, Vector2Int size, Texture picture) {
            return new MediaPoolItem3 {
                type = type,
                uid = System.Guid.NewGuid().ToString(),
                originalFilePath = path,
                fileName = Path.GetFileName(path),
                fileSize = new FileInfo(path).Length / (1024f * 1024f),
                format = Path.GetExtension(path).TrimStart('.'),
                size = size,
                width = size.x,
                height = size.y,
                icon = CreateIcon((Texture2D)picture)
            };
        }

        /// <summary>
        /// The whole picture stretched into a thumbnailSize texture, nearest pixel.
        /// </summary>
        private static Texture2D CreateIcon(Texture2D picture) {
            Texture2D icon = new Texture2D(thumbnailSize.x, thumbnailSize.y);
            for (int y = 0; y < icon.height; y++) {
                for (int x = 0; x < icon.width; x++) {
                    // Nearest-pixel mapping through integer division: for a 1920x1080 picture,
                    // icon pixel (155, 87) reads source (155*1920/310, 87*1080/174) = (960, 540).
                    icon.SetPixel(x, y, picture.GetPixel(x * picture.width / icon.width, y * picture.height / icon.height));
                }
            }
            // SetPixel only changes the CPU copy; Apply uploads the pixels so the icon can be
            // drawn.
            icon.Apply();
            return icon;
        }
    }
}
