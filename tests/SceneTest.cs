using System;
using System.IO;
using RenderHeads.Media.AVProVideo;
using VirtualStudio3.Base3;
using VirtualStudio3.Composition3;
using VirtualStudio3.Media3;
using VirtualStudio3.Timing3;
using Xunit;

// The scripts keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on a new scene, built as the example builds it, with the static state emptied.
public abstract class SceneTest {
    protected static readonly string imagePath = Path.Combine(AppContext.BaseDirectory, "Data", "image.png");
    protected static readonly string videoPath = Path.Combine(AppContext.BaseDirectory, "Data", "video.mov");

    protected SceneTest() {
        MediaPlayerHandler3.Clear();
        CompositionSystem3.clips.Clear();
        MediaPool3.items.Clear();
        Api3.hasMediaLoadErrors = false;
        TimeBase3.isPlaying = false;
        Program.BuildScene();
    }

    // A clip of the file, put on the composition.
    protected static CompositionClip3 AddClip(CompositionClipType3 type, MediaType3 mediaType, string path, int inFrame = -1) {
        MediaPoolItem3 item = new MediaPoolItem3 { type = mediaType, originalFilePath = path, inFrame = inFrame };
        CompositionClip3 clip = new CompositionClip3 { uid = Guid.NewGuid().ToString(), type = type, mediaPoolItem = item };
        CompositionSystem3.clips.Add(clip);
        return clip;
    }

    protected static MediaPlayer AVPro(MediaPlayer3 player) {
        return player.GetComponentInChildren<MediaPlayer>();
    }
}
