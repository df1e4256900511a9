// The start: plays Unity's part. It builds the scene, runs the frame loop through the Unity stand-in
// and presses the studio's buttons in turn; each of the two dialogs reads a path.
using System;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using VirtualStudio3.Base3;
using VirtualStudio3.Composition3;
using VirtualStudio3.Media3;
using VirtualStudio3.Timing3;

public static class Program {
    // The scene that the scripts expect, as Unity would load it.
    public static void BuildScene() {
        // Unity defers destruction to the end of the frame and removes the object, but this stub
        // only runs OnDestroy at once and marks the components destroyed. Passing a texture or any
        // other non-component object does nothing here.
        new GameObject("Media Pool").AddComponent<MediaPool3>();
        new GameObject("Media Player Handler").AddComponent<MediaPlayerHandler3>();
        // The preview object gets its child's player and audio before its own component is added.
        // AddComponent fills that component's empty serialized component fields only from what
        // already exists on the object and beneath it.
        GameObject tmp = new GameObject("Media Player Tmp");
        GameObject tmpPlayer = new GameObject("Media Player");
        tmpPlayer.transform.SetParent(tmp.transform);
        tmpPlayer.AddComponent<MediaPlayer>();
        tmpPlayer.AddComponent<AudioSource>();
        tmp.AddComponent<MediaPlayerTmp3>();
    }

    public static void RunFrames(int count) {
        for (int i = 0; i < count; i++) {
            MonoBehaviour.RunFrame();
        }
    }

    public static void Main() {
        BuildScene();
        MediaPool3.Initialize(() => Console.WriteLine("Media pool initialized"));
        MediaPool3.ImportImageDialog();
        MediaPool3.ImportVideoDialog();
        RunFrames(2);
        Console.WriteLine($"Media pool: {MediaPool3.items.Count} items");
        foreach (MediaPoolItem3 item in MediaPool3.items) {
            Console.WriteLine($"  {item.fileName}: {item.type} {item.width}x{item.height}, {item.fps} fps, {item.durationSeconds} s, "
                + $"{item.durationFrames} frames, format {item.format}, icon {item.icon.width}x{item.icon.height}");
            // Each item becomes a Display clip that reuses the item's uid, and that uid later keys
            // the clip's player.
            CompositionSystem3.clips.Add(new CompositionClip3 { uid = item.uid, type = CompositionClipType3.Display, mediaPoolItem = item });
        }

        bool created = false;
        MediaPlayerHandler3.CreateMediaPlayers(() => created = true);
        // Players are made one at a time over several frames, so frames run until the handler
        // calls back.
        while (!created) {
            MonoBehaviour.RunFrame();
        }
        foreach (var (uid, player) in MediaPlayerHandler3.mediaPlayers) {
            Console.WriteLine($"Player {uid}: texture {player.texture.width}x{player.texture.height}");
            player.SetActive(true);
        }
        Console.WriteLine($"Media load errors: {Api3.hasMediaLoadErrors}");

        // The time base is marked playing before the begin event, as the tests do, so that active
        // players start.
        TimeBase3.isPlaying = true;
        ApiEvents3.onBeginPlay.Invoke(0);
        RunFrames(5);
        TimeBase3.isPlaying = false;
        ApiEvents3.onStop.Invoke(5);
        foreach (var (uid, player) in MediaPlayerHandler3.mediaPlayers) {
            // Once stopped, UpdateFrame seeks to timeline frame 10 shifted by the item's in frame.
            player.UpdateFrame(10);
            MediaPlayer mediaPlayer = player.GetComponentInChildren<MediaPlayer>();
            Console.WriteLine($"Player {uid}: playing {mediaPlayer.Control.IsPlaying()}, frame {mediaPlayer.Control.GetCurrentTimeFrames()}");
        }

        MediaPlayerHandler3.Clear();
        Console.WriteLine($"Players left: {MediaPlayerHandler3.mediaPlayers.Count}");
    }
}
