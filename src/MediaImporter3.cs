using System.IO;
using FileDialogs;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using VirtualStudio3.Composition3;

namespace VirtualStudio3.Media3 {
    public static class MediaImporter3 {
        /// <summary>
        /// Builds a clip's player as its prefab would be: an object named after the clip's uid with a
        /// child "Media Player" that holds the AVPro player and its audio, then opens the clip's file.
        /// </summary>
        public static MediaPlayer3 CreateMediaPlayer(CompositionClip3 clip, UnityAction onMediaReady) {
            GameObject playerObject = new GameObject(clip.uid);
            GameObject mediaPlayerObject = new GameObject("Media Player");
            mediaPlayerObject.transform.SetParent(playerObject.transform);
            mediaPlayerObject.AddComponent<MediaPlayer>();
            mediaPlayerObject.AddComponent<AudioSource>();
            MediaPlayer3 mediaPlayer = playerObject.AddComponent<MediaPlayer3>();
            MediaPoolItem3 item = clip.mediaPoolItem;
            mediaPlayer.inFrame = item.inFrame == -1 ? 0 : item.inFrame;
            if (item.type == MediaType3.Image) {
                mediaPlayer.OpenImage(item.originalFilePath, onMediaReady);
            }
            else if (item.type == MediaType3.Video) {
                mediaPlayer.OpenVideo(item.originalFilePath, onMediaReady);
            }
            return mediaPlayer;
        }

        public static Texture2D LoadImage(string filePath) {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(filePath));
            return texture;
        }

        /// <summary>
        /// A new texture with the rows in reverse order.
        /// </summary>
        public static Texture2D FlipImage(Texture texture, bool destroyOriginal) {
            Texture2D original = (Texture2D)texture;
            Texture2D flipped = new Texture2D(original.width, original.height);
            for (int y = 0; y < original.height; y++) {
                for (int x = 0; x < original.width; x++) {
                    flipped.SetPixel(x, original.height - 1 - y, original.GetPixel(x, y));
                }
            }
            flipped.Apply();
            if (destroyOriginal) {
                Object.Destroy(original);
            }
            return flipped;
        }

        /// <summary>
        /// Hands on the chosen path; a cancel hands on "".
        /// </summary>
        public static void OpenFileBrowser(MediaType3 type, UnityAction<string> onFinish) {
            string[] extensions = type == MediaType3.Image ? new[] { "png", "jpg", "jpeg" } : new[] { "mov", "mp4" };
            onFinish.Invoke(OpenFileDialog.Show("Import " + type, extensions));
        }
    }
}
