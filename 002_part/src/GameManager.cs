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
    /// opt_sortLevelID is used as an index into UserLevels.themeSortCodes, so it must stay within 0
    /// to 4; opt_modeLevelID is sent unchanged as the gallery "type" field.
    /// </summary>
    public int opt_sortThemeID;
    public int opt_sortLevelID;
    public int opt_modeLevelID;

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
    private static string[] themeSortCodes = new string[]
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
        form.AddField("order", themeSortCodes[GameManager.settings.opt_sortLevelID]);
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
        form.AddField("order", themeSortCodes[GameManager.settings.opt_sortLevelID]);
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
