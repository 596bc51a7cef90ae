/*
 * Runs an in-game level editor in which a grid of tile objects is built fresh or rebuilt from a
 * serialized level string, changed each frame through mouse raycasts and keyboard shortcuts, and
 * drawn with an immediate-mode GUI of panels and tool buttons. Saving turns the tiles and specials
 * into a pipe-separated string and then starts a chain: TakeScreenshot writes and uploads
 * thumbnails, UploadThumbComplete starts SaveUserLevel, and SaveUserLevelComplete closes the save.
 * Publishing first runs MapLevel, which rescans the A* graph and checks paths from raised tiles,
 * spawners, locations and extra bases to the first base. Update, OnGUI and the coroutines share
 * boolean flags such as screenShot, savingLevel, pathfinding and the panel flags, and these block
 * input while a modal panel or an asynchronous step is active.
 */
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Awake must run before any other member is used, because it sets the static instance, caches both
/// cameras and fixes the logical screen size that every GUI rectangle is laid out against.
/// </summary>
public class LevelGenerator : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently woken editor; EditUserLevel reads the
    /// special prefabs through it.
    /// </summary>
    public static LevelGenerator inst;
    /// <summary>
    /// Update acts on Sculpt, Drop, Base, Erase and Placement, and OnGUI draws tool buttons for the
    /// same five plus None.
    /// </summary>
    public enum EditorModes { None, Sculpt, Move, Drop, Erase, Lift, Base, Spawn, Bonus, Placement }
    public enum UIModes { Main, Load, Save, Test, New, Edit, Play }
    public enum SculptModes { Up, Down }
    public enum DropModes { Drop, Up, Down }
    public enum BaseModes { Player, Enemy }
    public GUISkin guiSkin;
    public float brushRadius = 1;
    public AstarPath Astar;
    public TextAsset firstUseText;

    /// <summary>
    /// Logical GUI size used for every layout rectangle; on a retina iPad it is pinned to 1024x768
    /// because OnGUI then scales GUI.matrix by 2.
    /// </summary>
    int sHeight = 0;
    int sWidth = 0;

    /// <summary>
    /// Level size in tiles, kept as floats; the new-level panel clamps both between minWidthHeight
    /// and 25, and EditUserLevel overwrites them from the saved header.
    /// </summary>
    float width = 13;
    float height = 13;
    /// <summary>
    /// Lower bound for width and height; the new-level panel sets it to 13 for level type 2 and to
    /// 9 otherwise.
    /// </summary>
    float minWidthHeight = 9;

    public int brushMode = 1;

    /// <summary>
    /// A mask of -1 has every bit set, so the selection raycast hits colliders on all layers unless
    /// the inspector narrows it.
    /// </summary>
    public LayerMask selectionMask = -1;

    public GameObject gradientBackground;
    public UserLevel currentLevel;
    public Transform cameraNull;
    public Texture2D[] arrows;

    public Transform _Grid;
    public Transform _Navlinks;
    public Transform navLink;
    public Seeker seeker;
    public Transform cubeTile;
    public Transform cubeBase;
    public Transform cubeSpawn;
    public Transform cubeTower;
    public Transform cubeSniper;
    public Transform cubeBonus;
    public Transform brush;
    public bool randomiseHeight = false;
    public Transform groundCollider;
    public Collider lastTile;
    private RaycastHit rayHit;
    private RaycastHit rayHitOld;
    public UIModes uiMode = UIModes.Main;

    public EditorModes editorMode = EditorModes.None;

    public SculptModes sculptMode = SculptModes.Up;

    public DropModes dropMode = DropModes.Drop;

    public BaseModes baseMode = BaseModes.Player;

    /// <summary>
    /// Index into levelTypes (0 defense, 1 skirmish, 2 mayhem); it is copied into currentLevel.type
    /// on creation and decides whether the placement tool is offered.
    /// </summary>
    public int levelType = 0;

    /// <summary>
    /// Editable terrain tiles parented under this object; ClearCurrentLevel and NewLevel empty it,
    /// and the save routines serialize it in order.
    /// </summary>
    public List<Tile> tiles = new List<Tile>();
    public List<Special> specials = new List<Special>();

    /// <summary>
    /// Filled by EditUserLevel from saved entries of type 99, 98 and 96; PUBLISH and MapLevel check
    /// their counts and take bases[0] as the target of every path test.
    /// </summary>
    public List<Transform> bases = new List<Transform>();
    public List<Transform> spawners = new List<Transform>();
    public List<Transform> locations = new List<Transform>();

    /// <summary>
    /// x holds the camera pitch, clamped to 0..50 degrees, and y holds the yaw; the pitch also
    /// widens the field of view by 0.3 degrees per degree.
    /// </summary>
    Vector2 levelAngle = Vector2.zero;

    string[] modeStringsDef = new string[] {" - ", "SCULPT", "UP & DOWN", "BLUE BASE", "RED BASE", "BONUS POS"};
    string[] modeStringsVS = new string[] { " - ", "SCULPT", "UP & DOWN", "BLUE BASE", "RED BASE", "BONUS POS", "PLACEMENT"};
    string[] levelTypes = new string[] {"DEFENSE", "SKIRMISH", "MAYHEM"};
    /// <summary>
    /// Indexed directly by currentLevel.status in the level-details box, so a status has to lie in
    /// 0..4.
    /// </summary>
    string[] states = new string[] {"PUBLIC", "NOT PLAYABLE", "PRIVATE","PENDING","REJECTED"};
    /// <summary>
    /// Static level lists that outlive this component; GetLevel searches userLevelList by id, and
    /// LoadUserLevels replaces it on every fetch.
    /// </summary>
    public static IList<UserLevel> tempLevelList = new List<UserLevel>();
    public static List<UserLevel> userLevelList = new List<UserLevel>();

    /// <summary>
    /// Blocklists and the server list of names already taken; CheckUserName and CheckLevelName
    /// compare against these uppercased.
    /// </summary>
    private static List<string> BadWords = new List<string>();
    private static List<string> BadUserNames = new List<string>();
    private static List<string> TakenNames = new List<string>();

    /// <summary>
    /// True when the cached level list may be stale; the LOAD button fetches again only while it is
    /// set.
    /// </summary>
    private bool needsRefresh = true;
    private string deleteError = string.Empty;
    private Ray ray;

    private string newLevelName = string.Empty;
    private bool showRename = false;
    private bool showExitPanel = false;
    private bool showDeletePanel = false;
    private bool showNewLevelPanel = false;
    private bool showLoadLevelPanel = false;
    private bool showLoadLevelPanel_Internet = false;
    private bool showPathfindingOK = false;
    private bool levelEdited = false;
    private bool showSaveWarning = false;
    public string tileInfo = string.Empty;
    public string errorMessage = string.Empty;
    public string goodMessage = string.Empty;
    /// <summary>
    /// Navigation link objects spawned by MapLevel for the current path test, in the same order as
    /// the tiles that produced them.
    /// </summary>
    private List<Transform> links = new List<Transform>();
    private bool loadingLevels = false;
    private bool showPublish = false;
    private bool screenShot = false;
    private bool savingLevel = false;
    private bool publishError = false;
    private bool updatingGround = false;
    private bool deletingLevel = false;
    private bool editAll = false;
    private bool processAll = false;
    private bool fixThumbs = false;

    private string pathfindingMessage = string.Empty;
    private string currentLevelName = string.Empty;
    private string pathfindingMessageExtra = string.Empty;
    private Vector2 scrollPos = Vector2.zero;
    private Vector3 cameraDefaultPos = Vector3.zero;
    private float cameraDefaultFOV = 33;
    private float cameraZoom = 0;
    public Transform editorBlock;
    private Transform currentLink = null;
    private bool waitingForPathCompletion = false;
    /// <summary>
    /// Index of the link MapLevel is testing; OnGUI shows it as "position n of m".
    /// </summary>
    private int linkCheck = 0;
    private bool pathfinding = false;
    private bool testError = false;
    /// <summary>
    /// One Path object reused for every query: created once with NNConstraint.None, then Reset for
    /// each later start and end pair.
    /// </summary>
    private Path p;
    /// <summary>
    /// Per-frame zoom factor chosen in CheckPinch: 2 for the perspective camera and 0.3 for the
    /// orthographic one.
    /// </summary>
    private float pinchAmount = 0.1f;
    private float rotSpeed = 1.0f;

    private CamType throwCamera;
    private bool throwingCamera = false;
    private Camera normalCamera = null;
    private Camera orthCamera = null;
    private GameObject cameraGO = null;
    public GameObject cameraOrthGO = null;

    /// <summary>
    /// Orthographic size at the start of a pinch range; zooming may shrink the size by up to 3.5
    /// below it.
    /// </summary>
    private float orthographicStartSize = 0;
    /// <summary>
    /// How far the orthographic camera may pan from centre; it equals how far the camera is zoomed
    /// in, so a fully zoomed-out view cannot pan.
    /// </summary>
    private float cameraMoveDistance = 0;
    private float cameraStartRotation = 0;
    private Vector3 cameraOrthStartPos = Vector3.zero;
    private float cameraZoomFOV = 0;
    private float currentPinch = 0;
    private float oldPinch = 0;
    private ZoomState zState;
    private float zoomAmount = 0;

    //######################## START ######################//
    void Awake()
    {
        inst = this;
        // The main camera's starting z offset is kept here before any zoom changes it.
        cameraZoom = Camera.main.transform.localPosition.z;
        editorBlock.gameObject.SetActive(false);

        normalCamera = Camera.main;
        cameraGO = normalCamera.gameObject;
        orthCamera = cameraOrthGO.GetComponent<Camera>();
        cameraOrthStartPos = orthCamera.transform.position;
        levelAngle = cameraNull.localEulerAngles;

        // Retina iPads lay out the GUI at half resolution and scale it by 2 in OnGUI, so the
        // logical size is fixed instead of read from Screen.
        if (GameManager.isIpadRetina)
        {
            sHeight = 768;
            sWidth = 1024;
        }
        else
        {
            sWidth = Screen.width;
            sHeight = Screen.height;
        }

        // Fills the blocklists and requests the taken names now, so name checks have data by the
        // time the new-level panel opens.
        LoadBadWords();
    }

    void Start()
    {
        // The brush is flattened to 0.01 in y and sized by brushRadius on x and z.
        brush.localScale = new Vector3(brushRadius, 0.01f, brushRadius);
        // Forced so the ground collider matches the default 13x13 size before any level exists.
        UpdateGround(true);

        //Load level?
        if (UserLevels.selectedUserLevel != null)
        {
            // A level picked in another scene is appended to the list that GetLevel searches,
            // otherwise EditUserLevel could not find it by id.
            userLevelList.Add(UserLevels.selectedUserLevel);
            EditUserLevel(UserLevels.selectedUserLevel.id);
        }

    }

    //######################## EDITOR INPUT ######################//
    void Update()
    {
        // While any modal panel, save, test or screenshot is active, the highlight is cleared and
        // the whole method returns, so keyboard shortcuts are ignored too.
        if (screenShot || deletingLevel || showRename || showExitPanel || publishError || showNewLevelPanel || showLoadLevelPanel || showLoadLevelPanel_Internet || pathfinding || savingLevel)
        {
            if (rayHitOld.collider != null)
                rayHitOld.collider.gameObject.SendMessage("hilight", false);
            return;
        }
            
        // Pinch zoom runs before the raycast, so it works whether or not the pointer is over a
        // tile.
        ZoomCamera();
            
        //## SELECTING TILES
        ray = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
        // Only colliders on selectionMask within 100 units count; a miss falls through to camera
        // rotation.
        if (Physics.Raycast(ray, out rayHit, 100, selectionMask))
        {
            //## TILE SELECTION
            brush.position = new Vector3(Mathf.Round(rayHit.point.x * 1) / 1, Mathf.Round(rayHit.point.y * 1) / 1, Mathf.Round(rayHit.point.z * 1) / 1);
            rayHit.collider.gameObject.SendMessage("hilight", true);
            editorBlock.position = rayHit.collider.transform.position;
            editorBlock.gameObject.SetActive(true);

            // Highlight moves with the pointer: the old collider is unlit only when a different
            // one is hit, and rayHitOld then tracks the current hit.
            if (rayHitOld.collider != rayHit.collider)
            {
                if (rayHitOld.collider != null)
                    rayHitOld.collider.gameObject.SendMessage("hilight", false);
                rayHitOld = rayHit;
            }

            //## TILE CLICKED ##/
            if (Input.GetMouseButton(0) && lastTile != rayHit.collider)
            {
                lastTile = rayHit.collider;

                //## DO TASK ##/
                switch (editorMode)
                {
                    // By this point rayHitOld has been updated to the current hit, so the message
                    // reaches the tile under the pointer.
                    case EditorModes.Sculpt:
                        if (sculptMode == SculptModes.Up) //Sculpt up
                        {
                            rayHitOld.collider.SendMessage("Push", 1f);
                        }
                        else if (sculptMode == SculptModes.Down) //Sculpt down
                        {
                            rayHitOld.collider.SendMessage("Push", -1f);
                        }
                        break;
                    case EditorModes.Drop:
                        if (dropMode == DropModes.Up) //lift up
                        {
                            rayHitOld.collider.SendMessage("Lift", 1f);
                        }
                        else if (dropMode == DropModes.Down) //lift down
                        {
                            rayHitOld.collider.SendMessage("Lift", -1f);
                        }
                        else if (dropMode == DropModes.Drop) //drop new tile
                        {
                            // A new tile is placed by casting down from y 20 for 30 units over the
                            // hovered column and stacking 2 units above the first surface found.
                            RaycastHit dropRayHit;

                            Vector3 pos = new Vector3(rayHitOld.transform.position.x, 20f, rayHitOld.transform.position.z);
                            if (Physics.Raycast(pos, -Vector3.up, out dropRayHit, 30f))
                            {
                                Vector3 raypos = dropRayHit.point + Vector3.up * 2f;
                                // Height cap: a hit at y 6 gives 8 and is allowed, while a hit at
                                // y 7 gives 9 and is refused with an error.
                                if (raypos.y < 9)
                                {
                                    Transform newTile = Instantiate(cubeTile, pos, Quaternion.identity) as Transform;
                                    Tile t = newTile.GetComponent<Tile>();
                                    tiles.Add(t);
                                    // The tile id is parsed from the hit object's name, which only
                                    // works because NewLevel and EditUserLevel name tiles with
                                    // their grid index.
                                    t.tileID = System.Convert.ToInt32(dropRayHit.transform.name);
                                    // Parenting under this object is what lets the Kill broadcast
                                    // in ClearCurrentLevel and NewLevel reach dropped tiles.
                                    newTile.parent = transform;
                                    newTile.name = dropRayHit.transform.name;
                                    newTile.SendMessage("MoveFixGradients", raypos);
                                    newTile.localScale = new Vector3(1, 1, 1);
                                }
                                else
                                {
                                    StartCoroutine(ShowError("YOU CAN'T DROP A NEW LEVEL TILE THAT HIGH", 3));
                                }
                            }
                            else
                            {
                                print("NO Hit");
                            }
                        }
                        break;
                    case EditorModes.Base:
                        if (baseMode == BaseModes.Player) 
                        {
                            rayHitOld.collider.SendMessage("SpawnPlayerBase");
                        }
                        else if (baseMode == BaseModes.Enemy) 
                        {
                            rayHitOld.collider.SendMessage("SpawnEnemyBase");
                        }
                        break;
                }
            }

            // Erase and Placement fire only on the frame the button goes down, so dragging never
            // erases or places a row of tiles.
            if (Input.GetMouseButtonDown(0))
            {
                lastTile = rayHit.collider;

                switch (editorMode)
                {

                    case EditorModes.Erase:
                        rayHitOld.collider.SendMessage("Erase");
                        break;
                    case EditorModes.Placement:
                        rayHitOld.collider.SendMessage("SpawnPlacement");
                        break;
                }
            }

            // Releasing clears lastTile so the next press may act on the same tile again.
            if (Input.GetMouseButtonUp(0))
            {
                lastTile = null;
            }
        }
        else
        {
            // Off the level, the highlight and tile info are cleared and single-touch drags rotate
            // or pan the camera instead.
            if (rayHitOld.collider != null)
                rayHitOld.collider.gameObject.SendMessage("hilight", false);

            editorBlock.gameObject.SetActive(false);
            tileInfo = string.Empty;
            RotateCamera();
        }

        //KEYBOARD SETTINGS
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (editorMode == EditorModes.None)
            {
                editorMode = EditorModes.Sculpt;
                
            }
            else
            {
                editorMode = EditorModes.None;
            }
        }
        else if (Input.GetKeyDown(KeyCode.E))
        {
            editorMode = EditorModes.Erase;
        }
        else if (Input.GetKeyDown(KeyCode.S))
        {
            editorMode = EditorModes.Sculpt;
        }
        else if (Input.GetKeyDown(KeyCode.B))
        {
            editorMode = EditorModes.Base;
        }
        else if (Input.GetKeyDown(KeyCode.F))
        {
            editorMode = EditorModes.Drop;
        }
        else if (Input.GetKeyDown(KeyCode.L) && currentLevel != null && currentLevel.type > 0)
        {
            editorMode = EditorModes.Placement;
        }

        // Shift or Alt flips the sub-mode of the active tool; for Drop it cycles Drop, Up, Down
        // and back to Drop.
        switch (editorMode)
        {
            case EditorModes.Sculpt:
                if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt))
                {
                    if (sculptMode == SculptModes.Down)
                    {
                        sculptMode = SculptModes.Up;
                    }
                    else
                    {
                        sculptMode = SculptModes.Down;
                    }
                }
                break;
            case EditorModes.Base:
                if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt))
                {
                    if (baseMode == BaseModes.Enemy)
                    {
                        baseMode = BaseModes.Player;
                    }
                    else
                    {
                        baseMode = BaseModes.Enemy;
                    }
                }
                break;
            case EditorModes.Drop:
                if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt))
                {
                    if (dropMode == DropModes.Drop)
                    {
                        dropMode = DropModes.Up;
                    }
                    else if (dropMode == DropModes.Up)
                    {
                        dropMode = DropModes.Down;
                    }
                    else if (dropMode == DropModes.Down)
                    {
                        dropMode = DropModes.Drop;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// OnGUI draws errorMessage while it is non-empty; this coroutine sets it, waits the given
    /// seconds, then clears it.
    /// </summary>
    public IEnumerator ShowError(string error, float wait)
    {
        errorMessage = error;
        yield return new WaitForSeconds(wait);
        errorMessage = string.Empty;
    }

    /// <summary>
    /// Same timed pattern as ShowError, but for the blue success message.
    /// </summary>
    public IEnumerator ShowMessage(string message, float wait)
    {
        goodMessage = message;
        yield return new WaitForSeconds(wait);
        goodMessage = string.Empty;
    }

    /// <summary>
    /// Applies the pinch result from CheckPinch to whichever camera is active, then recomputes the
    /// perspective field of view from zoom and pitch.
    /// </summary>
    private void ZoomCamera()
    {
        CheckPinch();

        if (throwCamera == CamType.Ortho)
        {
            if (zState == ZoomState.ZoomOut || zState == ZoomState.ZoomIn)
                orthCamera.orthographicSize = Mathf.Clamp(orthCamera.orthographicSize + zoomAmount, orthographicStartSize - 3.5f, orthographicStartSize);

            // When zooming out shrinks the allowed pan range, the position is clamped again into
            // the smaller range. For example, start 10 and size 8 give distance 2, so x stays in
            // -2.5..1.5 and z in -2..2.
            if (cameraMoveDistance > orthographicStartSize - orthCamera.orthographicSize)
            {
                cameraMoveDistance = orthographicStartSize - orthCamera.orthographicSize;
                Vector3 origPos = cameraOrthGO.transform.position;
                origPos.x = Mathf.Clamp(origPos.x + Input.GetTouch(0).deltaPosition.y * 0.3f, -0.5f - cameraMoveDistance, -0.5f + cameraMoveDistance);
                origPos.z = Mathf.Clamp(origPos.z + Input.GetTouch(0).deltaPosition.x * 0.3f, -cameraMoveDistance, cameraMoveDistance);
                cameraOrthGO.transform.position = origPos;
            }
            else
            {
                cameraMoveDistance = orthographicStartSize - orthCamera.orthographicSize;
            }
        }
        else if (throwCamera == CamType.Normal)
        {
            if (zState == ZoomState.ZoomOut || zState == ZoomState.ZoomIn)
                cameraZoomFOV = Mathf.Clamp(cameraZoomFOV + zoomAmount, -18, 5f);

        }

        // For example, pitch 50 with zoom -18 gives 33 - 18 + 15 = 30 degrees.
        normalCamera.fieldOfView = cameraDefaultFOV + cameraZoomFOV + levelAngle.x * 0.3f;
    }


    /// <summary>
    /// Turns a two-finger pinch into zState and a signed zoomAmount; with any other touch count
    /// both are reset so ZoomCamera stops.
    /// </summary>
    private void CheckPinch()
    {

        if (Input.touchCount == 2)
        {
            currentPinch = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);

            // A finger landing sets the baseline distance, so the first frame of a pinch produces
            // no jump.
            if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
            {
                oldPinch = currentPinch;

            }
            else if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
            {
                float pinchdif = Mathf.Abs(currentPinch - oldPinch);
                // Changes of 0.4 pixels or less are ignored as jitter, and zState and zoomAmount
                // keep their last values.
                if (pinchdif > 0.4f)
                {
                    if (throwCamera == CamType.Normal)
                    {
                        pinchAmount = 2;

                    }
                    else if (throwCamera == CamType.Ortho)
                    {
                        pinchAmount = 0.3f;
                    }

                    // Spreading the fingers gives a negative amount, which narrows the FOV or the
                    // ortho size. For example, a 10 pixel change at 0.02 s per frame on the
                    // perspective camera gives 10 * 2 * 0.02 = 0.4 degrees.
                    if (currentPinch > oldPinch)
                    {
                        zState = ZoomState.ZoomIn;
                        zoomAmount = pinchdif * -pinchAmount * Time.deltaTime;
                    }
                    else if (currentPinch < oldPinch)
                    {
                        zState = ZoomState.ZoomOut;
                        zoomAmount = pinchdif * pinchAmount * Time.deltaTime;
                    }
                    else
                    {
                        zState = ZoomState.None;
                        zoomAmount = 0;
                    }
                }
            }
            // The baseline moves every frame, so each difference is the change since the last
            // frame rather than since the pinch began.
            oldPinch = currentPinch;
        }
        else
        {
            oldPinch = currentPinch;
            zState = ZoomState.None;
            zoomAmount = 0;
        }
    }

    /// <summary>
    /// One-finger drag: the perspective camera orbits through cameraNull, and the orthographic
    /// camera pans within cameraMoveDistance.
    /// </summary>
    private void RotateCamera()
    {
        if (Input.touchCount == 1)
        {
            if (throwCamera == CamType.Normal)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    // A vertical drag changes pitch, clamped to 0..50, and a horizontal drag
                    // changes yaw without limit, both at 0.3 degrees per pixel.
                    levelAngle.x = Mathf.Clamp(levelAngle.x - Input.GetTouch(0).deltaPosition.y * 0.3f, 0, 50);
                    levelAngle.y += Input.GetTouch(0).deltaPosition.x * 0.3f;
                    cameraNull.localEulerAngles = new Vector3(levelAngle.x, levelAngle.y, 0);
                }
            }
            else if (throwCamera == CamType.Ortho)
            {
                // Above 80 degrees of yaw the drag axes are remapped so that panning follows the
                // finger for that camera orientation.
                if (cameraOrthGO.transform.eulerAngles.y > 80)
                {

                    Vector3 origPos = cameraOrthGO.transform.position;
                    origPos.x = Mathf.Clamp(origPos.x - Input.GetTouch(0).deltaPosition.y * Time.deltaTime, -0.5f - cameraMoveDistance, -0.5f + cameraMoveDistance);
                    origPos.z = Mathf.Clamp(origPos.z + Input.GetTouch(0).deltaPosition.x * Time.deltaTime, -cameraMoveDistance, cameraMoveDistance);
                    cameraOrthGO.transform.position = origPos;

                }
                else
                {
                    Vector3 origPos = cameraOrthGO.transform.position;
                    origPos.x = Mathf.Clamp(origPos.x - Input.GetTouch(0).deltaPosition.x * Time.deltaTime, -0.5f - cameraMoveDistance, -0.5f + cameraMoveDistance);
                    origPos.z = Mathf.Clamp(origPos.z - Input.GetTouch(0).deltaPosition.y * Time.deltaTime, -cameraMoveDistance, cameraMoveDistance);
                    cameraOrthGO.transform.position = origPos;
                }
            }
        }
        // Recomputed here as well because pitch changes the field of view even when no pinch is
        // active.
        normalCamera.fieldOfView = cameraDefaultFOV + cameraZoomFOV + levelAngle.x * 0.3f;
    }

    private void OnGUI()
    {
        GUI.skin = guiSkin;
        // On retina iPads every rectangle below is drawn at twice its size, which is why layout
        // uses the fixed 1024x768 logical size.
        if (GameManager.isIpadRetina) GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(2, 2, 2));

        // Nothing is drawn while a screenshot is taken, so the thumbnail captured at end of frame
        // contains no GUI.
        if (screenShot) return;

        // The first-use help panel replaces the whole GUI until START EDITING clears and saves the
        // setting; HELP sets it again.
        if (GameManager.settings.opt_firstLevelEditor)
        {
            GUI.BeginGroup(new Rect(sWidth / 2 - 400, sHeight / 2 - 300, 800, 600), "WELCOME TO THE LEVEL EDITOR", "LEVEL_EDITOR_BOX");

            GUI.Label(new Rect(20, 25, 760, 540), firstUseText.text, "Hint_Left_10");

            GUI.color = Color.white;
            if (GUI.Button(new Rect(310, 550, 180, 40), "START EDITING"))
            {
                GameManager.settings.opt_firstLevelEditor = false;
                GameManager.SaveSettings();
            }
            GUI.EndGroup();
            GUI.enabled = false;

            return;
        }

        //## SAVE WARNING SCREEN ##//
        if (showSaveWarning)
        {
            // Reached from NEW when a level is open. SAVE leaves the flag set so
            // SaveUserLevelComplete can open the new-level panel once the save finishes.
            GUI.BeginGroup(new Rect(sWidth / 2 - 200, sHeight / 2 - 80, 400, 160), "SAVE WARNING", "LEVEL_EDITOR_BOX");
            
            if (currentLevel != null)
            {
                // A negative id marks a level the server has not numbered yet;
                // SaveUserLevelComplete assigns the real id.
                if (currentLevel.id < 0)
                    GUI.Label(new Rect(10, 30, 380, 50), "YOUR CURRENT LEVEL\n\nHAS NEVER BEEN SAVED!!!", "UI_CENTER_10");
                else
                    GUI.Label(new Rect(10, 30, 380, 50), "YOU HAVE AN OPEN LEVEL", "UI_CENTER_10");
            }

            if (GUI.Button(new Rect(30, 90, 100, 30), "SAVE"))
            {
                SaveUserLevelLocal(false);
            }

            if (GUI.Button(new Rect(150, 90, 100, 30), "IGNORE"))
            {
                showNewLevelPanel = true;
                showSaveWarning = false;
            }

            if (GUI.Button(new Rect(270, 90, 100, 30), "CANCEL"))
            {
                showNewLevelPanel = false;
                showSaveWarning = false;
            }

            GUI.EndGroup();
            GUI.enabled = false;

        }
        else if (showDeletePanel)
        {
            GUI.BeginGroup(new Rect(sWidth / 2 - 200, sHeight / 2 - 80, 400, 160), "LEVEL DELETE WARNING", "LEVEL_EDITOR_BOX");

            if (currentLevel != null)
            {
                // deleteError is filled by DeleteLevelComplete when the server request fails, and
                // it replaces the warning text.
                if (string.IsNullOrEmpty(deleteError))
                {
                    GUI.Label(new Rect(10, 30, 380, 20), "ARE YOU SURE YOU", "UI_CENTER_10");
                    GUI.Label(new Rect(10, 45, 380, 20), "WANT TO DELETE THIS LEVEL?", "UI_CENTER_10");
                    GUI.Label(new Rect(10, 60, 380, 50), "THIS CAN'T BE UN-DONE!", "UI_CENTER_10");
                }
                else
                {
                    GUI.color = Color.red;
                    GUI.Label(new Rect(10, 45, 380, 20), deleteError, "UI_CENTER_8");
                    GUI.color = Color.white;
                }
            }

            // Both buttons are disabled while the delete request runs, so DELETE cannot be sent
            // twice.
            GUI.enabled = !deletingLevel;
            GUI.color = Color.red;
            if (GUI.Button(new Rect(90, 110, 100, 30), "DELETE"))
            {
                DeleteLevel();
            }
            GUI.color = Color.white;
            if (GUI.Button(new Rect(210, 110, 100, 30), "CANCEL"))
            {
                showDeletePanel = false;
            }
            GUI.enabled = true;


            GUI.EndGroup();
            GUI.enabled = false;
        }
        else if (showExitPanel)//## EXIT SCREEN ##//
        {
            GUI.BeginGroup(new Rect(sWidth / 2 - 200, sHeight / 2 - 80, 400, 160), "EXIT LEVEL EDITOR", "LEVEL_EDITOR_BOX");

            GUI.Label(new Rect(10f, 30, 380, 20), "ARE YOU SURE YOU WANT TO", "UI_CENTER_10");
            GUI.Label(new Rect(10f, 45, 380, 20), "EXIT THE LEVEL EDITOR?", "UI_CENTER_10");

            GUI.color = Color.red;
            if (GUI.Button(new Rect(90, 110, 100, 30), "EXIT"))
            {
                // Sets the shared flag before returning to the menu scene.
                UserLevels.refreshLists = true;
                Application.LoadLevel("__Menu");
            }
            GUI.color = Color.white;
            if (GUI.Button(new Rect(210, 110, 100, 30), "CANCEL"))
            {
                showExitPanel = false;
            }

            GUI.EndGroup();
            GUI.enabled = false;

        }
        else if (showLoadLevelPanel_Internet) //####### LOAD HOST ONLINE LEVELS #######//
        {
            // loadingLevels stays true from LoadUserLevels until its callback runs.
            if (loadingLevels)
            {
                GUI.Box(new Rect(sWidth / 2 - 300, sHeight / 2 - 15, 600, 30), "RETRIEVING SAVED LEVELS", "LEVEL_EDITOR_BOX");
            }
            else if (userLevelList.Count == 0)
            {
                GUI.Box(new Rect(sWidth / 2 - 300, sHeight / 2 - 15, 600, 30), "YOU HAVE NO SAVED LEVELS ", "LEVEL_EDITOR_BOX");

                //Back
                if (GUI.Button(new Rect(sWidth / 2 - 80, sHeight / 2 + 25, 160, 30), "CANCEL"))
                {
                    showLoadLevelPanel_Internet = false;
                }
            }
            else
            {
                // Panel height in 60 pixel rows. For example, 12 levels give round(2.4) + 1 = 3,
                // clamped to 2..12, plus 1 for the partial row, so 240 pixels before it is capped
                // to fit the screen.
                int height = (Mathf.Clamp(Mathf.RoundToInt((userLevelList.Count) / 5f) + 1, 2, 12) + ((userLevelList.Count % 5 > 0) ? 1 : 0)) * 60;

                height = Mathf.Min(height, sHeight - 60);

                GUI.BeginGroup(new Rect(sWidth / 2 - 470, sHeight / 2 - height / 2 - 20, 940, height + 120));

                GUI.Box(new Rect(0, 0, 940, height), "EDIT ONE OF YOUR EXISTING LEVELS", "LEVEL_EDITOR_BOX");

                // The scroll content is 58 pixels per five levels, so long lists scroll inside the
                // fixed panel.
                scrollPos = GUI.BeginScrollView(new Rect(10, 30, 920, height * 0.9f), scrollPos, new Rect(0, 0, 900, 58f * (userLevelList.Count / 5f)));
                int y = 10;
                int x = 10;
                foreach (UserLevel l in userLevelList)
                {
                    GUI.BeginGroup(new Rect(x, y, 170, 44));

                    // Only status 1, 2 and 4 levels can be opened; public (0) and pending (3)
                    // levels stay locked unless the list was loaded with loadAll.
                    GUI.enabled = ((l.status > 0 && l.status != 3) || editAll);
                    if (GUI.Button(new Rect(0, 0, 170, 44), l.name.ToUpper(), "LE_LEVELBUTTON"))
                    {
                        EditUserLevel(l.id);
                    }
                    GUI.enabled = true;

                    switch (l.status)
                    {
                        case 0:
                            GUI.color = Color.green;
                            GUI.Label(new Rect(0, 2, 164, 14), "PUBLIC", "UI_RIGHT_6");
							break;
						case 1:
							GUI.Label(new Rect(0, 2, 164, 14), "UN-PLAYABLE", "UI_RIGHT_6");
							break;
						case 2:
							GUI.Label(new Rect(0, 2, 164, 14), "PRIVATE", "UI_RIGHT_6");
							break;
						case 3:
							GUI.color = Color.yellow;
							GUI.Label(new Rect(0, 2, 164, 14), "PENDING REVIEW", "UI_RIGHT_6");
							break;
						case 4:
							GUI.color = Color.red;
							GUI.Label(new Rect(0, 2, 164, 14), "REJECTED", "UI_RIGHT_6");
							break;
					}
					GUI.color = Color.white;
					// The level type number is cast to PlayModes for its label, so the enum order
					// has to match the type numbers.
					GUI.Label(new Rect(6, 2, 164, 14), ((PlayModes)l.type).ToString().ToUpper(), "UI_LEFT_6");

                    GUI.EndGroup();

                    // The x position steps through 10, 190, 370, 550 and 730, then wraps to a new
                    // row 55 pixels lower, giving five buttons per row.
                    if (x < 20) x = 190;
                    else if (x < 210) x = 370;
                    else if (x < 420) x = 550;
                    else if (x < 600) x = 730;
                    else
                    {
                        x = 10;
                        y += 55;
                    }
                }


                GUI.EndScrollView();

                //Cancel
                if (GUI.Button(new Rect(370, height + 5, 160, 40), "CANCEL"))
                {
                    showLoadLevelPanel_Internet = false;
                }

                GUI.EndGroup();

                // Returns early so the main buttons and tools are not drawn over the level list.
                GUI.enabled = false;
                return;
            }


        }
        else if (showNewLevelPanel)
        {
            GUI.BeginGroup(new Rect(sWidth / 2 - 205, sHeight / 2 - 180, 410, 375));
            GUI.Box(new Rect(0, 0, 410, 375), "CREATE A NEW LEVEL", "LEVEL_EDITOR_BOX");

            //SIZE ##################
            GUI.Label(new Rect(20, 47, 100, 25), "SIZE");
            GUI.Label(new Rect(120, 42, 50, 13), "WIDTH", "red");
            GUI.Label(new Rect(290, 42, 50, 13), "HEIGHT", "red");
            if (GUI.Button(new Rect(75, 55, 40, 40), string.Empty, "RevButton"))
            {
                // Each size button clamps to minWidthHeight..25 and resizes the ground preview at
                // once.
                width = Mathf.Clamp(width - 1, minWidthHeight, 25);
                UpdateGround(true);
            }
            GUI.Label(new Rect(120, 55, 50, 40), width.ToString(), "TextField");
            if (GUI.Button(new Rect(175, 55, 40, 40), string.Empty, "PlayButton"))
            {
                width = Mathf.Clamp(width + 1, minWidthHeight, 25);
                UpdateGround(true);
            }

            if (GUI.Button(new Rect(245, 55, 40, 40), string.Empty, "RevButton"))
            {
                height = Mathf.Clamp(height - 1, minWidthHeight, 25);
                UpdateGround(true);
            }
            GUI.Label(new Rect(290, 55, 50, 40), height.ToString(), "TextField");
            if (GUI.Button(new Rect(345, 55, 40, 40), string.Empty, "PlayButton"))
            {
                height = Mathf.Clamp(height + 1, minWidthHeight, 25);
                UpdateGround(true);
            }

            //#### LEVEL TYPES ######

            GUI.Label(new Rect(20, 117, 80, 30), "MODE");
            levelType = GUI.SelectionGrid(new Rect(75, 115, 310, 40), levelType, levelTypes, 3);
            // GUI.changed is set by any control changed earlier in this pass, so this also runs
            // after a size button. Switching to type 2 with width 9 raises width to 13.
            if (GUI.changed)
            {
                switch (levelType)
                {
                    case 0:
                        minWidthHeight = 9;
                        break;
                    case 1:
                        minWidthHeight = 9;
                        break;
                    case 2:
                        minWidthHeight = 13;
                        break;
                    default:
                        minWidthHeight = 9;
                        break;
                }

                width = Mathf.Clamp(width, minWidthHeight, 25);
                height = Mathf.Clamp(height, minWidthHeight, 25);
                UpdateGround(false);

            }

            //NAME ##################
            GUI.Label(new Rect(20, 177, 120, 30), "LEVEL NAME");
            // Input is uppercased every frame and limited to 16 characters, so the stored name is
            // always uppercase.
            newLevelName = GUI.TextField(new Rect(145, 175, 240, 40), newLevelName.ToUpper(), 16);

            GUI.Label(new Rect(20, 227, 120, 30), "YOUR NAME");
            GameManager.settings.opt_playername = GUI.TextField(new Rect(145, 225, 240, 40), GameManager.settings.opt_playername.ToUpper(), 16);

            // CREATE is enabled only while both names pass their checks; the red hint below says
            // which one fails, checking the level name first.
            GUI.enabled = CheckUserName() && CheckLevelName();
            if (GUI.Button(new Rect(210, 285, 100, 40), "CREATE"))
            {
                NewLevel(width, height);
            }
            GUI.enabled = true;
            if (GUI.Button(new Rect(100, 285, 100, 40), "CANCEL"))
            {
                showNewLevelPanel = false;
            }
            if (!CheckLevelName())
            {
                GUI.color = Color.red;
                GUI.Label(new Rect(0, 334, 410, 40), "ILLEGAL LEVEL NAME OR ALREADY USED\nMIN 3 CHARACTERS REQUIRED", "UI_Center_8");
                GUI.color = Color.white;
            }
            else if (!CheckUserName())
            {
                GUI.color = Color.red;
                GUI.Label(new Rect(0, 334, 410, 20), "ILLEGAL USER NAME", "UI_Center_8");
                GUI.color = Color.white;
            }

            GUI.EndGroup();
            GUI.enabled = false;
        }
        else if (showRename)
        {
            GUI.BeginGroup(new Rect(sWidth / 2 - 190, sHeight / 2 - 80, 380, 160));
            GUI.Box(new Rect(0, 0, 380, 160), "RENAME CURRENT LEVEL", "LEVEL_EDITOR_BOX");

            //NAME ##################
            GUI.Label(new Rect(55, 35, 80, 30), "NAME");
            newLevelName = GUI.TextField(new Rect(100, 30, 200, 40), newLevelName.ToUpper(), 16);

            GUI.enabled = CheckLevelName();
            if (GUI.Button(new Rect(200, 82, 100, 40), "RENAME"))
            {
                // Only the in-memory level is renamed; the server copy changes on the next save.
                currentLevel.name = newLevelName;
                showRename = false;
            }
            GUI.enabled = true;

            if (GUI.Button(new Rect(80, 82, 100, 40), "CANCEL"))
            {
                showRename = false;
            }
            if (!CheckLevelName())
            {
                GUI.color = Color.red;
                GUI.Label(new Rect(0, 130, 380, 20), "ILLEGAL NAME OR ALREADY USED", "UI_Center_8");
                GUI.color = Color.white;
            }

            GUI.EndGroup();
            GUI.enabled = false;

        }

        if (tileInfo.Length > 0)
        {
            GUI.Label(new Rect(sWidth / 2 - 100, 10, 200, 30), tileInfo, "message_c");
        }

        //## DISPLAY LEVEL INFO
        if (currentLevel != null)
        {
            GUI.color = new Color(1, 1, 1, 0.5f);
            // The details box grows by one line per type: type 1 adds the location count, and type
            // 2 adds the location and base counts.
            if (currentLevel.type == 0)
            {
                GUI.BeginGroup(new Rect(sWidth - 255, 5, 250, 64), string.Empty, "LEVEL_EDITOR_BOX");
                GUI.color = new Color(1, 1, 1, 1);
                GUI.Label(new Rect(10, 10, 230, 20), "LEVEL DETAILS", "UI_Right_8");
                GUI.color = new Color(1, 1, 1, 0.5f);

                GUI.Label(new Rect(10, 22, 230, 20), string.Format("LEVEL: {0}", currentLevel.name), "UI_Right_8");
                GUI.Label(new Rect(10, 34, 230, 20), string.Format("GAME TYPE: {0}", ((PlayModes)currentLevel.type).ToString().ToUpper()), "UI_Right_8");
                GUI.Label(new Rect(10, 46, 230, 20), string.Format("STATUS: {0}", states[currentLevel.status]), "UI_Right_8");
                GUI.EndGroup();
            }
            else if (currentLevel.type == 1)
            {
                GUI.BeginGroup(new Rect(sWidth - 255, 5, 250, 76), string.Empty, "LEVEL_EDITOR_BOX");
                GUI.color = new Color(1, 1, 1, 1);
                GUI.Label(new Rect(10, 10, 230, 20), "LEVEL DETAILS", "UI_Right_8");
                GUI.color = new Color(1, 1, 1, 0.5f);

                GUI.Label(new Rect(10, 22, 230, 20), string.Format("LEVEL: {0}", currentLevel.name), "UI_Right_8");
                GUI.Label(new Rect(10, 34, 230, 20), string.Format("GAME TYPE: {0}", ((PlayModes)currentLevel.type).ToString().ToUpper()), "UI_Right_8");
                GUI.Label(new Rect(10, 46, 230, 20), string.Format("STATUS: {0}", states[currentLevel.status]), "UI_Right_8");
                GUI.Label(new Rect(10, 58, 230, 20), string.Format("UNIT LOCATIONS: {0}",locations.Count), "UI_Right_8");

                GUI.EndGroup();
            }
            else if (currentLevel.type == 2)
            {
                GUI.BeginGroup(new Rect(sWidth - 255, 5, 250, 88), string.Empty, "LEVEL_EDITOR_BOX");
                GUI.color = new Color(1, 1, 1, 1);
                GUI.Label(new Rect(10, 10, 230, 20), "LEVEL DETAILS", "UI_Right_8");
                GUI.color = new Color(1, 1, 1, 0.5f);

                GUI.Label(new Rect(10, 22, 230, 20), string.Format("LEVEL: {0}", currentLevel.name), "UI_Right_8");
                GUI.Label(new Rect(10, 34, 230, 20), string.Format("GAME TYPE: {0}", ((PlayModes)currentLevel.type).ToString().ToUpper()), "UI_Right_8");
                GUI.Label(new Rect(10, 46, 230, 20), string.Format("STATUS: {0}", states[currentLevel.status]), "UI_Right_8");
                GUI.Label(new Rect(10, 58, 230, 20), string.Format("UNIT LOCATIONS: {0}", locations.Count), "UI_Right_8");
                GUI.Label(new Rect(10, 70, 230, 20), string.Format("PLAYER BASES: {0}", bases.Count), "UI_Right_8");
                GUI.EndGroup();
            }

            GUI.color = Color.white;
        }


        // Each main button recomputes enabled from the shared busy and panel flags, and some also
        // need an open level, so nothing starts while another step is running.
        GUI.enabled = !deletingLevel && !showRename && !showExitPanel && !publishError && !showNewLevelPanel && !showLoadLevelPanel && !showLoadLevelPanel_Internet && !pathfinding && !savingLevel;

        //## NEW ##//
        if (GUI.Button(new Rect(10, sHeight - 320, 100, 30), "NEW"))
        {
            editorMode = EditorModes.None;
            // With a level open, NEW first shows the save warning, whose buttons decide whether
            // the new-level panel follows.
            if (currentLevel != null)
            {
                showSaveWarning = true;
            }
            else
            {
                showNewLevelPanel = true;
            }
        }

        GUI.enabled = !deletingLevel && currentLevel != null && !showRename && !showExitPanel && !publishError && !showNewLevelPanel && !showLoadLevelPanel && !showLoadLevelPanel_Internet && !pathfinding && !savingLevel;
        //## RENAME ##//
        if (GUI.Button(new Rect(10, sHeight - 280, 100, 30), "RENAME"))
        {
            editorMode = EditorModes.None;
            newLevelName = currentLevel.name;
            showRename = true;
        }


        GUI.enabled = !deletingLevel && !showRename && !showExitPanel && !publishError && !showNewLevelPanel && !showLoadLevelPanel && !showLoadLevelPanel_Internet && !pathfinding && !savingLevel;

        //## LOAD ##//
        if (GUI.Button(new Rect(10, sHeight - 240, 100, 30), "LOAD"))
        {
            // The list is fetched only when marked stale; saves, deletes and publishing set
            // needsRefresh, and the load callback clears it.
            if (needsRefresh)
                LoadUserLevels(false);

            editorMode = EditorModes.None;
            showLoadLevelPanel_Internet = true;
        }

        GUI.enabled = !deletingLevel && !showRename && !showExitPanel && !publishError && currentLevel != null && !showDeletePanel && !showNewLevelPanel && !showLoadLevelPanel && !showLoadLevelPanel_Internet && !pathfinding && !savingLevel;

        //## PUBLISH ##//
        GUI.color = Color.cyan;
        if (GUI.Button(new Rect(10, sHeight - 200, 100, 30), "PUBLISH"))
        {

            // Publish requirements per type: type 0 needs one base and at least one spawner; type
            // 1 needs one base, exactly one spawner and at least 12 locations; type 2 needs six
            // bases and at least 16 locations.
            if ((currentLevel.type == 0 && bases.Count == 1 && spawners.Count > 0) || 
                (currentLevel.type == 1 && bases.Count == 1 && spawners.Count == 1 && locations.Count > 11) ||
                (currentLevel.type == 2 && bases.Count == 6 && locations.Count > 15))
            {
                publishError = false;
                editorMode = EditorModes.None;
                // TestLevel runs MapLevel, and the result panel drawn further down offers the
                // publish choices.
                StartCoroutine(TestLevel());
            }
            else
            {
                publishError = true;
            }
        }

        GUI.enabled = !deletingLevel && !showRename && !showExitPanel && !publishError && currentLevel != null && !showDeletePanel && !showNewLevelPanel && !showLoadLevelPanel && !showLoadLevelPanel_Internet && !pathfinding && !savingLevel;

        //## SAVE ##//
        GUI.color = Color.green;
        if (GUI.Button(new Rect(10, sHeight - 160, 100, 30), "SAVE"))
        {
            editorMode = EditorModes.None;
            SaveUserLevelLocal(false);
        }


        GUI.enabled = !deletingLevel && !showRename && !showExitPanel && !publishError && currentLevel != null && !showDeletePanel && !showNewLevelPanel && !showLoadLevelPanel && !showLoadLevelPanel_Internet && !pathfinding && !savingLevel;

        //## DELETE ##//
        GUI.color = Color.red;
        if (GUI.Button(new Rect(10, sHeight - 120, 100, 30), "DELETE"))
        {
            editorMode = EditorModes.None;
            showDeletePanel = true;
        }

        GUI.enabled = !deletingLevel && !showRename && !showExitPanel && !publishError && !showDeletePanel && !showNewLevelPanel && !showLoadLevelPanel && !showLoadLevelPanel_Internet && !pathfinding && !savingLevel;

        //## HELP ##//
        GUI.color = Color.yellow;
        if (GUI.Button(new Rect(10, sHeight - 80, 100, 30), "HELP"))
        {
            editorMode = EditorModes.None;
            // Only the in-memory flag is set; the first-use panel saves settings when it is
            // dismissed.
            GameManager.settings.opt_firstLevelEditor = true;
        }

        //## EXIT ##//
        GUI.enabled = currentLevel != null ? (!deletingLevel && !showRename && !showExitPanel && !publishError && !showDeletePanel && !showNewLevelPanel && !showLoadLevelPanel && !showLoadLevelPanel_Internet && !pathfinding && !savingLevel) : true;
        GUI.color = Color.white;
        if (GUI.Button(new Rect(10, sHeight - 40, 100, 30), "EXIT"))
        {
            editorMode = EditorModes.None;
            showExitPanel = true;
        }

        //### TOOLS ###########################################################

        GUI.enabled = !deletingLevel && !showRename && !showExitPanel && !publishError && currentLevel != null && !showDeletePanel && !showNewLevelPanel && !showLoadLevelPanel && !showLoadLevelPanel_Internet && !pathfinding && !savingLevel;
        if (currentLevel != null)
        {
            // Tool buttons stack downward from y 4 in 40 pixel buttons with 50 or 60 pixel steps.
            int y = 4;

            GUI.Label(new Rect(10, y, 120, 40), "TOOLS", "UI_Center_8");
            y += 35;

            switch (editorMode)
            {
                case EditorModes.None:
                    if (GUI.Button(new Rect(10, y, 120, 40), "SCULPT"))
                    {//Sculpt on
                        editorMode = EditorModes.Sculpt;

                    }
                    if (GUI.enabled) ShowToolGuide("SPACE: SELECT SCULPT TOOL");
                    y += 50;
                    //Raise/Lower
                    if (GUI.Button(new Rect(10, y, 120, 40), "FLOAT"))
                    {//Raise Tool
                        editorMode = EditorModes.Drop;
                    }
                    y += 50;
                    //Erase
                    if (GUI.Button(new Rect(10, y, 120, 40), "ERASE"))
                    { //Erase
                        editorMode = EditorModes.Erase;
                    }
                    y += 60;
                    //Base
                    if (GUI.Button(new Rect(10, y, 120, 40), "BASES"))
                    { //ENTER/EXIT Base
                        editorMode = EditorModes.Base;
                    }
                    y += 50;
                    // LOCATION is offered only for types above 0, matching the L hotkey.
                    if (levelType > 0)
                    {
                        if (GUI.Button(new Rect(10, y, 120, 40), "LOCATION"))
                        { //ENTER/EXIT Placement
                            editorMode = EditorModes.Placement;
                        }
                        y += 50;
                    }
                    break;
                case EditorModes.Sculpt:
                    GUI.color = Color.yellow;
                    if (GUI.Button(new Rect(10, y, 120, 40), "SCULPT"))
                    { //Sculpt off
                        editorMode = EditorModes.None;
                    }
                    GUI.color = Color.white;
                    if (sculptMode == SculptModes.Up) //UP SCULPT
                    {
                        GUI.color = Color.yellow;
                        // The active direction is drawn as a highlighted arrow and the other as a
                        // button, so arrows[0] is up and arrows[1] is down.
                        GUI.DrawTexture(new Rect(135, y - 5, 50, 50), arrows[0]);
                        GUI.color = Color.white;
                        if (GUI.Button(new Rect(190, y, 40, 40), string.Empty, "DownButton"))
                        { // SCULPT DOWN
                            sculptMode = SculptModes.Down;
                        }
                    }
                    else
                    {
                        if (GUI.Button(new Rect(140, y, 40, 40), string.Empty, "UpButton"))
                        { // SCULPT UP
                            sculptMode = SculptModes.Up;
                        }
                        GUI.color = Color.yellow;
                        GUI.DrawTexture(new Rect(185, y - 5, 50, 50), arrows[1]);
                        GUI.color = Color.white;
                    }
                    
                    ShowToolGuide("SPACE: CLEAR TOOL   SHIFT: TOGGLE DIRECTION");
                    break;
                case EditorModes.Drop:
                    GUI.color = Color.yellow;
                    if (GUI.Button(new Rect(10, y, 120, 40), "FLOAT"))
                    {//Raise Tool
                        editorMode = EditorModes.None;

                    }
                    GUI.color = Color.white;

                    if (dropMode == DropModes.Drop) //DROP
                    {
                        GUI.color = Color.yellow;
                        GUI.Label(new Rect(135, y - 5, 110, 50), "DROP", "BUTTON");
                        GUI.color = Color.white;
                        if (GUI.Button(new Rect(250, y, 40, 40), string.Empty, "UpButton"))
                        { //Raise Up
                            dropMode = DropModes.Up;
                        }
                        if (GUI.Button(new Rect(300, y, 40, 40), string.Empty, "DownButton"))
                        { //Raise Down
                            dropMode = DropModes.Down;
                        }
                    }
                    else if (dropMode == DropModes.Up)
                    {
                        if (GUI.Button(new Rect(140, y, 100, 40), "DROP"))
                        { //Drop
                            dropMode = DropModes.Drop;
                        }
                        GUI.color = Color.yellow;
                        GUI.DrawTexture(new Rect(245, y - 5, 50, 50), arrows[0]);
                        GUI.color = Color.white;
                        if (GUI.Button(new Rect(300, y, 40, 40), string.Empty, "DownButton"))
                        { //Raise Down
                            dropMode = DropModes.Down;
                        }
                    }
                    else
                    {
                        if (GUI.Button(new Rect(140, y, 100, 40), "DROP"))
                        { //Drop
                            dropMode = DropModes.Drop;
                        }
                        if (GUI.Button(new Rect(250, y, 40, 40), string.Empty, "UpButton"))
                        { //Raise Up
                            dropMode = DropModes.Up;
                        }
                        GUI.color = Color.yellow;
                        GUI.DrawTexture(new Rect(295, y - 5, 50, 50), arrows[1]);
                        GUI.color = Color.white;
                    }

                    ShowToolGuide("USE DROP TO ADD NEW FLOATING TILE   SPACE: CLEAR TOOL   SHIFT: TOGGLE MOVE DIRECTION");
                    break;

                case EditorModes.Erase:
                    GUI.color = Color.yellow;
                    if (GUI.Button(new Rect(10, y, 120, 40), "ERASE"))
                    {//Erase
                        editorMode = EditorModes.None;
                    }
                    GUI.color = Color.white;
                    ShowToolGuide("CLICK TILE TO ERASE   SPACE: CLEAR TOOL");

                    break;
                case EditorModes.Base:

                    GUI.color = Color.yellow;
                    if (GUI.Button(new Rect(10, y, 120, 40), "BASES"))
                    { //ENTER/EXIT Base
                        editorMode = EditorModes.None;
                    }
                    GUI.color = Color.white;

                    // Types 0 and 1 may switch between player and enemy bases; type 2 only shows
                    // PLAYER and forces baseMode to Player every frame.
                    if (levelType < 2)
                    {
                        if (baseMode == BaseModes.Player)//Player base
                        {
                            GUI.color = Color.yellow;
                            GUI.Label(new Rect(135, y - 5, 110, 50), "PLAYER", "BUTTON");
                            GUI.color = Color.white;
                            if (GUI.Button(new Rect(250, y, 100, 40), "ENEMY"))
                            { //toggle Enemy base
                                baseMode = BaseModes.Enemy;
                            }
                            ShowToolGuide("CLICK TILE TO ADD PLAYER BASE   SPACE: CLEAR TOOL   SHIFT: TOGGLE BASE TYPE");
                        }
                        else if (baseMode == BaseModes.Enemy)
                        {
                            if (GUI.Button(new Rect(140, y, 100, 40), "PLAYER"))
                            { //toggle player Base
                                baseMode = BaseModes.Player;
                            }
                            GUI.color = Color.yellow;
                            GUI.Label(new Rect(245, y - 5, 110, 50), "ENEMY", "BUTTON");
                            GUI.color = Color.white;
                            ShowToolGuide("CLICK TILE TO ADD ENEMY BASE   SPACE: CLEAR TOOL   SHIFT: TOGGLE BASE TYPE");
                        }
                    }
                    else
                    {
                        GUI.color = Color.yellow;
                        GUI.Label(new Rect(140, y, 100, 40), "PLAYER", "BUTTON");
                        GUI.color = Color.white;
                        baseMode = BaseModes.Player;
                    }

                    break;
                case EditorModes.Placement:

                    GUI.color = Color.yellow;
                    if (GUI.Button(new Rect(10, y, 120, 40), "LOCATIONS"))
                    { //ENTER/EXIT Placement
                        editorMode = EditorModes.None;
                    }
                    GUI.color = Color.white;
                    ShowToolGuide("CLICK TILE TO ADD UNIT PATH LOCATION   SPACE: CLEAR TOOL");

                    break;
            }

        }
        GUI.color = Color.white;
        GUI.enabled = true;

        //## PUBLISH LEVEL ERROR
        if (publishError)
        {
            GUI.BeginGroup(new Rect(sWidth / 2 - 300, sHeight / 2 - 90, 600, 185), "PUBLISHING REQUIREMENTS!", "LEVEL_EDITOR_BOX");

            GUI.Label(new Rect(10, 25, 580, 20), "YOU MUST MEET THESE REQUIREMENTS TO PUBLISH", "UI_CENTER_10");

            // The list matches the checks on the PUBLISH button for the same type.
            switch (currentLevel.type)
            {
                case 0:
                    GUI.Label(new Rect(10, 50, 580, 20), "1x PLAYER BASE", "UI_CENTER_10");
                    GUI.Label(new Rect(10, 70, 580, 20), "1-4x ENEMY BASES", "UI_CENTER_10");
                    GUI.Label(new Rect(10, 90, 580, 20), "ALL BASES MUST CONNECT", "UI_CENTER_10");
                    break;
                case 1:
                    GUI.Label(new Rect(10, 50, 580, 20), "1x PLAYER BASE", "UI_CENTER_10");
                    GUI.Label(new Rect(10, 70, 580, 20), "1x ENEMY BASES", "UI_CENTER_10");
                    GUI.Label(new Rect(10, 90, 580, 20), "ALL BASES MUST CONNECT", "UI_CENTER_10");
                    GUI.Label(new Rect(10, 110, 580, 20), "MINIMUM OF 12 LOCATIONS", "UI_CENTER_10");
                    break;
                case 2:
                    GUI.Label(new Rect(10, 50, 580, 20), "6x PLAYER BASES", "UI_CENTER_10");
                    GUI.Label(new Rect(10, 70, 580, 20), "ALL BASES MUST CONNECT", "UI_CENTER_10");
                    GUI.Label(new Rect(10, 90, 580, 20), "MINIMUM OF 16 LOCATIONS", "UI_CENTER_10");
                    break;
            }
            GUI.color = Color.white;
            if (GUI.Button(new Rect(250, 140, 100, 30), "CONTINUE"))
            {
                publishError = false;
            }


            GUI.EndGroup();
            GUI.enabled = false;
        }
        else if (pathfindingMessage.Length > 0 && !pathfinding)
        {
            GUI.Label(new Rect(0, sHeight - 30, sWidth, 20), pathfindingMessage.ToUpper(), "message_c");
        }
        else if (pathfindingMessage.Length > 0 && pathfinding)
        {
            // During a test, MapLevel's growing log fills a centered panel, shown red once a path
            // check has failed.
            if (!testError)
            {
                GUI.Label(new Rect(sWidth / 2 - 300, sHeight / 2 - 150, 600, 300), string.Empty, "blue");
                GUI.Label(new Rect(sWidth / 2 - 300, sHeight / 2 - 150, 600, 300), pathfindingMessage + pathfindingMessageExtra, "blueerror");
            }
            else
            {
                GUI.Label(new Rect(sWidth / 2 - 300, sHeight / 2 - 150, 600, 300), string.Empty, "red");
                GUI.Label(new Rect(sWidth / 2 - 300, sHeight / 2 - 150, 600, 300), pathfindingMessage + pathfindingMessageExtra, "rederror");
            }

            // Set by TestLevel one second after MapLevel ends, so the buttons appear only when the
            // result is final.
            if (showPathfindingOK)
            {
                if (testError)
                {
                    if (GUI.Button(new Rect(sWidth / 2 - 90, sHeight / 2 + 160, 180, 40), "CONTINUE EDITING"))
                    {
                        // The navigation markers MapLevel spawned are removed, and the level is
                        // marked unplayable in memory only; nothing is saved here.
                        GameObject[] thelinks = GameObject.FindGameObjectsWithTag("NavLink");
                        foreach (GameObject t in thelinks)
                            Destroy(t);

                        testError = false;
                        pathfinding = false;

                        showPathfindingOK = false;
                        pathfindingMessage = string.Empty;
                        currentLevel.status = 1;
                    }
                }
                else
                {
                    if (showPublish) //## ARE YOU SURE? ##
                    {
                        GUI.BeginGroup(new Rect(sWidth / 2 - 300, sHeight / 2 - 80, 600, 165), "PUBLISH THIS LEVEL?", "LEVEL_EDITOR_BOX");

                        if (currentLevel != null)
                        {
                            GUI.Label(new Rect(10, 25, 580, 20), "ARE YOU SURE YOU WISH TO", "UI_CENTER_10");
                            GUI.Label(new Rect(10, 40, 580, 20), "MAKE THIS LEVEL PUBLIC?", "UI_CENTER_10");
                            GUI.Label(new Rect(10, 55, 580, 50), "ONCE PUBLIC IT CAN NO LONGER BE EDITED", "UI_CENTER_10");
                        }

                        GUI.color = Color.cyan;
                        if (GUI.Button(new Rect(310, 115, 100, 30), "PUBLISH"))
                        {
                            // Saving with publish true sets status 0 before the thumbnail and
                            // upload chain starts, so the server receives a public status.
                            SaveUserLevelLocal(true);
                            currentLevel.status = 0;
                            needsRefresh = true;
                            showPublish = false;

                            testError = false;
                            pathfinding = false;

                            showPathfindingOK = false;
                            pathfindingMessage = string.Empty;
                        }
                        GUI.color = Color.white;
                        if (GUI.Button(new Rect(190, 115, 100, 30), "CANCEL"))
                        {
                            showPublish = false;
                        }

                        GUI.EndGroup();
                        GUI.enabled = false;

                    }
                    else
                    {
                        // CANCEL discards the test result without saving and clears needsRefresh.
                        if (GUI.Button(new Rect(sWidth / 2 - 50, sHeight / 2 + 160, 100, 40), "CANCEL"))
                        {
                            GameObject[] thelinks = GameObject.FindGameObjectsWithTag("NavLink");
                            foreach (GameObject t in thelinks)
                                Destroy(t);

                            testError = false;
                            pathfinding = false;

                            showPathfindingOK = false;
                            pathfindingMessage = string.Empty;
                            needsRefresh = false;
                        }
                        // Marks the tested level private and saves it through the usual thumbnail
                        // and upload chain.
                        if (GUI.Button(new Rect(sWidth / 2 - 240, sHeight / 2 + 160, 180, 40), "MAKE PRIVATE"))
                        {
                            GameObject[] thelinks = GameObject.FindGameObjectsWithTag("NavLink");
                            foreach (GameObject t in thelinks)
                                Destroy(t);

                            testError = false;
                            pathfinding = false;

                            showPathfindingOK = false;
                            pathfindingMessage = string.Empty;
                            currentLevel.status = 2;
                            needsRefresh = true;
                            SaveUserLevelLocal(false);
                        }
                        GUI.color = Color.cyan;
                        // Only removes the markers and opens the confirmation panel above; the
                        // save happens on its PUBLISH button.
                        if (GUI.Button(new Rect(sWidth / 2 + 60, sHeight / 2 + 160, 180, 40), "MAKE PUBLIC"))
                        {
                            GameObject[] thelinks = GameObject.FindGameObjectsWithTag("NavLink");
                            foreach (GameObject t in thelinks)
                                Destroy(t);

                            showPublish = true;
                        }

                        GUI.color = Color.white;
                    }
                }

            }
        }

        GUI.enabled = true;

        //######### ERROR MESSAGES ############//
        if (errorMessage.Length > 0)
        {
            // Drawn last so error and success messages appear over every panel.
            GUI.Label(new Rect(sWidth / 2 - 100, sHeight / 2 - 50, 200, 100), string.Empty, "red");
            GUI.Label(new Rect(sWidth / 2 - 100, sHeight / 2 - 50, 200, 100), errorMessage, "rederror");
        }

        if (goodMessage.Length > 0)
        {
            GUI.Label(new Rect(sWidth / 2 - 200, sHeight / 2 - 50, 400, 100), string.Empty, "blue");
            GUI.Label(new Rect(sWidth / 2 - 200, sHeight / 2 - 50, 400, 100), goodMessage, "blueerror");
        }

    }

    private void ShowToolGuide(string guide)
    {
	}

    //LEVEL CREATION AND SAVING
    //=======================================================//

    private void UpdateGround(bool force)
    {
        // The flag is set and cleared in the same call, so a call only ever returns early if
        // updatingGround was left set.
        if (updatingGround && !force)
            return;

        updatingGround = true;
        // The ground is one unit larger than the level each way, with one texture repeat per unit.
        groundCollider.localScale = new Vector3(width + 1, 1, height + 1);
        groundCollider.GetComponent<Renderer>().material.mainTextureScale = new Vector2(width + 1, height + 1);

        Vector3 pos = Vector3.zero;
        // Tiles go at world x = height index minus half and z = width index minus half. An even
        // count such as 12 spans -6..5, centred on -0.5, so the ground moves by half a unit, while
        // 13 spans -6..6 around 0.
        if (height % 2 == 0)
            pos.x = -0.5f;
        if (width % 2 == 0)
            pos.z = -0.5f;

        pos.y = groundCollider.position.y;

        groundCollider.position = pos;

        updatingGround = false;
    }

    /// <summary>
    /// Batch check run when processAll is set: each loaded level is opened and mapped in turn, and
    /// any failure marks it status 4 in memory only.
    /// </summary>
    IEnumerator CheckAllLevels()
    {
        print(userLevelList.Count + " Levels Loaded to Check");
        int i = 0;
        foreach (UserLevel lvl in userLevelList)
        {
            pathfinding = true;
            testError = false;
            showPathfindingOK = false;

            // EditUserLevel replaces the scene contents, so MapLevel below tests this level alone.
            EditUserLevel(lvl.id);

            print("CHECKING " + (++i) + "/" + userLevelList.Count);



            yield return StartCoroutine(MapLevel());

            if (testError)
            {
                currentLevel.status = 4;
                print("**** FOUND PROBLEM: " + currentLevel.name + " " + currentLevel.id);
            }


        }
    }

    /// <summary>
    /// Batch run when fixThumbs is set: each level is opened and photographed; UploadThumbComplete
    /// skips saving level data while fixThumbs is true.
    /// </summary>
    IEnumerator FixThumbs()
    {
        print(userLevelList.Count + " Levels Loaded to Fix Thumbnails for");
        int i = 0;
        foreach (UserLevel lvl in userLevelList)
        {
            EditUserLevel(lvl.id);

            print("CHECKING " + (++i) + "/" + userLevelList.Count + " - " + lvl.name);

            yield return StartCoroutine(TakeScreenshot());

        }
    }



    //####################### PATH TEST #####################################

    IEnumerator TestLevel()
    {
        // Setting pathfinding blocks editor input and switches OnGUI to the test overlay for the
        // whole check.
        pathfinding = true;
        testError = false;
        showPathfindingOK = false;
        yield return StartCoroutine(CheckPathfinding());
        yield return new WaitForSeconds(1);
        showPathfindingOK = true;

    }

    IEnumerator CheckPathfinding()
    {
        yield return StartCoroutine(MapLevel());
        yield return null;
    }

    //###### DESTROY EXISTING LEVEL DATA FOR CUSTOM MODE ######## //
    private void ClearCurrentLevel()
    {

        // Kill is sent to this object and all its children, which covers tiles and specials
        // because they are parented here; a child without a Kill handler is skipped rather than
        // raising an error.
        BroadcastMessage("Kill", SendMessageOptions.DontRequireReceiver);

        // Navigation links live under _Navlinks rather than here, so they are found by tag and
        // destroyed separately.
        GameObject[] thelinks = GameObject.FindGameObjectsWithTag("NavLink");
        foreach (GameObject t in thelinks)
            Destroy(t);

        tiles.Clear();
        bases.Clear();
        spawners.Clear();
        specials.Clear();
        locations.Clear();
        newLevelName = string.Empty;
        currentLevel = null;
    }

    //##### CREATE NEW LEVEL ####### //
    private void NewLevel(float width, float height)
    {
        // Clears the scene the same way ClearCurrentLevel does, but keeps newLevelName for the new
        // level.
        BroadcastMessage("Kill", SendMessageOptions.DontRequireReceiver);

        GameObject[] links = GameObject.FindGameObjectsWithTag("NavLink");
        foreach (GameObject t in links)
            Destroy(t);

        tiles.Clear();
        bases.Clear();
        spawners.Clear();
        specials.Clear();
        locations.Clear();
        currentLevel = null;

        // Both branches give the floor of half the size: 13 gives 6 and 12 gives 6.
        int halfWidth;
        if (width % 2 == 0)
        {
            halfWidth = Mathf.RoundToInt(width / 2);
        }
        else
        {
            halfWidth = Mathf.RoundToInt((width - 1) / 2);
        }

        int halfHeight;
        if (height % 2 == 0)
        {
            halfHeight = Mathf.RoundToInt(height / 2);
        }
        else
        {
            halfHeight = Mathf.RoundToInt((height - 1) / 2);
        }

        int i = 0;

        float xx, yy;
        float oY = 1;

        // Names count up with the inner loop, so index = width index * height + height index.
        // GetWidth and GetHeight in EditUserLevel invert this; for height 13, index 28 gives 2 and
        // 2.
        for (float ww = 0; ww < width; ww++)
        {
            xx = ww - halfWidth;

            for (float hh = 0; hh < height; hh++)
            {
                yy = hh - halfHeight;

                // The height index becomes world x and the width index world z, the same layout
                // EditUserLevel rebuilds.
                Transform t = Instantiate(cubeTile, new Vector3(yy, 0, xx), Quaternion.identity) as Transform;
                tiles.Add(t.GetComponent<Tile>());
                t.parent = transform;
                t.name = (i++).ToString();
                t.localScale = new Vector3(1, oY, 1);

            }
        }

        if (tiles.Count > 0)
        {
            foreach (Tile t in tiles)
            {
                // Setup runs only after every tile in the grid has been created.
                t.Setup();
            }
        }

        // A new level carries no server id here, so SaveUserLevelComplete treats its first save as
        // new; status 1 marks it unplayable until it passes a test.
        currentLevel = new UserLevel();
        currentLevel.name = newLevelName;
        currentLevel.type = levelType;
        currentLevel.author = GameManager.settings.opt_playername;
        currentLevel.status = 1;
        showNewLevelPanel = false;
    }

    /// <summary>
    /// Creates a tile at a given position with a given name, registers it in tiles and marks it
    /// type 1 before returning it.
    /// </summary>
    public Tile AddNewTile(Vector3 pos, string id, Tile tile)
    {
        Transform t = Instantiate(cubeTile, pos, Quaternion.identity) as Transform;
        Tile nt = t.GetComponent<Tile>();
        tiles.Add(nt);
        t.parent = transform;
        t.name = id;
        t.localScale = new Vector3(1, 1, 1);
        nt.FixGradients();
        nt.hasVertical = nt;
        nt.type = 1;
        return nt;
    }

    private void SaveLevel()
    {
        //Generate Level Datastring
        pathfindingMessage = "SAVING LEVEL DATA";
        // The header is "width,height,count,type,spawners|"; for example, 13x13 type 0 with no
        // spawners gives "13,13,169,0,0|".
        string levelData = string.Format("{0},{1},{2},{3},", width, height, width * height, levelType);
        int spawnerCount = 0;
        // Only specials of type 98 count as spawners in the header.
        foreach (Special spawn in specials)
        {
            if (spawn && spawn.type == 98)
                spawnerCount++;
        }
        levelData += string.Format("{0}|", spawnerCount);
        foreach (Tile tile in tiles)
        {
            if (tile)
            {
                // Each entry is "name,y,scaleY,type|" written with invariant culture, so decimals
                // always use a point and parse back the same way in EditUserLevel.
                levelData += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}|", tile.transform.name, tile.transform.localPosition.y, tile.transform.localScale.y, tile.type);
            }
        }

        foreach (Special spawn in specials)
        {
            if (spawn)
            {
                levelData += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}|", spawn.transform.name, spawn.transform.localPosition.y, spawn.transform.localScale.y, spawn.type);
            }
        }

        // "OK" ends the string; EditUserLevel's loop stops before the last piece so this
        // terminator is never read as a tile.
        levelData += "OK";
        fileIO.SaveLevel(currentLevelName, levelData);
        pathfindingMessage = "LEVEL DATA SAVED SUCCESSFULLY";
    }

    //######### NETWORK FUNCTIONS ##########//

    public void LoadUserLevels(bool loadAll)
    {
        // Replaces userLevelList with an empty list at once, so the load panel shows its waiting
        // box until LoadUserLevelsComplete runs.
        loadingLevels = true;
        editAll = loadAll;
        userLevelList = new List<UserLevel>();
        WWWForm form = new WWWForm();
        form.AddField("userid", GameManager.personalIdentifier);
        form.AddField("auth", loadAll ? "ADMIN_AUTH_PLACEHOLDER" : "USER_AUTH_PLACEHOLDER");
        CoroutineHandler.DataConnection(form, "http://levels.example/scores/get_users_levels.php", LoadUserLevelsComplete);
    }

    public void LoadUserLevelThumbs()
    {
        loadingLevels = true;
        userLevelList = new List<UserLevel>();
        WWWForm form = new WWWForm();
        form.AddField("userid", GameManager.personalIdentifier);
        CoroutineHandler.DataConnection(form, "http://levels.example/scores/get_missing_thumbs.php", LoadUserLevelsComplete);
    }

    /// <summary>
    /// Shared callback for both list requests. A body containing "leveldata" is read as a JSON
    /// array of levels, "[false]" means none, and anything else is logged as corrupt.
    /// </summary>
    public void LoadUserLevelsComplete(string data, bool success)
    {
        if (success)
        {
            if (data.Contains("leveldata"))
            {
                tempLevelList = (IList<UserLevel>)new JsonReader(data).Deserialize(typeof(IList<UserLevel>));
                userLevelList = new List<UserLevel>(tempLevelList);

                // processAll and fixThumbs turn a fetched list straight into a batch run over
                // every level.
                if (processAll)
                {
                    StartCoroutine(CheckAllLevels()); //Load and Update all
                }
                else if (fixThumbs)
                {
                    StartCoroutine(FixThumbs()); //Load and fix thumbs
                }
            }
            else if (data == "[false]")
            {
                Debug.LogWarning("No levels to fix");
            }
            else
            {
                Debug.LogError("ERROR: User level data corrupt!");
                Debug.Log(data);
            }
        }
        else
        {
            Debug.Log("ERROR: " + data);
        }
        // Both flags are reset even after an error, so the panel leaves its loading state and LOAD
        // will not refetch until something marks the list stale.
        loadingLevels = false;
        needsRefresh = false;
    }


    /// <summary>
    /// Final step of the save chain: posts the level fields and serialized data after a two second
    /// wait. The result goes to SaveUserLevelComplete.
    /// </summary>
    IEnumerator SaveUserLevel()
    {
        WWWForm form = new WWWForm();
        form.AddField("userid", GameManager.personalIdentifier);
        form.AddField("version", GameManager.version.ToString());
        form.AddField("id", currentLevel.id);
        form.AddField("type", currentLevel.type);
        form.AddField("author", GameManager.settings.opt_playername);
        form.AddField("name", currentLevel.name);
        form.AddField("leveldata", currentLevel.leveldata);
        form.AddField("placementdata", currentLevel.placementdata);
        form.AddField("status", currentLevel.status);
        form.AddField("platform", GameManager.platformNames[GameManager.platformID]);

        yield return new WaitForSeconds(2f);
        CoroutineHandler.DataConnection(form, "http://levels.example/scores/save_user_level.php", SaveUserLevelComplete);

    }

    /// <summary>
    /// On success with a negative id, the response body is parsed as the new id and the screenshot
    /// chain runs again, so a new level is saved twice and savingLevel stays set until the second
    /// save completes.
    /// </summary>
    public void SaveUserLevelComplete(string data, bool success)
    {
        if (success)
        {
            StartCoroutine(ShowMessage("LEVEL DATA SAVED SUCCESSFULLY!", 3));
            if (showSaveWarning)
            {
                showNewLevelPanel = true;
                showSaveWarning = false;
            }

            if (currentLevel.id < 0)
            {
                needsRefresh = true;
                // Convert.ToInt32 throws if the body is not a plain integer.
                currentLevel.id = System.Convert.ToInt32(data);
                StartCoroutine(TakeScreenshot()); // the pictures went up under id -1: again under the new id, then saved again
                return;
            }

            currentLevel.own = 1;
        }
        else
        {
            Debug.Log("ERROR Saving " + currentLevel.name + ": " + data);
            StartCoroutine(ShowError("ERROR SAVING LEVEL DATA. TRY AGAIN?", 3));
        }

        // Reached after a failure or after saving a level that already had an id; this clears the
        // busy flag that blocks input and the main buttons.
        savingLevel = false;
    }

    private IEnumerator ClearMessages(float wait)
    {
        yield return new WaitForSeconds(wait);
        pathfindingMessage = string.Empty;
    }
    //### LOAD A SAVED LEVEL

    private void EditUserLevel(int uid)
    {
        // Rebuilds the scene from a level in userLevelList; an unknown id leaves the scene cleared
        // and only logs a message.
        pathfindingMessage = string.Empty;
        currentLevelName = string.Empty;

        showLoadLevelPanel_Internet = false;

        ClearCurrentLevel(); //Kill all tiles etc
        currentLevel = GetLevel(uid);
        if (currentLevel != null)
        {
            string levelData = currentLevel.leveldata;
            // The first piece is the header; its fields are width, height, count and type, and the
            // spawner count is not read.
            string[] alltiles = levelData.Split('|');
            string[] widthheight = alltiles[0].Split(',');


            width = System.Convert.ToInt32(widthheight[0]);
            height = System.Convert.ToInt32(widthheight[1]);

            levelType = System.Convert.ToInt32(widthheight[3]);


            int halfWidth;
            if (width % 2 == 0)
            {
                halfWidth = Mathf.RoundToInt(width / 2);
            }
            else
            {
                halfWidth = Mathf.RoundToInt((width - 1) / 2);
            }

            int halfHeight;
            if (height % 2 == 0)
            {
                halfHeight = Mathf.RoundToInt(height / 2);
            }
            else
            {
                halfHeight = Mathf.RoundToInt((height - 1) / 2);
            }

            UpdateGround(true);

            // Skips the header at 0 and the "OK" terminator at the end.
            for (int i = 1; i < alltiles.Length - 1; i++)
            {
                string[] str = alltiles[i].Split(',');
                string indx = string.Empty;
                int index = 0;
                float oY = 1;
                float oPos = 0;
                int tType = 0;

                // Three-field entries carry name, scale and type with height 0; four-field entries
                // carry name, height, scale and type as the save routines write them.
                if (str.Length == 3)
                {
                    indx = str[0];
                    index = System.Convert.ToInt32(indx);
                    oY = float.Parse(str[1], System.Globalization.CultureInfo.InvariantCulture);
                    tType = System.Convert.ToInt32(str[2]);
                    oPos = 0;
                }
                else if (str.Length == 4)
                {
                    indx = str[0];
                    index = System.Convert.ToInt32(indx);
                    oPos = float.Parse(str[1], System.Globalization.CultureInfo.InvariantCulture);
                    oY = float.Parse(str[2], System.Globalization.CultureInfo.InvariantCulture);
                    tType = System.Convert.ToInt32(str[3]);
                }

                // Grid coordinates come from the index, not from stored positions. With height 13,
                // index 28 lands at width 2 and height 2 before centring.
                int xx = GetWidth(index, (int)height) - halfWidth;
                int yy = GetHeight(index, (int)height) - halfHeight;

                // Type codes: 99 base, 98 spawner, 97 tower, 96 unit location, 95 bonus; any other
                // value is a plain tile.
                if (tType == 99) //Base at height of oPos
                {
                    Transform tb = Instantiate(inst.cubeBase, new Vector3(yy, oPos, xx), Quaternion.identity) as Transform;
                    tb.name = indx;
                    tb.parent = transform;
                    Special sp = tb.GetComponent<Special>();
                    // Each special gets the key "index_(height - 1)"; for example, index 28 at
                    // height 3 gives "28_2".
                    if (sp != null) sp.Setup(tType, string.Format("{0}_{1}", indx, oPos - 1));
                    bases.Add(tb);
                }
                else if (tType == 98) //Spawner at height of oPos
                {
                    Transform tb = Instantiate(inst.cubeSpawn, new Vector3(yy, oPos, xx), Quaternion.identity) as Transform;
                    tb.name = indx;
                    tb.parent = transform;	
                    Special sp = tb.GetComponent<Special>();
                    if (sp != null) sp.Setup(tType, string.Format("{0}_{1}", indx, oPos - 1));
                    spawners.Add(tb);
                }
                else if (tType == 97) //Tower at height of oPos
                {
                    Transform tb = Instantiate(inst.cubeTower, new Vector3(yy, oPos, xx), Quaternion.identity) as Transform;
                    tb.name = indx;
                    tb.parent = transform;
                    Special sp = tb.GetComponent<Special>();
                    if (sp != null) sp.Setup(tType, string.Format("{0}_{1}", indx, oPos - 1));
                }
                else if (tType == 96) //Sniping Post at height of oPos
                {
                    //locations
                    if (locations.Count < 100)
                    {
                        Transform tb = Instantiate(inst.cubeSniper, new Vector3(yy, oPos, xx), Quaternion.identity) as Transform;
                        tb.name = indx;
                        tb.parent = transform;
                        Special sp = tb.GetComponent<Special>();
                        locations.Add(tb);
                        if (sp != null) sp.Setup(tType, string.Format("{0}_{1}", indx, oPos - 1));
                    }
                }
                else if (tType == 95) //Bonus at height of oPos
                {
                    Transform tb = Instantiate(inst.cubeBonus, new Vector3(yy, oPos, xx), Quaternion.identity) as Transform;
                    tb.name = indx;
                    tb.parent = transform;
                    Special sp = tb.GetComponent<Special>();
                    if (sp != null) sp.Setup(tType, string.Format("{0}_{1}", indx, oPos - 1));
                }
                else
                {
                    // Plain tiles are created at height 0 and then moved to their saved height,
                    // with the saved vertical scale applied.
                    Transform tb = Instantiate(cubeTile, new Vector3(yy, 0, xx), Quaternion.identity) as Transform;
                    tiles.Add(tb.GetComponent<Tile>());
                    tb.parent = transform;
                    tb.name = indx;
                    tb.localScale = new Vector3(1, oY, 1);
                    tb.localPosition = new Vector3(tb.localPosition.x, oPos, tb.localPosition.z);
                }
            }

            if (tiles.Count > 0)
            {
                foreach (Tile t in tiles)
                {
                    t.Setup();
                }
            }

            // This method never adds to specials itself, so the loop only sees entries placed
            // there elsewhere.
            if (specials.Count > 0)
            {
                foreach (Special s in specials)
                {
                    s.AttatchToParent();
                }
            }

            currentLevelName = currentLevel.name;
        }
        else
        {
            Debug.Log("Cant edit level with ID " + uid);
        }

    }

    /// <summary>
    /// Entry point of the save chain: builds the same string as SaveLevel and stores it on
    /// currentLevel, then TakeScreenshot continues through the upload to the server save.
    /// </summary>
    private void SaveUserLevelLocal(bool publish)
    {
        savingLevel = true;
        StartCoroutine(ShowMessage("SAVING LEVEL DATA, PLEASE WAIT...", 2));
        //Generate Level Datastring

        string levelData = string.Format("{0},{1},{2},{3},", width, height, width * height, levelType);
        int spawnerCount = 0;
        foreach (Special spawn in specials)
        {
            if (spawn && spawn.type == 98)
                spawnerCount++;
        }
        levelData += string.Format("{0}|", spawnerCount);

        //LOOP TILES
        foreach (Tile tile in tiles)
        {
            if (tile)
            {
                levelData += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}|", tile.transform.name, tile.transform.localPosition.y, tile.transform.localScale.y, tile.type);
            }
        }

        //Add on each special
        foreach (Special spawn in specials)
        {
            if (spawn)
            {
                levelData += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}|", spawn.transform.name, spawn.transform.localPosition.y, spawn.transform.localScale.y, spawn.type);
            }
        }


        levelData += "OK";

        if (levelData != "OK")
        {
            currentLevel.leveldata = levelData;
            // Publishing sets status 0 before the chain starts, so SaveUserLevel sends the public
            // status.
            if (publish) currentLevel.status = 0;
            StartCoroutine(TakeScreenshot());
        }
        else
        {
            currentLevel.leveldata = string.Empty;
            StartCoroutine(ShowError("ERROR SAVING LEVEL", 3));
        }
    }

    //### HELPERS

    public int GetWidth(int index, int width)
    {
        // Integer division by the row length gives the outer index; for example, 28 / 13 = 2.
        int result = index / width;
        return result;
    }

    public int GetHeight(int index, int width)
    {
        // The remainder gives the inner index; for example, 28 % 13 = 2.
        int result = index % width;
        return result;
    }


    /// <summary>
    /// Path test: spawns a link above each raised tile, rescans the graph, checks that each link
    /// can reach the first base, then checks the required base and location paths and sets
    /// testError on any failure.
    /// </summary>
    IEnumerator MapLevel()
    {
        // Destroy only takes effect at the end of the frame, so old links are gone by the time the
        // short wait before the scan ends.
        links.Clear();

        GameObject[] thelinks = GameObject.FindGameObjectsWithTag("NavLink");
        foreach (GameObject t in thelinks)
            Destroy(t);



        pathfindingMessageExtra = string.Empty;
        pathfindingMessage = "ADDING NAVIGATION POSITIONS";


        for (int i = 0; i < tiles.Count; i++)
        {
            // Tiles get a "tileID_(height + 1)" key in the same form that specials use.
            tiles[i].tileName = string.Format("{0}_{1}", tiles[i].tileID, ((int)tiles[i].transform.localPosition.y + 1));
            // && binds tighter than ||, so a link is made for any tile above ground or any ground
            // tile taller than one unit.
            if (tiles[i].transform.position.y > 0f || tiles[i].transform.localScale.y > 1f && tiles[i].transform.position.y == 0f)
            {
                Transform link = Instantiate(navLink, tiles[i].transform.position + Vector3.up * tiles[i].transform.localScale.y, Quaternion.identity) as Transform;
                links.Add(link);
                link.parent = _Navlinks;
                // The link sits on the tile's top face and is named by its top height; for
                // example, a ground tile of scale 3 gives a link at y 3 named "id_2".
                link.name = string.Format("{0}_{1}", tiles[i].tileID, (int)tiles[i].transform.localPosition.y + tiles[i].transform.localScale.y - 1);
            }
        }

        yield return new WaitForSeconds(0.2f);

        // Rescans the graph so the new height changes and links count before any path is
        // requested.
        Astar.Scan();

        pathfindingMessage += "\nCHECKING PLACEMENT OF " + links.Count + " POSITIONS";

        string placementData = string.Empty;
        int valid = 0;
        int invalid = 0;
        linkCheck = 0;

        yield return new WaitForSeconds(0.5f);

        while (linkCheck < links.Count)
        {
            currentLink = links[linkCheck].transform;

            currentLink.shake(0.2f, new Vector3(0, 0.5f, 0), ShakeType.Scale, 1, false);
            // Reads bases[0] without a guard; PUBLISH only starts a test once the counts guarantee
            // at least one base.
            if (currentLink.localPosition != bases[0].position && seeker != null)
            {
                if (p == null)
                {
                    p = seeker.GetNewPath(currentLink.position, bases[0].position);
                    p.nnConstraint = NNConstraint.None;
                }
                else
                {
                    p.Reset(currentLink.position, bases[0].position, null);
                }

                seeker.StartPath(p, null, -1);

                // Waits a frame at a time until the seeker finishes, so each path completes before
                // p is reset for the next one.
                while (!seeker.IsDone())
                {
                    yield return null;
                }

                // An unreachable link is only counted and logged; it does not set testError or
                // block publishing.
                if (p.error)
                {
                    D.Log(" Link " + links[linkCheck].name + " is invalid! " + p.errorLog);
                    invalid++;
                }
                else
                {
                    // For type 0 every reachable link that is not on a base or spawner is a
                    // placement spot; for other types only links whose name matches a type 96
                    // special count.
                    if (levelType == 0)
                    {
                        if (IsNotBase(links[linkCheck].position))
                        {
                            placementData += string.Format("{0}|", currentLink.name, currentLink.localPosition.y);
                            D.Log("Good Link " + links[linkCheck].name);
                            valid++;
                        }
                    }
                    else
                    {
                        Special s = specials.Find(pp => pp.tileName == currentLink.name);
                        if (s != null)
                        {
                            if (s.type == 96 && IsNotBase(links[linkCheck].position))
                            {
                                placementData += string.Format("{0}|", currentLink.name, currentLink.localPosition.y - 1);
                                D.Log("Valid VS Position " + links[linkCheck].name);
                                valid++;
                            }
                            else
                            {
                                D.Log("ISSUE: " + s.type + " and " + IsNotBase(links[linkCheck].position));
                            }
                        }
                        else
                        {
                            D.Log("ISSUE: Special not found - " + currentLink.name);
                        }
                    }
                }
            }


            pathfindingMessageExtra = string.Format("\n\nPROCESSING POSITION {0} OF {1}", linkCheck + 1, links.Count);
            linkCheck++;

        }

        yield return new WaitForSeconds(1.5f);

        pathfindingMessageExtra = string.Empty;
        pathfindingMessage += "\n\nCOMPLETED CHECKS FOR " + links.Count + " POSITIONS";
        // Placement data is "name|name|...OK", stored now and replaced with an empty string below
        // if any base path fails.
        placementData += "OK";
        currentLevel.placementdata = placementData;
        D.Log(currentLevel.placementdata);


        //Check paths between bases

        pathfindingMessage += "\n\nCHECKING PATHS BETWEEN BASES";

        if (p == null)  // no position was checked above (no raised block)
        {
            p = seeker.GetNewPath(bases[0].position, bases[0].position);
            p.nnConstraint = NNConstraint.None;
        }

        // Type 0 checks every spawner against the base; type 1 also checks every location; type 2
        // checks every other base and every location against base 1.
        if (currentLevel.type == 0)
        {
            for (int pp = 0; pp < spawners.Count; pp++)
            {
                p.Reset(bases[0].position, spawners[pp].position, null);
                seeker.StartPath(p, null, -1);

                while (!seeker.IsDone())
                {
                    yield return null;
                }

                if (p.error)
                {
                    testError = true;
                    pathfindingMessage += "\nERROR: ENEMY BASE #" + (pp + 1) + " CANNOT REACH PLAYER BASE!";
                }
            }
        }
        else if (currentLevel.type == 1)
        {
            for (int pp = 0; pp < spawners.Count; pp++)
            {
                p.Reset(bases[0].position, spawners[pp].position, null);
                seeker.StartPath(p, null, -1);

                while (!seeker.IsDone())
                {
                    yield return null;
                }

                if (p.error)
                {
                    testError = true;
                    pathfindingMessage += "\nERROR: ENEMY BASE #" + (pp + 1) + " CANNOT REACH PLAYER BASE!";
                }
            }

            for (int pp = 0; pp < locations.Count; pp++)
            {
                p.Reset(bases[0].position, locations[pp].position, null);
                seeker.StartPath(p, null, -1);

                while (!seeker.IsDone())
                {
                    yield return null;
                }

                if (p.error)
                {
                    testError = true;
                    pathfindingMessage += "\nERROR: LOCATION #" + (pp + 1) + " CANNOT REACH BASE 1 !";
                }
            }

        }
        else if (currentLevel.type == 2)
        {
            for (int pp = 1; pp < bases.Count; pp++)
            {
                p.Reset(bases[0].position, bases[pp].position, null);
                seeker.StartPath(p, null, -1);

                while (!seeker.IsDone())
                {
                    yield return null;
                }

                if (p.error)
                {
                    testError = true;
                    pathfindingMessage += "\nERROR: BASE #" + (pp + 1) + " CANNOT REACH BASE 1 !";
                }
            }

            for (int pp = 0; pp < locations.Count; pp++)
            {
                p.Reset(bases[0].position, locations[pp].position, null);
                seeker.StartPath(p, null, -1);

                while (!seeker.IsDone())
                {
                    yield return null;
                }

                if (p.error)
                {
                    testError = true;
                    pathfindingMessage += "\nERROR: LOCATION #" + (pp + 1) + " CANNOT REACH BASE 1 !";
                }
            }
        }

        // A failed check empties placementdata, so a level that fails the test carries no
        // placement spots.
        if (testError)
        {
            pathfindingMessage += "\n\nPLEASE FIX THE ABOVE ERRORS!";
            placementData = string.Empty;
            currentLevel.placementdata = placementData;
        }
        else
        {
            pathfindingMessage += "\n\nCONGRATULATIONS! YOUR LEVEL PASSED OUR RIGOROUS TESTS";
            currentLevel.placementdata = placementData;
        }

        yield return new WaitForSeconds(1);

    }

    /// <summary>
    /// False when the position equals the first base exactly, or matches any spawner or base after
    /// rounding each axis; (2.4, 3.0, -1.6) rounds to (2, 3, -2).
    /// </summary>
    private bool IsNotBase(Vector3 pos)
    {
        bool isNotBase = true;
        if (pos == bases[0].position)
        {
            isNotBase = false;
        }

        foreach (Transform s in spawners)
        {
            if (Mathf.Round(pos.x) == Mathf.Round(s.position.x))
            {
                if (Mathf.Round(pos.y) == Mathf.Round(s.position.y))
                {
                    if (Mathf.Round(pos.z) == Mathf.Round(s.position.z))
                    {
                        isNotBase = false;
                    }
                }
            }
        }

        foreach (Transform t in bases)
        {
            if (Mathf.Round(pos.x) == Mathf.Round(t.position.x))
            {
                if (Mathf.Round(pos.y) == Mathf.Round(t.position.y))
                {
                    if (Mathf.Round(pos.z) == Mathf.Round(t.position.z))
                    {
                        isNotBase = false;
                    }
                }
            }
        }

        return isNotBase;

    }

    /// <summary>
    /// Linear search by id; returns null when no loaded level has that id.
    /// </summary>
    private UserLevel GetLevel(int uid)
    {
        foreach (UserLevel l in userLevelList)
        {
            if (l.id == uid)
            {
                return l;
            }
        }
        return null;
    }
    //////SCREENSHOT AND CROP
    IEnumerator TakeScreenshot()
    {
        // Setting screenShot stops Update's input handling and hides the GUI; the ground is hidden
        // and one frame passes before the camera is moved.
        screenShot = true;
        groundCollider.gameObject.SetActive(false);
        yield return null;
        if (rayHitOld.collider != null)
        {
            rayHitOld.collider.gameObject.SendMessage("hilight", false);
        }

        Vector3 currentCamPos = cameraNull.localEulerAngles;
        float currentCamFOV = Camera.main.fieldOfView;

        // A fixed angle and 30 degree FOV make every thumbnail look alike; the camera backs off by
        // the larger level dimension, so a 13x13 level puts it at z -13 and the backdrop at z 63.
        cameraNull.localEulerAngles = new Vector3(6, 54, 0);

        float maxLength = Mathf.Max(width, height);
        Camera.main.fieldOfView = 30;
        Camera.main.transform.localPosition = new Vector3(0, 0, -(maxLength + maxLength) / 2);
        gradientBackground.transform.localPosition = new Vector3(0, 0, 50 + (maxLength + maxLength) / 2);

        // The visible height at distance d is 2 tan(fov/2) d, about 33.8 at 30 degrees and 63, and
        // the backdrop's horizontal axes are scaled to that times the aspect ratio so it fills the
        // frame.
        float theight = 2.0f * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad) * (gradientBackground.transform.localPosition.z);
        gradientBackground.transform.localScale = new Vector3(theight * Camera.main.aspect, 1, theight * Camera.main.aspect);
        gradientBackground.SetActive(true);

        foreach (Special sn in specials)
        {
            // Unit location markers are hidden for the photo and shown again after the upload
            // starts.
            if (sn.type == 96)//UnitLocations
            sn.gameObject.SetActive(false);
		}

        // ReadPixels must run after rendering finishes, or the frame it reads is incomplete.
        yield return new WaitForEndOfFrame();

        //## 1.5 Ratio - 1000x667
        int twidth = 0;
        Texture2D tex;
        // Crops the centre to a 3:2 area. At 1920x1080, 1620 wide from x 150; at 2048x1536 the
        // width limits, giving 1365 high from y 86.
        if ((Screen.height * 1.5f) <= Screen.width)
        {
            twidth = Mathf.RoundToInt(Screen.height * 1.5f);
            tex = new Texture2D(twidth, Screen.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect((Screen.width / 2) - (twidth / 2), 0, twidth, Screen.height), 0, 0);
        }
        else
        {
            twidth = Mathf.RoundToInt(Screen.width / 1.5f);
            tex = new Texture2D(Screen.width, twidth, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, (Screen.height / 2) - (twidth / 2), Screen.width, twidth), 0, 0);
        }

        yield return new WaitForEndOfFrame();
        tex.Apply();
        yield return new WaitForEndOfFrame();
        // A 150x100 copy gets a two pixel black border, which is why columns 148 and 149 and rows
        // 98 and 99 are painted.
        Texture2D thumbnail = JPGTools.TextureResize(tex, 150, 100, true);

        int y = 0;
        int x = 0;
        for (y = 0; y < thumbnail.height; y++)
        {
            thumbnail.SetPixel(0, y, Color.black);
            thumbnail.SetPixel(1, y, Color.black);
            thumbnail.SetPixel(148, y, Color.black);
            thumbnail.SetPixel(149, y, Color.black);
        }

        for (x = 0; x < thumbnail.width; x++)
        {
            thumbnail.SetPixel(x, 0, Color.black);
            thumbnail.SetPixel(x, 1, Color.black);
            thumbnail.SetPixel(x, 98, Color.black);
            thumbnail.SetPixel(x, 99, Color.black);
        }

        yield return new WaitForEndOfFrame();
        thumbnail.Apply();
        yield return new WaitForEndOfFrame();
        // JPEG bytes at quality 85 are what gets uploaded; the PNG is written only to local
        // storage under the level id.
        JPGEncoder encoder_150 = new JPGEncoder(thumbnail, 85);
        encoder_150.doEncoding();
        byte[] bytes = thumbnail.EncodeToPNG();
        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + currentLevel.id + ".png", bytes);

        //Update Thumb Lists
        foreach(UserLevel u in UserLevels.userLevelPlaylist)
        {
            // Replaces the playlist thumbnail of any matching level so menus show the new image
            // without a reload.
            if(u.id == currentLevel.id)
            {
                u.thumbnail = thumbnail;
            }
        }

        //Big version
        thumbnail = JPGTools.TextureResize(tex, 600, 400, true);

        yield return new WaitForEndOfFrame();
        for (y = 0; y < thumbnail.height; y++)
        {
            thumbnail.SetPixel(0, y, Color.grey);
            thumbnail.SetPixel(1, y, Color.grey);
            thumbnail.SetPixel(598, y, Color.grey);
            thumbnail.SetPixel(599, y, Color.grey);
        }

        for (x = 0; x < thumbnail.width; x++)
        {
            thumbnail.SetPixel(x, 0, Color.grey);
            thumbnail.SetPixel(x, 1, Color.grey);
            thumbnail.SetPixel(x, 398, Color.grey);
            thumbnail.SetPixel(x, 399, Color.grey);
        }

        yield return new WaitForEndOfFrame();
        thumbnail.Apply();
        yield return new WaitForEndOfFrame();

        JPGEncoder encoder_600 = new JPGEncoder(thumbnail, 80);
        encoder_600.doEncoding();
        bytes = thumbnail.EncodeToPNG();
        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/high_" + currentLevel.id + ".png", bytes);

        yield return null;
        Destroy(tex);
        Destroy(thumbnail);     // the big one, encoded; the small one stays with the playlist
        yield return null;


        // Both JPEG versions go up in one form, named by level id; UploadThumbComplete continues
        // the save chain.
        WWWForm form = new WWWForm();
        string nm = currentLevel.id.ToString() + ".jpg";
        string nmh = "high_" + currentLevel.id.ToString() + ".jpg";
        form.AddField("action", "Upload Image");
        form.AddBinaryData("fileUpload", encoder_150.GetBytes(), nm, "image/jpeg");
        form.AddBinaryData("fileUploadH", encoder_600.GetBytes(), nmh, "image/jpeg");

        yield return null;
        CoroutineHandler.DataConnection(form, "http://levels.example/scores/upload_level_thumb.php", UploadThumbComplete);
        yield return null;
        //### RESET CAMERA
        cameraNull.localEulerAngles = currentCamPos;
        Camera.main.fieldOfView = currentCamFOV;
        Camera.main.transform.localPosition = Vector3.zero;

        foreach (Special sn in specials)
        {
            if (sn.type == 96)//UnitLocations
            sn.gameObject.SetActive(true);
        }

        gradientBackground.SetActive(false);
        groundCollider.gameObject.SetActive(true);
        // Clearing the flag unblocks input and GUI drawing.
        screenShot = false;


    }


    public void UploadThumbComplete(string data, bool success)
    {
        if (success)
        {
            StartCoroutine(ShowMessage("LEVEL THUMBNAIL UPLOADED", 3));
		}
        else
        {
            StartCoroutine(ShowError("LEVEL THUMBNAIL FAILED TO UPLOAD!", 3));
        }

        // The level data is saved even if the thumbnail upload failed; only batch thumbnail fixing
        // skips this step.
        if (!fixThumbs)
            StartCoroutine(SaveUserLevel());
    }

    /// <summary>
    /// deletingLevel disables the delete panel's buttons until DeleteLevelComplete runs.
    /// </summary>
    private void DeleteLevel()
    {
        deletingLevel = true;
        deleteError = string.Empty;
        WWWForm form = new WWWForm();
        form.AddField("levelid", currentLevel.id.ToString());
        form.AddField("userid", GameManager.personalIdentifier);
        CoroutineHandler.DataConnection(form, "http://levels.example/scores/delete_level.php", DeleteLevelComplete);

    }

    private void DeleteLevelComplete(string data, bool success)
    {
        if (success)
        {
            // On success the scene is emptied and the list is marked stale; on failure the delete
            // panel stays open with the error text.
            ClearCurrentLevel();
            showDeletePanel = false;
            needsRefresh = true;
        }
        else
        {
            deleteError = "COULD NOT DELETE LEVEL FROM SERVER";
        }

        deletingLevel = false;
    }

    //################### BAD WORDS CHECK ###########################

    private void LoadBadWords()
    {
        // Both blocklists are rebuilt from the same fixed words, then the names already taken are
        // requested from the server.
        BadWords.Clear();
        BadUserNames.Clear();

        BadWords.Add("CUNT");
        BadWords.Add("FUCK");
        BadWords.Add("SHIT");
        BadWords.Add("ARSE");
        BadWords.Add("DICK");
        BadWords.Add("ANONYMOUS");
        BadWords.Add("BITCH");
        BadWords.Add("COCK");
        BadWords.Add("BULLSHIT");
        BadWords.Add("DICKHEAD");

        BadUserNames.Add("CUNT");
        BadUserNames.Add("FUCK");
        BadUserNames.Add("SHIT");
        BadUserNames.Add("ARSE");
        BadUserNames.Add("DICK");
        BadUserNames.Add("ANONYMOUS");
        BadUserNames.Add("BITCH");
        BadUserNames.Add("COCK");
        BadUserNames.Add("BULLSHIT");
        BadUserNames.Add("DICKHEAD");


        WWWForm form = new WWWForm();
        form.AddField("userid", GameManager.personalIdentifier);
        CoroutineHandler.DataConnection(form, "http://levels.example/scores/get_level_names.php", LoadBadWordsComplete);
    }

    private void LoadBadWordsComplete(string data, bool success)
    {
        if (success)
        {
            // The response is a colon-separated list, uppercased into TakenNames; the list is
            // appended to, not cleared.
            if (!string.IsNullOrEmpty(data))
            {
                string[] alllevels = data.Split(':');
                foreach (string l in alllevels)
                {
                    TakenNames.Add(l.ToUpper());
                }
            }
        }
        else
        {
            Debug.Log("ERROR: " + data);
        }
    }
    //################ CHECK USER NAME ##########################

    public bool CheckUserName()
    {
        // A player name fails if it is empty, has a leading or trailing space, equals a blocked
        // word, contains @ | : or ', or starts or ends with a blocked word.
        if (GameManager.settings.opt_playername == string.Empty)
        {
            return false;
        }

        if (GameManager.settings.opt_playername.StartsWith(" ") || GameManager.settings.opt_playername.EndsWith(" "))
        {
            return false;
        }

        if (BadUserNames.Contains(GameManager.settings.opt_playername.ToUpper()))
        {
            return false;
        }

        // These characters include the pipe and colon that separate entries in this file's level
        // and name data.
        if (GameManager.settings.opt_playername.Contains("@") || GameManager.settings.opt_playername.Contains("|") || GameManager.settings.opt_playername.Contains(":") || GameManager.settings.opt_playername.Contains("'"))
        {
            return false;
        }

        bool ok = true;
        foreach (string b in BadUserNames)
        {
            // Prefix and suffix checks catch names such as "ANONYMOUSX" and "XANONYMOUS"; a
            // blocked word in the middle is allowed.
            if (GameManager.settings.opt_playername.ToUpper().EndsWith(b)) ok = false;
            if (GameManager.settings.opt_playername.ToUpper().StartsWith(b)) ok = false;
        }

        return ok;
    }

    public bool CheckLevelName()
    {
        // A level name needs at least 3 characters, no edge spaces, none of the listed separator
        // or path characters, no blocked word anywhere inside it, and no exact match with a taken
        // name.
        if (newLevelName.Length < 3)
        {
            return false;
        }

        if (newLevelName.StartsWith(" ") || newLevelName.EndsWith(" "))
        {
            return false;
        }

        // With empty blocklists the lists are reloaded here, which also sends another taken-names
        // request; OnGUI calls this every frame.
        if (BadWords.Count == 0)
        {
            LoadBadWords();
        }

        if (BadWords.Contains(newLevelName.ToUpper()))
        {
            return false;
        }
        else
        {
            if (newLevelName.Contains("@") || newLevelName.Contains("|") || newLevelName.Contains(":") || newLevelName.Contains("'") || newLevelName.Contains("~") || newLevelName.Contains("&") || newLevelName.Contains(",") || newLevelName.Contains("\\") || newLevelName.Contains("/"))
            {
                return false;
            }

            foreach (string b in BadWords)
            {
                // Substring match, stricter than the prefix and suffix rule used for player names.
                if (newLevelName.ToUpper().Contains(b)) return false;
            }

            foreach (string l in TakenNames)
            {
                // Both sides are uppercase, so taken names match regardless of case.
                if (newLevelName.ToUpper() == l) return false;
            }
        }

        return true;
    }
}
