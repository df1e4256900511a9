using RenderHeads.Media.AVProVideo;
using UnityEngine;
using VirtualStudio3.Base3;
using VirtualStudio3.Composition3;
using VirtualStudio3.Media3;
using VirtualStudio3.Timing3;
using Xunit;

public class MediaPlayerTests : SceneTest {
    /// <summary>
    /// The in frame -1 means none, which the importer turns into 0. A missing callback becomes a
    /// no-op, since the importer invokes it.
    /// </summary>
    private static MediaPlayer3 Create(MediaType3 mediaType, string path, UnityEngine.Events.UnityAction onReady = null, int inFrame = -1) {
        return MediaImporter3.CreateMediaPlayer(AddClip(CompositionClipType3.Display, mediaType, path, inFrame), onReady ?? (() => { }));
    }

    private static bool Playing(MediaPlayer3 player) => AVPro(player).Control.IsPlaying();

    private static int Frame(MediaPlayer3 player) => AVPro(player).Control.GetCurrentTimeFrames();

    [Fact]
    public void OpenImage_ShowsTheFileFlippedAtOnce_OrThePlaceholderWithTheLoadError() {
        int ready = 0;
        // An image needs no frame: its 3 by 2 texture and the ready call are there as soon as the
        // player is created.
        Texture2D texture = (Texture2D)Create(MediaType3.Image, imagePath, () => ready++).texture;
        Assert.Equal((1, 3, 2), (ready, texture.width, texture.height));
        // the file's top row, red to blue, is row 0 once flipped
        Assert.Equal(new Color(1, 0, 0, 1), texture.GetPixel(0, 0));
        Assert.Equal(new Color(0, 0, 1, 1), texture.GetPixel(2, 0));
        Assert.False(Api3.hasMediaLoadErrors);

        // A missing file still calls ready, here for the second time, and shows a 320 by 180
        // placeholder.
        texture = (Texture2D)Create(MediaType3.Image, "missing.png", () => ready++).texture;
        Assert.Equal((2, 320, 180), (ready, texture.width, texture.height));
        Assert.True(Api3.hasMediaLoadErrors);
    }

    [Fact]
    public void OpenVideo_IsReadyOnceOnTheFirstFrame_OrOpensThePlaceholderWithTheLoadError() {
        int ready = 0;
        MediaPlayer3 player = Create(MediaType3.Video, videoPath, () => ready++);
        // The first-frame event is only queued, so nothing is ready before a frame runs.
        Assert.Equal(0, ready);
        Assert.Null(player.texture);
        Program.RunFrames(1);
        Assert.Equal((1, 64, 36), (ready, player.texture.width, player.texture.height));
        // Reopening the same AVPro player raises its first frame again, yet ready stays at 1.
        AVPro(player).OpenMedia(new MediaPath(videoPath, MediaPathType.AbsolutePathOrURL), false);
        Program.RunFrames(1);
        Assert.Equal(1, ready);
        Assert.False(Api3.hasMediaLoadErrors);

        player = Create(MediaType3.Video, "missing.mov", () => ready++);
        // A missing video also needs a frame before the placeholder's size and the ready call
        // appear.
        Program.RunFrames(1);
        Assert.Equal((2, 320, 180), (ready, player.texture.width, player.texture.height));
        Assert.True(Api3.hasMediaLoadErrors);
    }

    [Fact]
    public void Timeline_PlaysOnlyActivePlayers_AndStopsThem() {
        MediaPlayer3 active = Create(MediaType3.Video, videoPath);
        MediaPlayer3 inactive = Create(MediaType3.Video, videoPath);
        Program.RunFrames(1);
        active.SetActive(true);
        inactive.SetActive(false);
        Assert.False(Playing(active));

        TimeBase3.isPlaying = true;
        ApiEvents3.onBeginPlay.Invoke(0);
        Assert.True(Playing(active));
        Assert.False(Playing(inactive));
        // While the timeline plays, deactivating a player stops it and reactivating it restarts
        // it.
        active.SetActive(false);
        Assert.False(Playing(active));
        active.SetActive(true);
        Assert.True(Playing(active));

        TimeBase3.isPlaying = false;
        ApiEvents3.onStop.Invoke(0);
        Assert.False(Playing(active));
    }

