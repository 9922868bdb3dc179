// Test helpers: start a scene through the example's host, find its parts, make image files.
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Scene
{
    public const string Options = "Canvas/HiddenDetails/Options/Viewport/Content/";

    public static string NewDataFolder() => Directory.CreateTempSubdirectory().FullName;

    /// <summary>Starts the program on that scene and lets the first-start scene check finish.</summary>
    public static Host Start(string scene, string data = null)
    {
        Host host = new Host(scene, data ?? NewDataFolder());
        Host.Wait(0.5f);
        return host;
    }

    public static T Get<T>(string path) => Host.Find(path).GetComponent<T>();

    public static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    /// <summary>The start of a PNG file: enough for its width and height to be read.</summary>
    public static void Png(string folder, string name, int width = 20, int height = 10)
    {
        Directory.CreateDirectory(folder);
        byte[] data = new byte[33];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(data, 0);
        data[18] = (byte)(width >> 8); data[19] = (byte)width;
        data[22] = (byte)(height >> 8); data[23] = (byte)height;
        File.WriteAllBytes(Path.Combine(folder, name + ".png"), data);
    }
}
