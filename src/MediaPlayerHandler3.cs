/*
 * Keeps a static registry of per-clip media players, keyed by clip uid, for actor, display and
 * overlay clips. Players are built through MediaImporter3. Bulk creation runs as a coroutine on
 * the scene instance, so the handler's Awake must have run before CreateMediaPlayers is called.
 * The removal methods destroy player game objects and drop their entries. RemoveUnusedMediaPlayers
 * keeps only the uids of clips that still exist.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using VirtualStudio3.Composition3;

namespace VirtualStudio3.Media3 {
    public class MediaPlayerHandler3 : MonoBehaviour {
        /// <summary>
        /// Set in Awake; CreateMediaPlayers dereferences it, so it needs a live handler in the
        /// scene.
        /// </summary>
        private static MediaPlayerHandler3 _instance;
        /// <summary>
        /// Static, so entries outlive any handler instance until Clear or removal.
        /// </summary>
        public static Dictionary<string, MediaPlayer3> mediaPlayers = new Dictionary<string, MediaPlayer3>();

        private void Awake() {
            _instance = this;
        }

        private void OnDestroy() {
            _instance = null;
        }

        /// <summary>
        /// Passes a no-op ready callback and registers the player at once without waiting for
        /// media; an existing entry under the same uid is replaced in the dictionary.
        /// </summary>
        public static void CreateMediaPlayer(CompositionClip3 clip) {
            MediaPlayer3 mediaPlayer = MediaImporter3.CreateMediaPlayer(clip, () => { });
            clip.hasMediaPlayer = true;
            mediaPlayers[clip.uid] = mediaPlayer;
        }

        public static void CreateMediaPlayers(UnityAction onFinish) {
            _instance.StartCoroutine(_instance.IeCreateMediaPlayers(onFinish));
        }

        /// <summary>
        /// Clips are created one at a time: each waits, a frame per check, until its ready callback
        /// sets done, and only then is the next one created. If a callback never fires, the
        /// coroutine keeps waiting and onFinish is not called.
        /// </summary>
        private IEnumerator IeCreateMediaPlayers(UnityAction onFinish) {
            List<CompositionClip3> clips = new List<CompositionClip3>();
            clips.AddRange(CompositionSystem3.GetClips(CompositionClipType3.Actor));
            clips.AddRange(CompositionSystem3.GetClips(CompositionClipType3.Display));
            clips.AddRange(CompositionSystem3.GetClips(CompositionClipType3.Overlay));
            bool done = false;
            foreach (CompositionClip3 clip in clips) {
                // Reset for each clip because every lambda captures this single variable.
                done = false;
                MediaPlayer3 mediaPlayer = MediaImporter3.CreateMediaPlayer(clip, () => {
                    done = true;
                });
                while (!done) {
                    yield return null;
                }
                clip.hasMediaPlayer = true;
                mediaPlayers[clip.uid] = mediaPlayer;
                // Yields one extra frame between clips and once more before onFinish.
                yield return null;
            }
            yield return null;

            onFinish?.Invoke();
        }

        /// <summary>
        /// An unknown uid is a no-op; the null check also catches players already destroyed, since
        /// Unity objects compare equal to null after destruction.
        /// </summary>
        public static void RemoveMediaPlayer(string uid) {
            if (mediaPlayers.ContainsKey(uid)) {
                if (mediaPlayers[uid] != null) {
                    Destroy(mediaPlayers[uid].gameObject);
                }
                mediaPlayers.Remove(uid);
            }
        }

        public static void RemoveUnusedMediaPlayers() {
            List<string> keeps = new List<string>();
            keeps.AddRange(CompositionSystem3.GetClips(CompositionClipType3.Actor).Select(clip => clip.uid));
            keeps.AddRange(CompositionSystem3.GetClips(CompositionClipType3.Display).Select(clip => clip.uid));
            keeps.AddRange(CompositionSystem3.GetClips(CompositionClipType3.Overlay).Select(clip => clip.uid));
            // Keys are copied first because removing from a Dictionary while enumerating it
            // throws.
            List<string> keys = new List<string>(mediaPlayers.Keys);
            foreach (string key in keys) {
                // Any registered uid not belonging to a current actor, display or overlay clip is
                // destroyed and dropped.
                if (!keeps.Contains(key)) {
                    if (mediaPlayers[key] != null && mediaPlayers[key].gameObject != null) {
                        Destroy(mediaPlayers[key].gameObject);
                    }
                    if (mediaPlayers[key] != null) {
                        Destroy(mediaPlayers[key]);
                    }
                    mediaPlayers.Remove(key);
                }
            }
        }

        /// <summary>
        /// Destroys every live player object, then empties the registry.
        /// </summary>
        public static void Clear() {
            foreach (MediaPlayer3 mediaPlayer in mediaPlayers.Values) {
                if (mediaPlayer != null) {
                    Destroy(mediaPlayer.gameObject);
                }
            }
            mediaPlayers.Clear();
        }
    }
}
