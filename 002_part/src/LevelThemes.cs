/*
 * Fetches one page of community level themes from a web server into a shared static list, then
 * starts a thumbnail download for each theme. LoadLevelThemes resets the flags and the list, then
 * posts the player id, the sort code and an item offset. CoroutineHandler then calls
 * LoadLevelThemesComplete, which deserializes the JSON and sets galleryReady.
 * ThemeThumbailComplete puts the error image on any theme whose thumbnail fails. Callers poll
 * galleryReady and galleryErrorInternet to know the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Pathfinding.Serialization.JsonFx;

public class LevelThemes : MonoBehaviour
{
    private const int numItems = 12;
    public static IList<LevelTheme> levelThemeGallery = new List<LevelTheme>();
    /// <summary>
    /// Indexed by GameManager.settings.opt_sortThemeID. A negative setting is reset to 0, which
    /// picks the first code.
    /// </summary>
    private static string[] themeSortCodes = new string[] { "NAME ASC", "DOWNLOADS DESC", "DATE DESC", "*" };
    public static int galleryPage = 0;
    public static bool galleryReady = false;
    public static bool loadingTheme = false;
    public static bool galleryErrorInternet = false;
    public static Texture2D loadingImage = null;
    public static Texture2D errorImage = null;
    public static void LoadLevelThemes(int startIndex)
    {
        if(GameManager.settings.opt_sortThemeID < 0)
        {
            GameManager.settings.opt_sortThemeID = 0;
        }
        if(loadingImage == null)
        {
            loadingImage = (Texture2D)Resources.Load("UI/Thumbnail_Loading", typeof(Texture2D));
        }
        if (errorImage == null)
        {
            errorImage = (Texture2D)Resources.Load("UI/Thumbnail_Error", typeof(Texture2D));
        }
        galleryReady = false;
        galleryErrorInternet = false;
        // The list is replaced before the request, so callers see an empty gallery until the
        // response arrives.
        levelThemeGallery = new List<LevelTheme>();
        WWWForm form = new WWWForm();
        form.AddField("userid", GameManager.personalIdentifier);
        form.AddField("order", themeSortCodes[GameManager.settings.opt_sortThemeID]);
        // Sends an item offset rather than a page number: startIndex 2 times 12 items sends 24.
        form.AddField("page", startIndex * numItems);
        CoroutineHandler.DataConnection(form, "http://games.example/scores/get_level_themes.php", LoadLevelThemesComplete);
    }

    public static void LoadLevelThemesComplete(string data, bool success)
    {
        if (success)
        {
            // A successful response without "downloads" has no themes and leaves the list empty.
            if (data.Contains("downloads"))
            {
                levelThemeGallery = (IList<LevelTheme>)new JsonReader(data).Deserialize(typeof(IList<LevelTheme>));
                if (levelThemeGallery.Count > 0)
                {
                    foreach (LevelTheme theme in levelThemeGallery)
                    {
                        if (loadingImage != null)
                        {
                            // The loading placeholder shows while the download runs. On failure,
                            // ThemeThumbailComplete swaps in errorImage.
                            Destroy(theme.thumbnail);
                            theme.thumbnail = loadingImage;
                        }
                        else
                        {
                            Debug.Log("Loading Thumb is busted!");
                        }
                        CoroutineHandler.DataConnectionThumbnail(theme, String.Format("http://games.example/themes/THUMBNAIL_{0}.jpg", theme.filename), ThemeThumbailComplete);
                    }
                }
                else
                {
                    Debug.Log("No themes found");
                }
            }

            // Set even when the list is empty, so ready with zero items means no themes were
            // found.
            galleryReady = true;
        }
        else
        {
            galleryErrorInternet = true;
        }
    }

    /// <summary>
    /// On success the theme is left unchanged here.
    /// </summary>
    public static void ThemeThumbailComplete(string data, bool success, LevelTheme theme)
    {
        if (success)
        {
        }
        else
        {
            if (theme != null)
            {
                theme.thumbnail = errorImage;
            }
            else
            {
                Debug.Log("No theme returned :(");
            }
        }
    }

}

public class LevelTheme
{
    public int id;
    public string name;
    public string own;
    public int downloads;
    public string author;
    public string filename;
    public Texture2D thumbnail;
    public LevelTheme()
    {
        id = 0;
        name = String.Empty;
        own = "0";
        downloads = 0;
        author = String.Empty;
        filename = String.Empty;
        // A blank 64x64 RGB24 texture without mipmaps, replaced by loadingImage once the theme is
        // listed.
        thumbnail = new Texture2D(64, 64, TextureFormat.RGB24, false);
    }
}
