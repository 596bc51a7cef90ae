/*
 * Reads pad buttons, sticks, triggers and the directional pad through Unity's Input class for pad
 * indices 0 to 4. Buttons are found by adding a per-name offset from InputTags to a per-pad start
 * value and casting the sum to KeyCode. Axes are found by filling the pad index into "{0}" format
 * strings. One of the two mapping methods fills the tags, the icons and the axis names, while
 * isMac picks how the triggers are read. GetNavigation and the combo checks build on these
 * readers, and the file also holds a byte buffer and a clamped texture pixel reader.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Left and Right work with GetStickValue, GetAxisX and GetAxisY, and the DPad values only with
/// GetAxisButton; every other pairing returns 0 or false.
/// </summary>
public enum Sticks
{
    Left,
    Right,
    DPadLeft,
    DPadRight,
    DPadUp,
    DPadDown
}

/// <summary>
/// None is returned both while navigation is throttled and when nothing is pressed.
/// </summary>
public enum Navigation
{
    None,
    Left,
    Right,
    Up,
    Down
}

public class InputController : MonoBehaviour
{
   
    public static InputController inst;

	private bool isMac;

	/// <summary>
	/// Maps a button name to an offset that is added to a pad's start value before the cast to
	/// KeyCode; looking up a name that is not present throws KeyNotFoundException.
	/// </summary>
	private Dictionary<string, int> InputTags = new Dictionary<string, int>();
	
	/// <summary>
	/// Icon keys differ from the tag keys: the directional pad has a single "DPAD" image, and the
	/// sticks use "LEFTSTICK" and "RIGHTSTICK" rather than the _PUSH names.
	/// </summary>
	public Dictionary<string, Texture2D> InputImages = new Dictionary<string, Texture2D>();
	
	/// <summary>
	/// Base integers for pads 0 to 4, added to a tag offset; any pad index outside 1 to 4 falls
	/// back to joystick0Start.
	/// </summary>
	private int joystick0Start;
	private int joystick1Start;
	private int joystick2Start;
	private int joystick3Start;
	private int joystick4Start;

	/// <summary>
	/// Format strings whose {0} becomes the pad index, so pad 2 reads "J2_LEFT_HORIZONTAL"; each
	/// filled name must exist as an axis in Unity's Input Manager, or GetAxisRaw throws.
	/// </summary>
	private string jLH = "J{0}_LEFT_HORIZONTAL";
	private string jLV = "J{0}_LEFT_VERTICAL";
	
	private string jRH = "J{0}_RIGHT_HORIZONTAL";
	private string jRV = "J{0}_RIGHT_VERTICAL";
	
	/// <summary>
	/// Shared by all pads; each is cleared the first time its trigger axis reads non-zero on the
	/// Mac path, and it stays cleared.
	/// </summary>
	private bool firstRightTrigger = true;
	private bool firstLeftTrigger = true;

	/// <summary>
	/// A Time.time value before which GetNavigation returns None; it is shared by all pads, so
	/// navigating on one pad also throttles the others.
	/// </summary>
	private float nextNavigation;
	private string jLT;
	private string jRT;
	
	private string jDPadH;
	private string jDPadV;

    private float nextAxisButtonCheck;

	private void LoadInputTags()
	{
	
	}

    private void Awake()
    {
        Destroy(gameObject);
    }

	/// <summary>
	/// Mac layout: button offsets run from 5 to 19, each trigger has its own axis, and the default
	/// stick names stay in place. Dictionary.Add throws on a duplicate key, so only one mapping
	/// method may run, and only once per instance.
	/// </summary>
	private void MacButtonMappings()
	{
		D.Log("Not Windows");
		jLT = "J{0}_LT";
		jRT = "J{0}_RT";
		
		InputTags.Add("DPAD_UP", 5);
		InputTags.Add("DPAD_DOWN", 6);
		InputTags.Add("DPAD_LEFT", 7);
		InputTags.Add("DPAD_RIGHT", 8);
		InputImages.Add("DPAD", (Texture2D)Resources.Load("Controllers/Xbox/32/d-pad", typeof(Texture2D)));
		
		InputTags.Add("START", 9);
		InputImages.Add("START", (Texture2D)Resources.Load("Controllers/Xbox/32/start", typeof(Texture2D)));
		
		InputTags.Add("BACK", 10);
		
		InputTags.Add("LEFTSTICK_PUSH", 11);
		InputImages.Add("LEFTSTICK", (Texture2D)Resources.Load("Controllers/Xbox/32/left_thumbstick", typeof(Texture2D)));
		
		InputTags.Add("RIGHTSTICK_PUSH", 12);
		InputImages.Add("RIGHTSTICK", (Texture2D)Resources.Load("Controllers/Xbox/32/left_rightstick", typeof(Texture2D)));
		
		InputTags.Add("LB", 13);
		InputImages.Add("LB", (Texture2D)Resources.Load("Controllers/Xbox/32/left_bumper", typeof(Texture2D)));
		
		InputTags.Add("RB", 14);
		InputImages.Add("RB", (Texture2D)Resources.Load("Controllers/Xbox/32/right_bumper", typeof(Texture2D)));
		
		InputTags.Add("XBOX", 15);
		
		InputTags.Add("A", 16);		
		InputImages.Add("A", (Texture2D)Resources.Load("Controllers/Xbox/32/facebutton_a", typeof(Texture2D)));
		
		InputTags.Add("B", 17);		
		InputImages.Add("B", (Texture2D)Resources.Load("Controllers/Xbox/32/facebutton_b", typeof(Texture2D)));
		
		InputTags.Add("X", 18);
		InputImages.Add("X", (Texture2D)Resources.Load("Controllers/Xbox/32/facebutton_x", typeof(Texture2D)));
		
		InputTags.Add("Y", 19);		
		InputImages.Add("Y", (Texture2D)Resources.Load("Controllers/Xbox/32/facebutton_y", typeof(Texture2D)));
	}
	
	/// <summary>
	/// Windows layout: the face buttons are offsets 0 to 3, the stick axes use the _W names, and
	/// the directional pad is read from axes while its tags are set to -1.
	/// </summary>
	private void WinButtonMappings()
	{
		D.Log("Windows");
		jLH = "J{0}_LEFT_HORIZONTAL";
		jLV = "J{0}_LEFT_VERTICAL";
		
		jRH = "J{0}_RIGHT_HORIZONTAL_W";
		jRV = "J{0}_RIGHT_VERTICAL_W";
		
		// Both triggers read one combined axis: GetLeftTrigger returns its positive part, and
		// GetRightTrigger its negative part as a positive value.
		jLT = "J{0}_TRIGGERS_W";
		jRT = "J{0}_TRIGGERS_W";

		InputTags.Add("DPAD_UP", -1);
		InputTags.Add("DPAD_DOWN", -1);
		InputTags.Add("DPAD_LEFT", -1);
		InputTags.Add("DPAD_RIGHT", -1);
		InputImages.Add("DPAD", (Texture2D)Resources.Load("Controllers/Xbox/32/d-pad", typeof(Texture2D)));

		jDPadH = "J{0}_DPAD_H";
		jDPadV = "J{0}_DPAD_V";
		
		InputTags.Add("START", 7);
		InputImages.Add("START", (Texture2D)Resources.Load("Controllers/Xbox/32/start", typeof(Texture2D)));
		
		InputTags.Add("BACK", 6);
		
		InputTags.Add("LEFTSTICK_PUSH", 8);
		InputImages.Add("LEFTSTICK", (Texture2D)Resources.Load("Controllers/Xbox/32/left_thumbstick", typeof(Texture2D)));
		
		InputTags.Add("RIGHTSTICK_PUSH", 9);
		InputImages.Add("RIGHTSTICK", (Texture2D)Resources.Load("Controllers/Xbox/32/left_rightstick", typeof(Texture2D)));
		
		InputTags.Add("LB", 4);
		InputImages.Add("LB", (Texture2D)Resources.Load("Controllers/Xbox/32/left_bumper", typeof(Texture2D)));
		
		InputTags.Add("RB", 5);
		InputImages.Add("RB", (Texture2D)Resources.Load("Controllers/Xbox/32/right_bumper", typeof(Texture2D)));
		
		InputTags.Add("XBOX", -1);
		
		InputTags.Add("A", 0);		
		InputImages.Add("A", (Texture2D)Resources.Load("Controllers/Xbox/32/facebutton_a", typeof(Texture2D)));
		
		InputTags.Add("B", 1);		
		InputImages.Add("B", (Texture2D)Resources.Load("Controllers/Xbox/32/facebutton_b", typeof(Texture2D)));
		
		InputTags.Add("X", 2);
		InputImages.Add("X", (Texture2D)Resources.Load("Controllers/Xbox/32/facebutton_x", typeof(Texture2D)));
		
		InputTags.Add("Y", 3);		
		InputImages.Add("Y", (Texture2D)Resources.Load("Controllers/Xbox/32/facebutton_y", typeof(Texture2D)));	
		
	}

    #region Button Input

    public bool GetInput(string tag)
    {
        return GetInput(0, tag);
    }
    
    /// <summary>
    /// Example: on Windows, "B" has offset 1, so pad 3 checks KeyCode(joystick3Start + 1) with
    /// GetKey, which is true on every frame the button is held.
    /// </summary>
    public bool GetInput(int joystick, string tag)
    {
    	bool output = false;
        switch (joystick)
        {
            case 1: output = Input.GetKey((KeyCode)(InputTags[tag] + joystick1Start)); break;
            case 2: output = Input.GetKey((KeyCode)(InputTags[tag] + joystick2Start)); break;
            case 3: output = Input.GetKey((KeyCode)(InputTags[tag] + joystick3Start)); break;
            case 4: output = Input.GetKey((KeyCode)(InputTags[tag] + joystick4Start)); break;
            default: output = Input.GetKey((KeyCode)(InputTags[tag] + joystick0Start)); break;
        }
        return output;
    }
    
    public bool GetInputDown(string tag)
    {
        return GetInputDown(0, tag);
    }

    /// <summary>
    /// Same lookup as GetInput, but true only on the frame the button goes down.
    /// </summary>
    public bool GetInputDown(int joystick, string tag)
    {
    	bool output = false;
        switch (joystick)
        {
            case 1: output = Input.GetKeyDown((KeyCode)(InputTags[tag] + joystick1Start)); break;
            case 2: output = Input.GetKeyDown((KeyCode)(InputTags[tag] + joystick2Start)); break;
            case 3: output = Input.GetKeyDown((KeyCode)(InputTags[tag] + joystick3Start)); break;
            case 4: output = Input.GetKeyDown((KeyCode)(InputTags[tag] + joystick4Start)); break;
            default: output = Input.GetKeyDown((KeyCode)(InputTags[tag] + joystick0Start)); break;
        }
        return output;
    }

	public bool GetInputUp(string tag)
    {
        return GetInputUp(0, tag);
    }

    /// <summary>
    /// Same lookup as GetInput, but true only on the frame the button is released.
    /// </summary>
    public bool GetInputUp(int joystick, string tag)
    {
    	bool output = false;
        switch (joystick)
        {
            case 1: output = Input.GetKeyUp((KeyCode)(InputTags[tag] + joystick1Start)); break;
            case 2: output = Input.GetKeyUp((KeyCode)(InputTags[tag] + joystick2Start)); break;
            case 3: output = Input.GetKeyUp((KeyCode)(InputTags[tag] + joystick3Start)); break;
            case 4: output = Input.GetKeyUp((KeyCode)(InputTags[tag] + joystick4Start)); break;
            default: output = Input.GetKeyUp((KeyCode)(InputTags[tag] + joystick0Start)); break;
        }
        return output;
    }

    #endregion

    #region Stick Input

    public float GetStickValue(Sticks stick)
    {
        return GetStickValue(0, stick);
    }

    /// <summary>
    /// Adds the absolute X and Y values, so the result runs from 0 to 2 and is not a Euclidean
    /// length; for example X = -0.6 and Y = 0.8 give 1.4.
    /// </summary>
    public float GetStickValue (int joystick, Sticks stick)
    {
        float output = 0;
        switch (stick)
        {
            case Sticks.Left:
                output = Mathf.Abs(Input.GetAxisRaw(string.Format(jLH,joystick))) + Mathf.Abs(Input.GetAxisRaw(string.Format(jLV,joystick))); break;
            case Sticks.Right:
                output = Mathf.Abs(Input.GetAxisRaw(string.Format(jRH, joystick))) + Mathf.Abs(Input.GetAxisRaw(string.Format(jRV, joystick))); break;
            default:
                output = 0; break;
        }
        return output;
    }

    public bool GetAxisButton(Sticks stick)
    {
        return GetAxisButton(0, stick);
    }

    /// <summary>
    /// Only the sign of the axis counts, and zero gives false in every direction; a negative
    /// vertical value counts as up and a positive one as down.
    /// </summary>
    public bool GetAxisButton(int joystick, Sticks stick)
    {
        bool output = false;
        switch (stick)
        {
            case Sticks.DPadLeft:
                output = Input.GetAxisRaw(string.Format("J{0}_DPAD_H", joystick)) < 0; break;
            case Sticks.DPadRight:
                output = Input.GetAxisRaw(string.Format("J{0}_DPAD_H", joystick)) > 0; break;
            case Sticks.DPadUp:
                output = Input.GetAxisRaw(string.Format("J{0}_DPAD_V", joystick)) < 0; break;
            case Sticks.DPadDown:
                output = Input.GetAxisRaw(string.Format("J{0}_DPAD_V", joystick)) > 0; break;
            default:
                output = false; break;
        }
        return output;
    }

    public float GetAxisX(Sticks stick)
    {
        return GetAxisX(0, stick);
    }

    /// <summary>
    /// Returns the raw axis value without Unity's smoothing; a DPad stick value returns 0.
    /// </summary>
    public float GetAxisX(int joystick, Sticks stick)
    {
        float output = 0;
        switch (stick)
        {
            case Sticks.Left:
                output = Input.GetAxisRaw(string.Format(jLH, joystick)); break;
            case Sticks.Right:
                output = Input.GetAxisRaw(string.Format(jRH, joystick)); break;
            default:
                output = 0; break;
        }
        return output;
    }
    
    public float GetAxisY(Sticks stick)
    {
        return GetAxisY(0, stick);
    }

    public float GetAxisY(int joystick, Sticks stick)
    {
        float output = 0;
        switch (stick)
        {
            case Sticks.Left:
                output = Input.GetAxisRaw(string.Format(jLV, joystick)); break;
            case Sticks.Right:
                output = Input.GetAxisRaw(string.Format(jRV, joystick)); break;
            default:
                output = 0; break;
        }
        return output;
    }

    #endregion Stick Input

    #region Trigger Input

	public float GetLeftTrigger()
	{
        return GetLeftTrigger(0);
    }

    /// <summary>
    /// On Mac the result is 1 minus the raw value, so a raw 0.25 gives 0.75. A raw 0 would give 1,
    /// so while the flag is still set a reading of exactly 0 returns 0 instead. The first non-zero
    /// reading clears the flag for good; Windows returns the positive part of the shared axis.
    /// </summary>
    public float GetLeftTrigger(int joystick)
    {
        if (isMac)
        {
            if (Input.GetAxisRaw(string.Format(jLT, joystick)) == 0 && firstLeftTrigger)
            {
                return 0;
            }
            else
            {
                firstLeftTrigger = false;
                return 1f - Input.GetAxisRaw(string.Format(jLT, joystick));
            }
        }
        else
        {
            return Mathf.Max(0f, Input.GetAxisRaw(string.Format(jLT, joystick)));
        }
    }

	public float GetRightTrigger()
	{
        return GetRightTrigger(0);
    }

    /// <summary>
    /// Works like GetLeftTrigger with its own flag, except that Windows returns the negative part
    /// of the shared trigger axis, as a positive value.
    /// </summary>
    public float GetRightTrigger(int joystick)
    {
        if (isMac)
        {
            if (Input.GetAxisRaw(string.Format(jRT, joystick)) == 0 && firstRightTrigger)
            {
                return 0;
            }
            else
            {
                //At the start, we recieve a bogus value first. After reciveing the 0 value, get out of this little if loop
                //on the next invocation
                firstRightTrigger = false;
                return 1f - Input.GetAxisRaw(string.Format(jRT, joystick));
            }
        }
        else
        {
            return Mathf.Max(0f, -Input.GetAxisRaw(string.Format(jRT, joystick)));
        }
    }

    #endregion Trigger Input

    #region Combo Checkers
    
    public Navigation GetNavigation()
    {
		return GetNavigation(0);
    }
    
    /// <summary>
    /// Left, right, up and down are tested in that order, and the first match wins; the directional
    /// pad (its buttons on Mac, its axes on Windows) and the left stick past 0.5 both count. A match
    /// pushes the next check 0.2 seconds ahead, so holding a direction repeats every 0.2 seconds;
    /// for example, Left at time 10.0 makes calls before 10.2 return None. When nothing matches,
    /// the time is set slightly in the past so the next call checks at once.
    /// </summary>
    public Navigation GetNavigation(int joystick)
    {
        if (nextNavigation < Time.time)
        {
	        if ((isMac ? GetInput(joystick, "DPAD_LEFT") : GetAxisButton(joystick, Sticks.DPadLeft)) || GetAxisX(joystick, Sticks.Left) < -0.5f)
		    {
		  		nextNavigation = Time.time + .2f;
		        return Navigation.Left;
		    }
		    else if ((isMac ? GetInput(joystick, "DPAD_RIGHT") : GetAxisButton(joystick, Sticks.DPadRight)) || GetAxisX(joystick, Sticks.Left) > 0.5f)
		    {
		    	nextNavigation = Time.time + .2f;
		        return Navigation.Right;
		    }
		    else if ((isMac ? GetInput(joystick, "DPAD_UP") : GetAxisButton(joystick, Sticks.DPadUp)) || GetAxisY(joystick, Sticks.Left) > 0.5f)
		    {
		    	nextNavigation = Time.time + .2f;
		        return Navigation.Up;
		    }
		    else if ((isMac ? GetInput(joystick, "DPAD_DOWN") : GetAxisButton(joystick, Sticks.DPadDown)) || GetAxisY(joystick, Sticks.Left) < -0.5f)
		    {
		    	nextNavigation = Time.time + .2f;
		        return Navigation.Down;
		    }
		    
		    nextNavigation = Time.time - .1f;
	    }
	    return Navigation.None;
    }

    public bool CheckDebugMode()
    {
   		return CheckDebugMode(0);
    }
    
    /// <summary>
    /// Needs LB held and RB pressed on this frame; pressing both on the same frame also counts,
    /// because GetKey is already true on the frame a key goes down.
    /// </summary>
    public bool CheckDebugMode(int joystick)
    {
        if (GetInput(joystick, "LB") && GetInputDown(joystick, "RB"))
        {
			return true;
        }
        return false;
    }
    
    public bool CheckController()
    {
    	return CheckController(0);
	}
    
    /// <summary>
    /// True on any frame in which A or START is held on the given pad.
    /// </summary>
    public bool CheckController(int joystick)
    {
        if (GetInput(joystick, "A") || GetInput(joystick, "START"))
        {
			return true;
        }
        return false;
    }
    
    #endregion Combo Checkers
}

/// <summary>
/// Gathers bytes in memory by writing each one through a BinaryWriter into a MemoryStream.
/// </summary>
public class ByteArray
{
	
	private System.IO.MemoryStream stream;
	private System.IO.BinaryWriter writer;
	
	public ByteArray()
	{
		stream = new System.IO.MemoryStream();
		writer = new System.IO.BinaryWriter(stream);
	}
	
	public void writeByte(byte value)
	{
		writer.Write(value);
	}
	
	/// <summary>
	/// Copies the whole stream from position 0 onward; the read leaves the position at the end, so
	/// later writeByte calls append after the existing data.
	/// </summary>
	public byte[] GetAllBytes()
	{
		var bytes = new byte[stream.Length];
		stream.Position = 0; // reset position to start
		stream.Read(bytes, 0, bytes.Length); // fills byte array with data AND changes stream.Position BY itself
		return bytes;
		
	}
	
}

class BitString
{
	public int len;
	
	public int val;
}
 
/// <summary>
/// Copies the texture's size and pixels once, at construction, so later changes to the texture are
/// not seen; GetPixels needs a readable texture.
/// </summary>
public class BitmapData
{
	public int height;
	
	public int width;
	
	private Color[] pixels;
	
	public BitmapData(Texture2D texture)
	{
	
		height = texture.height;
		width = texture.width;
		pixels = texture.GetPixels();
	}
	
	/// <summary>
	/// Clamps out-of-range coordinates to the nearest edge, then indexes the flat array row by row;
	/// for example, with width 4 and height 3, (5, -2) becomes (3, 0), which is index 3.
	/// </summary>
	public Color getPixelColor(int x, int y)
	{
		if (x >= width)
			x = width - 1;
		if (y >= height)
			y = height - 1;		
		if (x < 0)
			x = 0;	
		if (y < 0)
			y = 0;			
	
		return pixels[y * width + x];
	}
	
}
