using System;
using System.IO;
using UnityEngine;
using VirtualStudio3.Media3;
using Xunit;

public class MediaPoolTests : SceneTest {
    [Fact]
    public void ImportImageDialog_AddsTheImageWithAnIcon_AndACancelAddsNothing() {
        // An empty line is a cancel.
        Console.SetIn(new StringReader(""));
        MediaPool3.ImportImageDialog();
        Assert.Empty(MediaPool3.items);

        Console.SetIn(new StringReader(imagePath));
        MediaPool3.ImportImageDialog();
        MediaPoolItem3 item = Assert.Single(MediaPool3.items);
        Assert.Equal((MediaType3.Image, "image.png", "png", 3, 2), (item.type, item.fileName, item.format, item.width, item.height));
        // The icon is 310 by 174 whatever the image size, here stretched from 3 by 2.
        Assert.Equal((310, 174), (item.icon.width, item.icon.height));
        // stretched, nearest pixel: the corners are the image's corners
        Assert.Equal(new Color(1, 1, 1, 1), item.icon.GetPixel(0, 0));
        Assert.Equal(new Color(0, 0, 1, 1), item.icon.GetPixel(309, 173));
    }

    [Fact]
    public void ImportVideoDialog_AddsTheVideoOnceItsFirstFrameIsReady_AndClosesThePreview() {
        Console.SetIn(new StringReader(videoPath));
        MediaPool3.ImportVideoDialog();
        // The video item waits for the preview's first frame.
        Assert.Empty(MediaPool3.items);
        Program.RunFrames(1);
        MediaPoolItem3 item = Assert.Single(MediaPool3.items);
        Assert.Equal((MediaType3.Video, "video.mov", 64, 36), (item.type, item.fileName, item.width, item.height));
        // At 25 fps over 2 seconds there are 2 × 25 = 50 frames.
        Assert.Equal((25f, 2f, 50), (item.fps, item.durationSeconds, item.durationFrames));
        Assert.Equal((310, 174), (item.icon.width, item.icon.height));
        Assert.False(MediaPlayerTmp3.MediaOpened);
    }

    [Fact]
    public void PreviewPlayer_ReportsTheFile_SeeksWithACallbackOnce_AndSteps() {
        int ready = 0, seeked = 0;
        MediaPlayerTmp3.OpenMedia(videoPath, () => ready++);
        Program.RunFrames(2);
        Assert.Equal((1, 64, 36, 25f, 2f, 50), (ready, MediaPlayerTmp3.GetVideoSize().x, MediaPlayerTmp3.GetVideoSize().y,
            MediaPlayerTmp3.GetVideoFrameRate(), MediaPlayerTmp3.GetDuration(), MediaPlayerTmp3.GetDurationFrames()));

        MediaPlayerTmp3.SeekToFrame(10, () => seeked++);
        Program.RunFrames(1);
        // The second seek passes no callback, so seeked stays at 1: each callback fires for its
        // own seek only once.
        MediaPlayerTmp3.SeekToFrame(20);
        Program.RunFrames(1);
        Assert.Equal(1, seeked);
        // Stepping from 20 by -1 gives 19 at once, without a frame.
        MediaPlayerTmp3.OffsetFrame(-1);
        Assert.Equal(19, MediaPlayerTmp3.GetCurrentFrame());
    }

    [Fact]
    public void Initialize_CallsBack() {
        bool called = false;
        MediaPool3.Initialize(() => called = true);
        Assert.True(called);
    }

    [Fact]
    public void ImportAudioDialog_LogsThatItIsNotImplemented() {
        StringWriter output = new StringWriter();
        // The stub's Debug.Log writes to the console, so redirecting output captures the log line.
        Console.SetOut(output);
        MediaPool3.ImportAudioDialog();
        Assert.Contains("not implemented", output.ToString());
    }
}
