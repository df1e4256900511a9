/*
 * A clip on the composition: a uid that names and keys its player, a kind, a flag set once its
 * player exists, and its pool item.
 */
using VirtualStudio3.Media3;

namespace VirtualStudio3.Composition3 {
    public enum CompositionClipType3 { Actor, Display, Overlay }

    public class CompositionClip3 {
        public string uid;
        public CompositionClipType3 type;
        public bool hasMediaPlayer;
        public MediaPoolItem3 mediaPoolItem;
    }
}
