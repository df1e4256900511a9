using System.Collections.Generic;
using System.Linq;

namespace VirtualStudio3.Composition3 {
    public static class CompositionSystem3 {
        public static List<CompositionClip3> clips = new List<CompositionClip3>();

        /// <summary>
        /// The clips of that type, in order.
        /// </summary>
        public static List<CompositionClip3> GetClips(CompositionClipType3 type) {
            return clips.Where(clip => clip.type == type).ToList();
        }
    }
}