    [Fact]
    public void UpdateFrame_SeeksOnlyWhileStopped_ShiftedByInFrame() {
        // With in frame 25, UpdateFrame(10) while stopped lands on 10 + 25 = 35.
        MediaPlayer3 player = Create(MediaType3.Video, videoPath, inFrame: 25);
        Program.RunFrames(1);
        player.UpdateFrame(10);
        Assert.Equal(35, Frame(player));

        TimeBase3.isPlaying = true;
        player.SetActive(true);
        // While playing, UpdateFrame(0) does not seek, so the two frames step the video from 35 to
        // 37.
        player.UpdateFrame(0);
        Program.RunFrames(2);
        Assert.Equal(37, Frame(player));

        // SeekToFrame pauses the player and shifts by the in frame, 1 + 25 = 26, whereas
        // SeekInFrame takes 3 as it stands.
        player.SeekToFrame(1);
        Assert.Equal((false, 26), (Playing(player), Frame(player)));
        player.SeekInFrame(3);
        Assert.Equal(3, Frame(player));
    }

    [Fact]
    public void CreateMediaPlayers_OneAtATimeForActorDisplayAndOverlayClips_ThenFinishes() {
        CompositionClip3 overlay = AddClip(CompositionClipType3.Overlay, MediaType3.Image, imagePath);
        CompositionClip3 actor = AddClip(CompositionClipType3.Actor, MediaType3.Video, videoPath);
        CompositionClip3 display = AddClip(CompositionClipType3.Display, MediaType3.Video, videoPath);
        bool finished = false;
        MediaPlayerHandler3.CreateMediaPlayers(() => finished = true);
        // Nothing is created before a frame runs.
        Assert.Empty(MediaPlayerHandler3.mediaPlayers);
        // The loop is capped at 20 frames so a callback that never comes cannot hang the test.
        for (int frame = 0; frame < 20 && !finished; frame++) {
            Program.RunFrames(1);
        }
        Assert.True(finished);
        // The overlay was added first, yet players come in actor, display, overlay order.
        Assert.Equal(new[] { actor.uid, display.uid, overlay.uid }, MediaPlayerHandler3.mediaPlayers.Keys);
        Assert.True(overlay.hasMediaPlayer && actor.hasMediaPlayer && display.hasMediaPlayer);
        Assert.Equal(64, MediaPlayerHandler3.mediaPlayers[display.uid].texture.width);

        CompositionClip3 single = AddClip(CompositionClipType3.Display, MediaType3.Image, imagePath);
        // A single image player is made at once, with its texture ready without a frame.
        MediaPlayerHandler3.CreateMediaPlayer(single);
        Assert.Equal(3, MediaPlayerHandler3.mediaPlayers[single.uid].texture.width);
    }

    [Fact]
    public void RemovedPlayers_AreGone_AndNoLongerFollowTheTimeline() {
        CompositionClip3 kept = AddClip(CompositionClipType3.Actor, MediaType3.Video, videoPath);
        CompositionClip3 unused = AddClip(CompositionClipType3.Overlay, MediaType3.Video, videoPath);
        CompositionClip3 removed = AddClip(CompositionClipType3.Display, MediaType3.Image, imagePath);
        CompositionSystem3.clips.ForEach(MediaPlayerHandler3.CreateMediaPlayer);
        Program.RunFrames(1);
        MediaPlayer3 unusedPlayer = MediaPlayerHandler3.mediaPlayers[unused.uid];
        unusedPlayer.SetActive(true);
        // The unused clip leaves the composition while its player is still active.
        CompositionSystem3.clips.Remove(unused);

        MediaPlayerHandler3.RemoveUnusedMediaPlayers();
        Assert.Equal(new[] { kept.uid, removed.uid }, MediaPlayerHandler3.mediaPlayers.Keys);
        TimeBase3.isPlaying = true;
        ApiEvents3.onBeginPlay.Invoke(0);
        // The removed player, though it was active, no longer starts on the begin event.
        Assert.False(Playing(unusedPlayer));

        MediaPlayerHandler3.RemoveMediaPlayer(removed.uid);
        // An unknown uid is ignored.
        MediaPlayerHandler3.RemoveMediaPlayer("unknown");
        Assert.Equal(new[] { kept.uid }, MediaPlayerHandler3.mediaPlayers.Keys);
        MediaPlayerHandler3.Clear();
        Assert.Empty(MediaPlayerHandler3.mediaPlayers);
    }
}
