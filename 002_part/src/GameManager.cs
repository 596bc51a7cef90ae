/*
 * Holds the game's option and statistic defaults in Settings, and the static code that fetches
 * shared user levels from the level server into gallery and favourites lists. LoadGallery and
 * LoadPlaylist reset the shared flags and list, then post a form with sort order, mode type and
 * row offset to CoroutineHandler.DataConnection. The matching Complete callback turns the JSON
 * reply into UserLevel objects. It gives each one a cached PNG from persistentDataPath, or the
 * loading image plus a download request. Favourite add and remove requests reload the page the
 * server names in its reply. galleryReady and galleryErrorInternet report the outcome of whichever
 * load ran last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Plain option container: a mix of public fields and auto-properties, all given explicit defaults
/// by the constructor.
/// </summary>
public class Settings
{
    #region Fields

    public string opt_imagePath = string.Empty;
    public string opt_playername = string.Empty;
    public string opt_levelname = string.Empty;
    public string opt_levelnameMP = string.Empty;
    public string opt_levelnameMH = string.Empty;
    public string playerCountryCode = string.Empty;
    public string opt_selectedTheme = string.Empty;
    /// <summary>
    /// Starts at -1, unlike the other int options, which start at 0.
    /// </summary>
    public int opt_selectedThemeID = -1;
    /// <summary>
    /// opt_sortLevelID is used as an index into UserLevels.levelSortCodes, so it must stay within 0
    /// to 4; opt_modeLevelID is sent unchanged as the gallery "type" field.
    /// </summary>
    public int opt_sortThemeID;
    public int opt_sortLevelID;
    public int opt_modeLevelID;
    /// <summary>
    /// Screen class for GUI scaling: below 0 or 0 a small phone screen (GUI drawn at 1.66x), 1 a
    /// larger phone (1.2x), 2 or more a large screen drawn unscaled and taken as an iPad retina
    /// (GameManager.isIpadRetina, the level editor at 2x on 1024x768). The default 1 suits the
    /// 800x600 window.
    /// </summary>
    public int opt_retina = 1;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Assigns every option a default, e.g. 800x600 windowed, music volume 0.4 and effects volume
    /// 1.0. The stat_bonus_* properties are not assigned here and keep the language default of 0.
    /// </summary>
    public Settings()
    {
        opt_dropFX = true;
        opt_dropFX_Active = false;
        opt_quality = Quality.GoodComputer;
        opt_imagePath = string.Empty;
        opt_playername = string.Empty;
        opt_soundfx = true;
        opt_music = true;
        opt_levelname = string.Empty;
        opt_levelnameMP = string.Empty;
        opt_levelnameMH = string.Empty;
        opt_levelNumber = 0;
        opt_levelNumberMP = 0;
        opt_levelNumberMH = 0;
        opt_resolution = 0;
        opt_resolutionWidth = 800;
        opt_resolutionHeight = 600;
        opt_resolutionFS = false;
        opt_cameraOrth = false;
        opt_firstLevel = true;
        opt_firstKill = true;
        opt_firstMultiplier = true;
        opt_firstLifeLost = true;
        opt_firstWaveDiff = true;
        opt_firstPlayerSpawn = true;
        opt_firstPurchase = true;
        opt_firstMayhem = true;
        opt_firstInfo = true;
        opt_firstTeams = true;
        opt_firstTeamBalance = true;
        opt_mouseSpeed = Speed.Normal;
        opt_gameMode = GameModes.Classic;
        opt_playMode = PlayModes.Defense;
        opt_versus = Versus.Computer;
        opt_skinpack = SkinPacks.BlueRed;
        opt_visuals = VisualFeatures.Normal;
        opt_difficulty = Difficulty.Chicken;
        opt_invertScroll = false;
        opt_autoScore = false;
        lastNews = 0;
        stat_earned = 0;
        stat_kills = 0;
        stat_multiplier10 = 0;
        stat_multiplier5 = 0;
        stat_bought = 0;
        opt_numNetworkPlayers = 4;
        opt_networkFillAI = true;
        opt_colorMan1 = 0;
        opt_colorMan2 = 1;
        opt_textureMan1 = 0;
        opt_textureMan2 = 0;
        opt_numSkirmishWaves = 0;
        opt_numMayhemWaves = 0;
        opt_set60hz = false;
        opt_teams = false;
        opt_showUIInfo = false;
        opt_nonStopWaves = false;
        opt_selectedTheme = string.Empty;
        opt_selectedThemeID = -1;
        opt_sortThemeID = 0;
        opt_sortLevelID = 0;
        opt_modeLevelID = 0;
        opt_defenseTowerPlacement = 0;
        opt_skirmishTowerPlacement = 0;
        opt_volumeMusic = 0.4f;
        opt_volumeSFX = 1.0f;
        opt_defaultMusicTitle = 0;
        opt_defaultMusicDefense = 1;
        opt_defaultMusicSkirmish = 2;
        opt_defaultMusicMayhem = 3;
        opt_runBackground = false;
        opt_firstLevelEditor = true;
    }

    #endregion Constructors

    /// <summary>
    /// Persists the options; the same save as GameManager.SaveSettings, which writes the one
    /// Settings instance the game holds in GameManager.settings.
    /// </summary>
    public void Save()
    {
        GameManager.SaveSettings();
    }

    #region Properties

    public bool opt_dropFX
    {
        get;
        set;
    }

    public bool opt_dropFX_Active
    {
        get;
        set;
    }

    public bool opt_soundfx
    {
        get;
        set;
    }

    public bool opt_music
    {
        get;
        set;
    }

    public int opt_levelNumber
    {
        get;
        set;
    }

    public int opt_levelNumberMP
    {
        get;
        set;
    }

    public int opt_levelNumberMH
    {
        get;
        set;
    }

    public int opt_resolution
    {
        get;
        set;
    }

    public int opt_resolutionWidth
    {
        get;
        set;
    }

    public int opt_resolutionHeight
    {
        get;
        set;
    }

    public bool opt_resolutionFS
    {
        get;
        set;
    }

    public bool opt_cameraOrth
    {
        get;
        set;
    }

    public bool opt_firstLevel
    {
        get;
        set;
    }

    public bool opt_firstKill
    {
        get;
        set;
    }

    public bool opt_firstMultiplier
    {
        get;
        set;
    }

    public bool opt_firstLifeLost
    {
        get;
        set;
    }

    public bool opt_firstWaveDiff
    {
        get;
        set;
    }

    public bool opt_firstPlayerSpawn
    {
        get;
        set;
    }

    public bool opt_firstPurchase
    {
        get;
        set;
    }

    public bool opt_firstLevelEditor
    {
        get;
        set;
    }

    public bool opt_firstInfo
    {
        get;
        set;
    }

    public bool opt_firstMayhem
    {
        get;
        set;
    }

    public bool opt_firstTeams
    {
        get;
        set;
    }

    public bool opt_firstTeamBalance
    {
        get;
        set;
    }

    public Speed opt_mouseSpeed
    {
        get;
        set;
    }

    public GameModes opt_gameMode
    {
        get;
        set;
    }

    public PlayModes opt_playMode
    {
        get;
        set;
    }

    public Versus opt_versus
    {
        get;
        set;
    }

    public SkinPacks opt_skinpack
    {
        get;
        set;
    }

    public VisualFeatures opt_visuals
    {
        get;
        set;
    }

    public Difficulty opt_difficulty
    {
        get;
        set;
    }

    public bool opt_invertScroll
    {
        get;
        set;
    }

    public bool opt_autoScore
    {
        get;
        set;
    }

    public Quality opt_quality
    {
        get;
        set;
    }

    public int stat_multiplier5
    {
        get;
        set;
    }

    public int stat_multiplier10
    {
        get;
        set;
    }

    public int stat_kills
    {
        get;
        set;
    }

    public int stat_bought
    {
        get;
        set;
    }

    public int stat_earned
    {
        get;
        set;
    }

    /// <summary>
    /// Unlike the other counters, this and the next two bonus counters are not set in the
    /// constructor; they start at 0 because that is the int default.
    /// </summary>
    public int stat_bonus_destroy
    {
        get;
        set;
    }

    public int stat_bonus_heal
    {
        get;
        set;
    }

    public int stat_bonus_freeze
    {
        get;
        set;
    }

    public bool opt_showUIInfo
    {
        get;
        set;
    }

    public bool opt_nonStopWaves
    {
        get;
        set;
    }

    public int lastNews
    {
        get;
        set;
    }

    public int opt_numNetworkPlayers
    {
        get;
        set;
    }

    public bool opt_networkFillAI
    {
        get;
        set;
    }

    public int opt_colorMan1
    {
        get;
        set;
    }

    public int opt_textureMan1
    {
        get;
        set;
    }

    public int opt_colorMan2
    {
        get;
        set;
    }

    public int opt_textureMan2
    {
        get;
        set;
    }

    public int opt_numSkirmishWaves
    {
        get;
        set;
    }

    public int opt_numMayhemWaves
    {
        get;
        set;
    }

    public bool opt_set60hz
    {
        get;
        set;
    }

    public bool opt_teams
    {
        get;
        set;
    }

    public bool opt_runBackground
    {
        get;
        set;
    }

    public int opt_defenseTowerPlacement
    {
        get;
        set;
    }

    public int opt_skirmishTowerPlacement
    {
        get;
        set;
    }

    public int opt_defaultMusicTitle
    {
        get;
        set;
    }

    public int opt_defaultMusicDefense
    {
        get;
        set;
    }

    public int opt_defaultMusicSkirmish
    {
        get;
        set;
    }

    public int opt_defaultMusicMayhem
    {
        get;
        set;
    }

    /// <summary>
    /// Volumes are floats; the defaults are 0.4 for music and 1.0 for effects.
    /// </summary>
    public float opt_volumeMusic
    {
        get;
        set;
    }

    public float opt_volumeSFX
    {
        get;
        set;
    }

    #endregion Properties
}

/// <summary>
/// All members are static, so the gallery state is shared by every caller whether or not a
/// component instance exists.
/// </summary>
public class UserLevels : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Replaced by a new list at the start of every gallery load, and again by the deserialized
    /// list when the reply arrives.
    /// </summary>
    public static IList<UserLevel> userLevelGallery = new List<UserLevel>();
    public static IList<UserLevel> userLevelPlaylist = new List<UserLevel>();
    public static IList<UserLevel> tempList = new List<UserLevel>();
    /// <summary>
    /// Holds copies made by AddToLocalPlaylist, unique by id; it is never touched by the server
    /// calls.
    /// </summary>
    public static List<UserLevel> localPlaylist = new List<UserLevel>();
    /// <summary>
    /// galleryPage and playlistPage are sent as "index" by the favourite requests, so the server
    /// can name the page to reload.
    /// </summary>
    public static int galleryPage = 0;
    public static int playlistPage = 0;

    /// <summary>
    /// Shared by both gallery and playlist loads: set false when a request starts and true on any
    /// successful reply, even an empty one.
    /// </summary>
    public static bool galleryReady = false;
    public static bool loadingLevel = false;
    public static bool galleryErrorInternet = false;
    /// <summary>
    /// loadingImage and errorImage are loaded from Resources on first use. Every level waiting for
    /// a download shares the same loadingImage texture.
    /// </summary>
    public static Texture2D loadingImage = null;
    public static Texture2D errorImage = null;

    public static UserLevel selectedUserLevel = null;

    /// <summary>
    /// Page size: a page index is turned into a row offset, e.g. page 2 sends 2 * 12 = 24.
    /// </summary>
    private const int numItems = 12;
    public static bool refreshLists = false;

    /// <summary>
    /// Sent verbatim as the "order" field, chosen by opt_sortLevelID (0 sorts by name, 1 by
    /// downloads, 2 by date, 3 by rating, 4 sends "*").
    /// </summary>
    private static string[] levelSortCodes = new string[]
	{
		"NAME ASC",
		"DOWNLOADS DESC, NAME ASC",
		"DATE DESC, NAME ASC",
		"RATING DESC, NAME ASC",
		"*"
	};

    #endregion Fields

    /// <summary>
    /// Needs selectedUserLevel to be non-null. Scans localPlaylist for the same id and adds a copy
    /// only if none matches, so adding twice leaves one entry. The copy has no thumbnail.
    /// </summary>
    public static void AddToLocalPlaylist()
    {
        bool found = false;
        for (int i = 0; i < localPlaylist.Count; i++)
        {
            if (localPlaylist[i].id == selectedUserLevel.id)
            {
                found = true;
            }
        }
        if (!found)
        {
            localPlaylist.Add(new UserLevel(selectedUserLevel));
        }
    }

    /// <summary>
    /// Requests one page of the public gallery; startIndex is a page number, not a row.
    /// </summary>
    public static void LoadGallery( int startIndex )
    {
        // Negative sort ids are reset to 0 before use as an array index; values above 4 are not.
        if (GameManager.settings.opt_sortLevelID < 0) GameManager.settings.opt_sortLevelID = 0;

        if (loadingImage == null)
        { 
            loadingImage = (Texture2D)Resources.Load("UI/Thumbnail_Loading", typeof(Texture2D));
        }
        if (errorImage == null)
        {
            errorImage = (Texture2D)Resources.Load("UI/Thumbnail_Error", typeof(Texture2D));
        }
        // Flags and list are cleared before the request, so readers see an empty, not-ready
        // gallery until LoadGalleryComplete runs.
        galleryReady = false;
        galleryErrorInternet = false;
        userLevelGallery = new List<UserLevel>();
        WWWForm form = new WWWForm();
        form.AddField( "userid", GameManager.personalIdentifier );
        form.AddField("order", levelSortCodes[GameManager.settings.opt_sortLevelID]);
        form.AddField("type", GameManager.settings.opt_modeLevelID.ToString());
        form.AddField("page", (startIndex * numItems));
        CoroutineHandler.DataConnection( form,
                                        "http://levels.example/scores/get_user_level_gallery.php",
                                         LoadGalleryComplete);
    }

    /// <summary>
    /// Callback for the gallery request. On success it parses the reply and sets galleryReady. On
    /// failure it only sets galleryErrorInternet, leaving the empty list from LoadGallery in place.
    /// </summary>
    public static void LoadGalleryComplete( string data, bool success )
    {
        if( success )
        {
            // Only a reply containing "downloads" is parsed as level records. Any other successful
            // reply still marks the gallery ready, with an empty list.
            if( data.Contains("downloads") )
            {
                // The reply is deserialized as a JSON array of UserLevel, replacing the list
                // wholesale.
                userLevelGallery = (IList<UserLevel>)new Pathfinding.Serialization.JsonFx.JsonReader(data).Deserialize(typeof(IList<UserLevel>));
                if( userLevelGallery.Count > 0 )
                {
                    foreach( UserLevel level in userLevelGallery )
                    {
                        // Download the Level Thumbnail
                        string path = string.Format("{0}/{1}.png", Application.persistentDataPath, level.id);
                        // The cache file name is the level id, e.g. id 57 reads 57.png. LoadImage
                        // fills the texture already held in thumbnail, so that texture must exist
                        // when the reply is parsed.
                        if (File.Exists(path))
                        {
                            level.thumbnail.LoadImage(File.ReadAllBytes(path));
                        }
                        else
                        {
                            // The shared placeholder is assigned by reference. The level, its
                            // thumbnail URL and LevelThumbailComplete are then handed to the
                            // download helper.
                            if ( loadingImage != null )
                            {
                                Destroy( level.thumbnail );
                                level.thumbnail = loadingImage;
                            }
                            else
                            {
                                Debug.Log("Loading Thumb is busted!");
                            }
                            CoroutineHandler.DataConnectionLevelThumbnail( level, string.Format("http://levels.example/scores/levels/thumbs/{0}.jpg", level.id), LevelThumbailComplete );
                        }
                    }
                }
                else
                {
                    Debug.Log("No levels found");
                }
            }

            galleryReady = true;
        }
        else
        {
            D.Log( "Error: " + data );
            galleryErrorInternet = true;
        }
    }

    /// <summary>
    /// Empties the gallery before a search page opens, so no earlier results or flags show.
    /// </summary>
    public static void ClearGalleryForSearch()
    {
        userLevelGallery = new List<UserLevel>();
        galleryReady = false;
        galleryErrorInternet = false;
    }

    /// <summary>
    /// Same steps as LoadGallery, but asks for the levels whose name (or, with byAuthor, whose
    /// author) matches term; the reply fills the gallery through LoadGalleryComplete.
    /// </summary>
    public static void SearchOnline( string term, bool byAuthor, int page )
    {
        if (GameManager.settings.opt_sortLevelID < 0) GameManager.settings.opt_sortLevelID = 0;

        if (loadingImage == null)
        { 
            loadingImage = (Texture2D)Resources.Load("UI/Thumbnail_Loading", typeof(Texture2D));
        }
        if (errorImage == null)
        {
            errorImage = (Texture2D)Resources.Load("UI/Thumbnail_Error", typeof(Texture2D));
        }
        ClearGalleryForSearch();
        WWWForm form = new WWWForm();
        form.AddField( "userid", GameManager.personalIdentifier );
        form.AddField("order", levelSortCodes[GameManager.settings.opt_sortLevelID]);
        form.AddField("type", GameManager.settings.opt_modeLevelID.ToString());
        form.AddField("page", (page * numItems));
        form.AddField("term", term);
        form.AddField("author", byAuthor ? 1 : 0);
        CoroutineHandler.DataConnection( form,
                                        "http://levels.example/scores/search_user_levels.php",
                                         LoadGalleryComplete);
    }

    /// <summary>
    /// Same steps as LoadGallery, but it fetches the player's favourites into userLevelPlaylist and
    /// sets the same galleryReady and galleryErrorInternet flags. Unlike LoadGallery it does not
    /// reset a negative opt_sortLevelID.
    /// </summary>
    public static void LoadPlaylist( int startIndex )
    {
        if (loadingImage == null)
        { 
            loadingImage = (Texture2D)Resources.Load("UI/Thumbnail_Loading", typeof(Texture2D));
        }
        if (errorImage == null)
        {
            errorImage = (Texture2D)Resources.Load("UI/Thumbnail_Error", typeof(Texture2D));
        }
        galleryReady = false;
        galleryErrorInternet = false;
        userLevelPlaylist = new List<UserLevel>();
        WWWForm form = new WWWForm();
        form.AddField( "userid", GameManager.personalIdentifier );
        form.AddField("order", levelSortCodes[GameManager.settings.opt_sortLevelID]);
        form.AddField("type", GameManager.settings.opt_modeLevelID.ToString());
        form.AddField("page", (startIndex * numItems));
        CoroutineHandler.DataConnection( form,
                                        "http://levels.example/scores/get_user_level_favourites.php",
                                         LoadPlaylistComplete );
    }

    /// <summary>
    /// Mirrors LoadGalleryComplete for the favourites list, with the same cache-or-download
    /// handling of thumbnails.
    /// </summary>
    public static void LoadPlaylistComplete( string data, bool success )
    {
        if( success )
        {
            if( data.Contains("downloads") )
            {
                userLevelPlaylist = (IList<UserLevel>)new Pathfinding.Serialization.JsonFx.JsonReader(data).Deserialize(typeof(IList<UserLevel>));
                if( userLevelPlaylist.Count > 0 )
                {
                    foreach( UserLevel level in userLevelPlaylist )
                    {
                        // Download the Level Thumbnail
                        string path = string.Format("{0}/{1}.png", Application.persistentDataPath, level.id);
                        if (File.Exists(path))
                        {
                            level.thumbnail.LoadImage(File.ReadAllBytes(path));
                        }
                        else
                        {
                            if ( loadingImage != null )
                            {
                                Destroy( level.thumbnail );
                                level.thumbnail = loadingImage;
                            }
                            else
                            {
                                Debug.Log("Loading Thumb is busted!");
                            }
                            CoroutineHandler.DataConnectionLevelThumbnail( level, string.Format("http://levels.example/scores/levels/thumbs/{0}.jpg", level.id), LevelThumbailComplete );
                        }
                    }
                }
                else
                {
                    Debug.Log("No levels found");
                }
            }

            galleryReady = true;
        }
        else
        {
            D.Log( "Error: " + data );
            galleryErrorInternet = true;
        }
    }

    /// <summary>
    /// On success it only logs. On failure it replaces the level's thumbnail with the shared error
    /// image, so the placeholder does not stay on screen; a null level is only logged.
    /// </summary>
    public static void LevelThumbailComplete( string data, bool success, UserLevel level )
    {
        if( success )
        {
            D.Log( string.Format( "Thumnail for Theme {0} - Loaded Successfully", level.name ) );
        }
        else if (level != null)
        {
            Debug.Log( string.Format("Error: {0}", level.name) );
            level.thumbnail = errorImage;
        }
        else
        {
            D.Log( "No level returned :(" );
        }
    }

    /// <summary>
    /// Same handling as LevelThumbailComplete, but for the feature image.
    /// </summary>
    public static void LevelFeatureComplete( string data, bool success, UserLevel level )
    {
        if( success )
        {
            D.Log( string.Format( "Feature Image for Theme {0} - Loaded Successfully", level.name ) );
        }
        else if (level != null)
        {
            Debug.Log( string.Format("Error: {0}", level.name) );
            level.feature = errorImage;
        }
        else
        {
            D.Log( "No level returned :(" );
        }
    }

    /// <summary>
    /// The gallery page index rides along so FavouritesComplete can reload the page the player was
    /// on.
    /// </summary>
    public static void AddToFavourite( UserLevel level )
    {
        WWWForm form = new WWWForm();
        form.AddField( "userid", GameManager.personalIdentifier );
        form.AddField( "id", level.id );
        form.AddField( "action", "ADD" );
        form.AddField( "index", UserLevels.galleryPage );
        CoroutineHandler.DataConnection( form,
                                        "http://levels.example/scores/user_level_favourites.php",
                                         FavouritesComplete );
    }

    /// <summary>
    /// Sends the playlist page, because a removal is followed by reloading the favourites list.
    /// </summary>
    public static void RemoveFromFavourite( UserLevel level )
    {
        WWWForm form = new WWWForm();
        form.AddField( "userid", GameManager.personalIdentifier );
        form.AddField( "id", level.id );
        form.AddField( "action", "REM" );
        form.AddField( "index", UserLevels.playlistPage );
        CoroutineHandler.DataConnection( form,
                                        "http://levels.example/scores/user_level_favourites.php",
                                         FavouritesComplete );
    }

    /// <summary>
    /// Expects a reply of the form "ACTION|page". For example "ADD|2" reloads gallery page 2 (row
    /// offset 24), and "REM|0" reloads the first favourites page. A reply without a "|" part, or
    /// with a non-numeric page, throws.
    /// </summary>
    public static void FavouritesComplete( string data, bool success )
    {
        if( success )
        {
            // Splits on the first character of the one-character string, i.e. the '|' char.
            string[] values = data.Split("|"[0]);
            if( values[0] == "ADD" )
            {
                LoadGallery( System.Convert.ToInt32(values[1]) );
            }
            else if( values[0] == "REM" )
            {
                LoadPlaylist( System.Convert.ToInt32(values[1]) );
            }

            // Any successful reply clears the current selection, whichever action it names.
            if( UserLevels.selectedUserLevel != null )
            {
                selectedUserLevel = null;
            }
        }
    }
}

/// <summary>
/// One shared level as sent by the server; the public field names are the JSON keys the reader
/// fills.
/// </summary>
public class UserLevel
{
    #region Constructors

    /// <summary>
    /// Defaults describe an unsaved level: id -1, status 1 and the running game version.
    /// </summary>
    public UserLevel()
    {
        id = -1;
        name = string.Empty;
        own = 0;
        downloads = 0;
        rating = 0;
        author = string.Empty;
        leveldata = string.Empty;
        placementdata = string.Empty;
        date = string.Empty;
        status = 1;
        version = GameManager.version;
        type = 0;
        favourite = false;

        // A blank 150x100 RGB24 texture without mipmaps, created so a cached PNG can be loaded
        // straight into it.
        thumbnail = new Texture2D(150, 100, TextureFormat.RGB24, false);
        feature = null;
    }

    /// <summary>
    /// Copies the data fields but not date, and sets both textures to null, so a copy never shares
    /// a texture with its source.
    /// </summary>
    public UserLevel( UserLevel from )
    {
        id = from.id;
        name = from.name;
        own = from.own;
        downloads = from.downloads;
        rating = from.rating;
        author = from.author;
        leveldata = from.leveldata;
        placementdata = from.placementdata;
        status = from.status;
        version = from.version;
        type = from.type;
        favourite = from.favourite;

        thumbnail = null;
        feature = null;
    }

    #endregion Constructors

    #region Fields

    /// <summary>
    /// Used as the duplicate key for the local playlist, the cached thumbnail file name, the
    /// download URL and the favourite request id.
    /// </summary>
    public int id;
    public string name;
    public int own;
    public int downloads;
    public int rating;
    public int status;
    public string author;
    public Texture2D thumbnail;
    public Texture2D feature;
    public string leveldata;
    public string placementdata;
    public float version;
    public int type;
    public bool favourite;
    public string date;

    #endregion Fields
}

/// <summary>
/// Global session state shared by every scene: the options, the players of the match and the
/// local one, the game phase, the per-match flags and the shutter layout. All static, so it lives
/// for the whole run; the options are kept in PlayerPrefs between runs.
/// </summary>
public static class GameManager
{
    #region Fields

    /// <summary>
    /// Sent with every score, rating and level to the servers; a level saved here records it.
    /// </summary>
    public static float version = 2.0f;
    /// <summary>
    /// Photon game version: only players with the same one see each other's rooms.
    /// </summary>
    public static string networkVersion = "2.0";
    /// <summary>
    /// Beta builds read the news from the test address.
    /// </summary>
    public static bool isBeta = false;
    public static bool isAndroid = false;
    /// <summary>
    /// platformID indexes both these names (sent with saved levels) and the icons in
    /// _NetworkManager.platforms, in the same order. Set by SetupPlatforms.
    /// </summary>
    public static string[] platformNames = new string[] { "PC", "MAC", "LINUX", "IOS", "ANDROID" };
    public static int platformID = 0;

    public static Settings settings = new Settings();
    public static State GameState;
    public static GameObject menuObject;
    /// <summary>
    /// Set once the menu has loaded scores, medals and achievements, so it does so only once.
    /// </summary>
    public static bool allLoaded = false;
    public static int newsItemCount = 0;

    /// <summary>
    /// The players of the match by player index, the lobby's by Photon slot, and the local
    /// player, which is also an entry of connectionList.
    /// </summary>
    public static Dictionary<int, ConnectionDetails> connectionList = new Dictionary<int, ConnectionDetails>();
    public static Dictionary<int, ConnectionDetails> preConnectionList = new Dictionary<int, ConnectionDetails>();
    public static ConnectionDetails connectionDetails;
    public static int m_playerid = 0;
    /// <summary>
    /// Live score of each player by index; the level makes it one per player for Mayhem.
    /// </summary>
    public static int[] score = new int[2];

    // Per-match values, cleared by ResetGameSettings
    /// <summary>
    /// The newest enemy type met in this match (-1 none), for the new-enemy card.
    /// </summary>
    public static int firstEnemyIndex = -1;
    /// <summary>
    /// Best kill multiplier so far; a higher one earns its MULTIPLIER_n achievement.
    /// </summary>
    public static int highestMultiplier = 1;
    // "This tutorial pop-up is showing now" flags; the settings' opt_first* say whether it is due
    public static bool show_firstLevel = false;
    public static bool show_firstKill = false;
    public static bool show_firstMultiplier = false;
    public static bool show_firstLifeLost = false;
    public static bool show_firstWaveDiff = false;
    public static bool show_firstPlayerSpawn = false;
    public static bool show_firstPurchase = false;
    public static bool show_firstMayhem = false;
    public static bool show_firstTeams = false;
    public static bool show_firstTeamBalance = false;
    public static bool show_firstInfo = false;

    /// <summary>
    /// Cubes a player starts a Defense or Skirmish match with when the level gives fewer than 25.
    /// </summary>
    public static int testStartResources = 100;

    // Screen layout: the middle of the screen and the closed y positions of the two shutters
    public static bool isIpadRetina = false;
    public static float midPosition = 0f;
    public static float boxAmount = 0f;
    public static float topClosed = 0f;
    public static float bottomClosed = 0f;

    /// <summary>
    /// The downloaded level theme texture (null for the built-in one) and the player's photo,
    /// loaded from settings.opt_imagePath.
    /// </summary>
    public static Texture2D customTheme = null;
    public static Texture2D opt_photo = null;

    // Online play
    public static bool networkCancel = false;
    /// <summary>
    /// Password of a private room ("" for a public one), part of the room name.
    /// </summary>
    public static string networkPassword = string.Empty;
    public static bool internetIssues = false;
    public static bool joiningPrivateRoom = false;
    public static bool joiningPrivateRoomFailed = false;
    /// <summary>
    /// Seconds the failed-to-join message stays up.
    /// </summary>
    public static float joiningPrivateRoomFailedTimer = 0f;
    /// <summary>
    /// The player's rank, disconnect count and disconnect score as the rating server reports them.
    /// </summary>
    public static int skirmishRank = 0;
    public static int disconnectTimes = 0;
    public static int disconnectScore = 0;

    private const string personalIdentifierKey = "PersonalIdentifier";
    private static string m_personalIdentifier = null;
    private const string settingsKey = "Settings.";

    // Frame rate and run time of the current level
    private static float levelStartTime = 0f;
    private static int fpsFrames = 0;
    private static float fpsTime = 0f;
    private static float fps = 0f;

    #endregion Fields

    #region Properties

    /// <summary>
    /// This device's id on the servers ("userid") and in rooms: made once, then kept in
    /// PlayerPrefs, so scores, levels and favourites stay the player's across runs.
    /// </summary>
    public static string personalIdentifier
    {
        get
        {
            if (string.IsNullOrEmpty(m_personalIdentifier))
            {
                m_personalIdentifier = PlayerPrefs.GetString(personalIdentifierKey, string.Empty);
                if (m_personalIdentifier.Length == 0)
                {
                    m_personalIdentifier = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(personalIdentifierKey, m_personalIdentifier);
                    PlayerPrefs.Save();
                }
            }
            return m_personalIdentifier;
        }
    }

    /// <summary>
    /// The last news item the player has seen, kept with the settings.
    /// </summary>
    public static int lastNews
    {
        get { return settings.lastNews; }
        set { settings.lastNews = value; }
    }

    #endregion Properties

    /// <summary>
    /// Picks this machine's platform.
    /// </summary>
    public static void SetupPlatforms()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.OSXPlayer: platformID = 1; break;
            case RuntimePlatform.LinuxPlayer: platformID = 2; break;
            case RuntimePlatform.IPhonePlayer: platformID = 3; break;
            case RuntimePlatform.Android: platformID = 4; break;
            default: platformID = 0; break;
        }
        isAndroid = platformID == 4;
    }

    /// <summary>
    /// Fills settings from PlayerPrefs: every public field and property of Settings that was
    /// saved; the rest keep their defaults. Also loads the player's photo.
    /// </summary>
    public static void LoadSettings()
    {
        settings = new Settings();
        foreach (System.Reflection.FieldInfo field in typeof(Settings).GetFields())
        {
            if (PlayerPrefs.HasKey(settingsKey + field.Name))
            {
                field.SetValue(settings, ReadSetting(field.Name, field.FieldType));
            }
        }
        foreach (System.Reflection.PropertyInfo property in typeof(Settings).GetProperties())
        {
            if (property.CanWrite && PlayerPrefs.HasKey(settingsKey + property.Name))
            {
                property.SetValue(settings, ReadSetting(property.Name, property.PropertyType), null);
            }
        }

        opt_photo = null;
        if (settings.opt_imagePath.Length > 0 && File.Exists(settings.opt_imagePath))
        {
            opt_photo = new Texture2D(2, 2);
            opt_photo.LoadImage(File.ReadAllBytes(settings.opt_imagePath));
        }
    }

    /// <summary>
    /// Writes every public field and property of settings to PlayerPrefs.
    /// </summary>
    public static void SaveSettings()
    {
        foreach (System.Reflection.FieldInfo field in typeof(Settings).GetFields())
        {
            WriteSetting(field.Name, field.FieldType, field.GetValue(settings));
        }
        foreach (System.Reflection.PropertyInfo property in typeof(Settings).GetProperties())
        {
            if (property.CanWrite)
            {
                WriteSetting(property.Name, property.PropertyType, property.GetValue(settings, null));
            }
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Strings and floats are stored as such; bools, enums and ints as ints.
    /// </summary>
    private static object ReadSetting(string name, Type type)
    {
        string key = settingsKey + name;
        if (type == typeof(string)) return PlayerPrefs.GetString(key);
        if (type == typeof(float)) return PlayerPrefs.GetFloat(key);
        if (type == typeof(bool)) return PlayerPrefs.GetInt(key) != 0;
        if (type.IsEnum) return Enum.ToObject(type, PlayerPrefs.GetInt(key));
        return PlayerPrefs.GetInt(key);
    }

    private static void WriteSetting(string name, Type type, object value)
    {
        string key = settingsKey + name;
        if (type == typeof(string)) PlayerPrefs.SetString(key, (string)value ?? string.Empty);
        else if (type == typeof(float)) PlayerPrefs.SetFloat(key, (float)value);
        else if (type == typeof(bool)) PlayerPrefs.SetInt(key, (bool)value ? 1 : 0);
        else PlayerPrefs.SetInt(key, Convert.ToInt32(value));
    }

    /// <summary>
    /// Clears what the last match left in the statics before a new one: scores, the newest enemy,
    /// the best multiplier and the tutorial pop-ups.
    /// </summary>
    public static void ResetGameSettings()
    {
        score = new int[Mathf.Max(2, connectionList.Count)];
        firstEnemyIndex = -1;
        highestMultiplier = 1;
        show_firstLevel = false;
        show_firstKill = false;
        show_firstMultiplier = false;
        show_firstLifeLost = false;
        show_firstWaveDiff = false;
        show_firstPlayerSpawn = false;
        show_firstPurchase = false;
        show_firstMayhem = false;
        show_firstTeams = false;
        show_firstTeamBalance = false;
        show_firstInfo = false;
    }

    /// <summary>
    /// Whether the player name can go on the leaderboards: not empty, no spaces at either end,
    /// and none of the characters that separate fields in player, room and score records.
    /// </summary>
    public static bool CheckName()
    {
        string name = settings.opt_playername;
        if (string.IsNullOrEmpty(name) || name.Trim() != name)
        {
            return false;
        }
        return name.IndexOfAny(new char[] { '|', ',', ':', '@', '\'' }) < 0;
    }

    public static bool canSFX()
    {
        return settings.opt_soundfx && settings.opt_volumeSFX > 0f;
    }

    /// <summary>
    /// Starts the level's run timer and frame counter.
    /// </summary>
    public static void fpsStart()
    {
        levelStartTime = Time.time;
        fpsFrames = 0;
        fpsTime = 0f;
    }

    /// <summary>
    /// Called every frame of the level: the frame rate over the last second.
    /// </summary>
    public static void fpsCounter()
    {
        fpsFrames++;
        fpsTime += Time.deltaTime;
        if (fpsTime >= 1f)
        {
            fps = fpsFrames / fpsTime;
            fpsFrames = 0;
            fpsTime = 0f;
        }
    }
}
