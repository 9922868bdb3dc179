/*
 * Loads the user's images from the data folder: a PNG or JPEG found by its trimmed name becomes a
 * Texture2D named after the file, and a sprite where the UI needs one.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class UIManager : MonoBehaviour
{
    private static readonly string[] extensions = { ".png", ".jpg" };

    /// <summary>
    /// Returns null when the folder holds no such image.
    /// </summary>
    public Texture2D TryGetImage(string folder, string name)
    {
        TryGetImage(folder, name, out Texture2D image);
        return image;
    }

    public bool TryGetImage(string folder, string name, out Texture2D image)
    {
        image = null;
        foreach (string extension in extensions)
        {
            string path = Path.Combine(folder, name.Trim() + extension);
            if (File.Exists(path))
            {
                image = LoadImage(path);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every image of the folder; none when the folder is missing.
    /// </summary>
    public Texture2D[] TryGetImages(string folder)
    {
        List<Texture2D> images = new List<Texture2D>();
        if (!Directory.Exists(folder)) return images.ToArray();

        foreach (string file in Directory.GetFiles(folder))
        {
            if (System.Array.IndexOf(extensions, Path.GetExtension(file).ToLower()) >= 0)
            {
                images.Add(LoadImage(file));
            }
        }
        return images.ToArray();
    }

    private Texture2D LoadImage(string path)
    {
        Texture2D image = new Texture2D(2, 2);
        image.LoadImage(File.ReadAllBytes(path));
        image.name = Path.GetFileNameWithoutExtension(path);
        return image;
    }

    public Sprite Texture2DToSprite(Texture2D texture)
    {
        if (!texture) return null;
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
