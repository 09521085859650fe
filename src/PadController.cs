/*
 * Polls up to four joysticks each frame into ControllerPacket records, choosing a button and axis
 * layout by matching each reported joystick name against a list of known pads. Before reading,
 * Update snapshots the previous frame's packets, so isPressed can spot a button that went from up
 * to down this frame, while isDown and getAnalog read the current state. Stick values pass through
 * a dead zone after reading. The universal overloads combine all active pads, and OnGUI draws a
 * text overlay of names, mapped state and raw inputs. Start must run before Update, because Update
 * copies the packets that Start allocates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one pad's state for one frame: stick and trigger values as floats, and every button and
/// d-pad direction as a bool.
/// </summary>
public class ControllerPacket
{
	public float leftStickX;
	public float leftStickY;
	public float rightStickX;
	public float rightStickY;

	public bool leftAsDown;
	public bool rightAsDown;

	public bool butX;
	public bool butY;
	public bool butA;
	public bool butB;

	public bool up;
	public bool down;
	public bool left;
	public bool right;

	public bool leftTop;

	public float leftTrigger;
	public bool rightTop;
	public float rightTrigger;

	public bool pause;

	/// <summary>
	/// Update relies on this copy being independent, so the readers can edit mPadData fields in
	/// place without changing mPadDataOld.
	/// </summary>
	public ControllerPacket Copy()
	{
		//shadow copy - ok because has no reference types
		//otherwise we'd have to clone it
		return (ControllerPacket) this.MemberwiseClone();
	}

}

public class PadController : MonoBehaviour
{

	/// <summary>
	/// Number of pads handled this frame, which is the reported joystick count capped at
	/// mMAXCONTROLLERS; it stays 0 until the first Update.
	/// </summary>
	private int mActivePadCount;
	//NOTE - controllers are 1 based, so a count of 4 equals controllers 1,2,3,4
	static private int mMAXCONTROLLERS = 4;
	/// <summary>
	/// Current and previous frame packets, indexed by pad slot 0 to 3; Update copies the first into
	/// the second before reading new input.
	/// </summary>
	private ControllerPacket[] mPadData;
	private ControllerPacket[] mPadDataOld;
	/// <summary>
	/// Shown at the top of the OnGUI overlay.
	/// </summary>
	static private string mVersion = "0.03";

	//the debug UIGUI thing
	public GameObject GUI_KeyDebug;

	//RUNTIME CODE THINGS
	public int PadCount()
	{
		return mActivePadCount;
	}

	/// <summary>
	/// Joystick names from the last Update; null before the first one, so KnownPad needs Update to
	/// have run and an id below this array's length.
	/// </summary>
	private string[] mPadName;

	/// <summary>
	/// Substrings matched against joystick names; Update picks a reader by each entry's fixed
	/// position, so reordering or inserting entries changes which reader a pad gets.
	/// </summary>
	private string[] mPADS = new string[]
	{
		"NVIDIA Corporation NVIDIA Controller v01",
		"Controller (Wireless Gamepad F710)",
		"XBOX 360 For Windows",
		"Afterglow Gamepad for Xbox 360",
		"Broadcom Bluetooth HID"
	};

	//universal knownpad interface
	public bool KnownPad(int id)
	{
		// The whole list is scanned, so the result is true when the name contains any entry.
		bool detect = false;
		foreach (string s in mPADS)
		{
			if (mPadName[id].Contains(s))
				detect = true;
		}
		return detect;
	}

	// Use this for initialization
	void Start()
	{
		// Every slot gets a packet up front, so Copy and the lookups never meet a null element,
		// even for slots no pad fills.
		mPadData = new ControllerPacket[mMAXCONTROLLERS];
		mPadDataOld = new ControllerPacket[mMAXCONTROLLERS];
		for (int i = 0; i < mMAXCONTROLLERS; i++)
		{
			mPadData[i] = new ControllerPacket();
			mPadDataOld[i] = new ControllerPacket();
		}
	}

	// Update is called once per frame
	void Update()
	{
		//as long as we read GetButton() GetAxios() ONCE per frame ONLY HERE then we can detect presses!
		//we copy the current pad structure, so we can process isPressed()
		for (int i = 0; i < mMAXCONTROLLERS; i++)
		{
			// Must come before the readers below; copying after them would make old and new equal,
			// and isPressed would never fire.
			mPadDataOld[i] = mPadData[i].Copy();
		}

		// Re-read every frame, so plugging in or removing a pad changes the slot count on the next
		// frame.
		mPadName = Input.GetJoystickNames();
		// Example: six reported names give a count of 4, and pads past the fourth are ignored.
		mActivePadCount = Mathf.Min(mPadName.Length, mMAXCONTROLLERS);

		// The checks are separate ifs, so a name containing two entries runs both readers and the
		// later one's values stand; a name matching none is not read, and its slot keeps its
		// earlier values.
		for (int i = 0; i < mActivePadCount; i++)
		{
			//the SHIELD Pad
			if (mPadName[i].Contains(mPADS[0]))
				readSHIELDPAD(i);

			//F710 the google originals
			if (mPadName[i].Contains(mPADS[1]))
				readXBOX360(i);

			//the XBOX360
			if (mPadName[i].Contains(mPADS[2]))
				readXBOX360(i);

			//the DEFINITIVE
			if (mPadName[i].Contains(mPADS[3]))
				readXBOX360(i);

			//the android game controller
			if (mPadName[i].Contains(mPADS[4]))
				readSHIELDPAD(i);


			// Runs for every active slot, whether its name matched or not.
			filterAnalogs(i);
		}

		//the debug guitxt
		GUI_KeyDebug.GetComponent<Text>().text = mActivePadCount.ToString();
	}

	void filterAnalogs(int id)
	{

		// Stick axes smaller than 0.2 in size become 0, and larger ones pass unchanged, so -0.15
		// reads as 0 and 0.25 stays 0.25; triggers are not filtered.
		float threshold = 0.2f;

		if (Mathf.Abs(mPadData[id].leftStickX) < threshold)
			mPadData[id].leftStickX = 0f;

		if (Mathf.Abs(mPadData[id].leftStickY) < threshold)
			mPadData[id].leftStickY = 0f;

		if (Mathf.Abs(mPadData[id].rightStickX) < threshold)
			mPadData[id].rightStickX = 0f;

		if (Mathf.Abs(mPadData[id].rightStickY) < threshold)
			mPadData[id].rightStickY = 0f;



	}

	void readXBOX360(int id)
	{
		string index;
		index = (id + 1).ToString();
		//4,5 = left,right top

		//0 is the first in the list, so plus one is needed, first pad is 1 in the keyboard/PC system, so plus 1 is needed
		mPadData[id].butX = ((Input.GetButton("joystick " + index + " button 2")) ? true : false);
		mPadData[id].butY = ((Input.GetButton("joystick " + index + " button 3")) ? true : false);
		mPadData[id].butA = ((Input.GetButton("joystick " + index + " button 0")) ? true : false);
		mPadData[id].butB = ((Input.GetButton("joystick " + index + " button 1")) ? true : false);

		mPadData[id].leftTop = ((Input.GetButton("joystick " + index + " button 4")) ? true : false);
		mPadData[id].rightTop = ((Input.GetButton("joystick " + index + " button 5")) ? true : false);

		mPadData[id].leftAsDown = ((Input.GetButton("joystick " + index + " button 8")) ? true : false);
		mPadData[id].rightAsDown = ((Input.GetButton("joystick " + index + " button 9")) ? true : false);

		// Names such as "1_X axis" go through Input.GetAxis, so each must be defined in the
		// project's input settings for every pad number used.
		mPadData[id].leftStickX = Input.GetAxis((index + "_X axis"));
		mPadData[id].leftStickY = Input.GetAxis((index + "_Y axis"));
		mPadData[id].rightStickX = Input.GetAxis((index + "_4th axis"));
		mPadData[id].rightStickY = Input.GetAxis((index + "_5th axis"));

		//special case d-pad (digital pad)
		//LEFT NEGATIVE
		//RIGHT POSITIVE
		float padHorizontal = Input.GetAxis((index + "_6th axis"));
		// Any nonzero d-pad reading counts as a direction, since no dead zone applies here.
		mPadData[id].left = padHorizontal < 0 ? true : false;
		mPadData[id].right = padHorizontal > 0 ? true : false;
		
		// This layout treats a positive vertical value as up.
		float padVertical = Input.GetAxis((index + "_7th axis"));
		mPadData[id].up = padVertical > 0 ? true : false;
		mPadData[id].down = padVertical < 0 ? true : false;

		//this seems to be better for the triggers
		mPadData[id].leftTrigger = Input.GetAxis((index + "_9th axis"));
		// Triggers keep their raw axis value; on this layout the 9th and 10th axes feed left and
		// right.
		mPadData[id].rightTrigger = Input.GetAxis((index + "_10th axis"));

		// Pause is button 7 on this layout, while readSHIELDPAD uses button 10.
		mPadData[id].pause = (Input.GetButton("joystick " + index + " button 7")) ? true : false;

	}

	void readSHIELDPAD(int id)
	{
		string index;
		// Uses the same slot-to-joystick numbering as readXBOX360, and the face, shoulder and
		// stick buttons share its numbers, but the axes differ.
		index = (id + 1).ToString();
		//4,5 = left,right bump
		//6,7  = left,right trigger

		//0 is the first in the list, so plus one is needed, first pad is 1 in the keyboard/PC system, so plus 1 is needed
		mPadData[id].butX = ((Input.GetButton("joystick " + index + " button 2")) ? true : false);
		mPadData[id].butY = ((Input.GetButton("joystick " + index + " button 3")) ? true : false);
		mPadData[id].butA = ((Input.GetButton("joystick " + index + " button 0")) ? true : false);
		mPadData[id].butB = ((Input.GetButton("joystick " + index + " button 1")) ? true : false);

		mPadData[id].leftTop = ((Input.GetButton("joystick " + index + " button 4")) ? true : false); 
		mPadData[id].rightTop = ((Input.GetButton("joystick " + index + " button 5")) ? true : false); 

		mPadData[id].leftAsDown = ((Input.GetButton("joystick " + index + " button 8")) ? true : false);
		mPadData[id].rightAsDown = ((Input.GetButton("joystick " + index + " button 9")) ? true : false);

		mPadData[id].leftStickX = Input.GetAxis((index + "_X axis"));
		mPadData[id].leftStickY = Input.GetAxis((index + "_Y axis"));
		// The right stick uses the 3rd and 4th axes here, where readXBOX360 uses the 4th and 5th.
		mPadData[id].rightStickX = Input.GetAxis((index + "_3rd axis"));
		mPadData[id].rightStickY = Input.GetAxis((index + "_4th axis"));

		//special case d-pad (digital pad)
		//LEFT NEGATIVE
		//RIGHT POSITIVE
		float padHorizontal = Input.GetAxis((index + "_5th axis"));
		mPadData[id].left = padHorizontal < 0 ? true : false;
		mPadData[id].right = padHorizontal > 0 ? true : false;

		//DUNNO WHY
		float padVertical = Input.GetAxis((index + "_6th axis"));
		// The vertical sign is reversed from readXBOX360: a negative value means up.
		mPadData[id].up = padVertical < 0 ? true : false;
		mPadData[id].down = padVertical > 0 ? true : false;

		//this seems to be better for the triggers
		mPadData[id].leftTrigger = Input.GetAxis((index + "_13th axis"));
		// The left trigger comes from the 13th axis and the right from the 12th, the reverse of
		// their numeric order.
		mPadData[id].rightTrigger = Input.GetAxis((index + "_12th axis"));

		mPadData[id].pause = (Input.GetButton("joystick " + index + " button 10")) ? true : false;

	}

	//per pad debug
	string DebugPadData(int id)
	{
		//had to be done as hard code for readability of debug

		string s = " ";
		// Reads through isDown and getAnalog, so it shows mapped, dead-zoned values rather than
		// raw input.
		s += "X:" + (isDown(id, ControllerButtons.BUTX) ? "1" : "0");
		s += " Y:" + (isDown(id, ControllerButtons.BUTY) ? "1" : "0");
		s += " A:" + (isDown(id, ControllerButtons.BUTA) ? "1" : "0");
		s += " B:" + (isDown(id, ControllerButtons.BUTB) ? "1" : "0");
		s += " L: " + (isDown(id, ControllerButtons.LEFT) ? "1" : "0");
		s += " R:" + (isDown(id, ControllerButtons.RIGHT) ? "1" : "0");
		s += " U:" + (isDown(id, ControllerButtons.UP) ? "1" : "0");
		s += " D:" + (isDown(id, ControllerButtons.DOWN) ? "1" : "0");
		s += " LT:" + (isDown(id, ControllerButtons.LEFTTOP) ? "1" : "0");
		s += " RT:" + (isDown(id, ControllerButtons.RIGHTTOP) ? "1" : "0");
		s += " LAS:" + (isDown(id, ControllerButtons.LAS_BUTTON) ? "1" : "0");
		s += " RAS:" + (isDown(id, ControllerButtons.RAS_BUTTON) ? "1" : "0");
		s += " Pause:" + (isDown(id, ControllerButtons.PAUSE) ? "1" : "0");
		s += "\n";

		//push the analogs in
		s += "LX:" + getAnalog(id, ControllerAnalogs.LEFTX).ToString();
		s += " LY:" + getAnalog(id, ControllerAnalogs.LEFTY).ToString();
		s += " RX:" + getAnalog(id, ControllerAnalogs.RIGHTX).ToString();
		s += " RY:" + getAnalog(id, ControllerAnalogs.RIGHTY).ToString();
		s += " LTRIG:" + getAnalog(id, ControllerAnalogs.LEFTTRIGGER).ToString();
		s += " RTRIG:" + getAnalog(id, ControllerAnalogs.RIGHTTRIGGER).ToString();
		s += "\n";

		s += "\n";
		return s;
	}

	string DebugPadUnknown(int id)
	{
		string index;
		index = (id + 1).ToString();

		string s = " ";
		// Reads raw buttons 0 to 19 directly, bypassing the packets, so a pad with no mapping can
		// still be inspected.
		s += " but0:" + (Input.GetButton("joystick " + index + " button 0") ? "1" : "0");
		s += " but1:" + (Input.GetButton("joystick " + index + " button 1") ? "1" : "0");
		s += " but2:" + (Input.GetButton("joystick " + index + " button 2") ? "1" : "0");
		s += " but3:" + (Input.GetButton("joystick " + index + " button 3") ? "1" : "0");

		s += " but4:" + (Input.GetButton("joystick " + index + " button 4") ? "1" : "0");
		s += " but5:" + (Input.GetButton("joystick " + index + " button 5") ? "1" : "0");
		s += " but6:" + (Input.GetButton("joystick " + index + " button 6") ? "1" : "0");
		s += " but7:" + (Input.GetButton("joystick " + index + " button 7") ? "1" : "0");

		s += " but8:" + (Input.GetButton("joystick " + index + " button 8") ? "1" : "0");
		s += " but9:" + (Input.GetButton("joystick " + index + " button 9") ? "1" : "0");
		s += " but10:" + (Input.GetButton("joystick " + index + " button 10") ? "1" : "0");
		s += " but11:" + (Input.GetButton("joystick " + index + " button 11") ? "1" : "0");

		s += " but12:" + (Input.GetButton("joystick " + index + " button 12") ? "1" : "0");
		s += " but13:" + (Input.GetButton("joystick " + index + " button 13") ? "1" : "0");
		s += " but14:" + (Input.GetButton("joystick " + index + " button 14") ? "1" : "0");
		s += " but15:" + (Input.GetButton("joystick " + index + " button 15") ? "1" : "0");

		s += " but16:" + (Input.GetButton("joystick " + index + " button 16") ? "1" : "0");
		s += " but17:" + (Input.GetButton("joystick " + index + " button 17") ? "1" : "0");
		s += " but18:" + (Input.GetButton("joystick " + index + " button 18") ? "1" : "0");
		s += " but19:" + (Input.GetButton("joystick " + index + " button 19") ? "1" : "0");

		s += "\n";

		// Raw axes X through 13th, unfiltered, whichever layout the pad uses.
		s += " X axis:" + Input.GetAxis((index + "_X axis"));
		s += " Y axis:" + Input.GetAxis((index + "_Y axis"));
		s += " 3rd axis:" + Input.GetAxis((index + "_3rd axis"));
		s += " 4th axis:" + Input.GetAxis((index + "_4th axis"));
		s += " 5th axis:" + Input.GetAxis((index + "_5th axis"));
		s += " 6th axis:" + Input.GetAxis((index + "_6th axis"));
		s += " 7th axis:" + Input.GetAxis((index + "_7th axis"));
		s += " 8th axis:" + Input.GetAxis((index + "_8th axis"));

		s += " 9th axis:" + Input.GetAxis((index + "_9th axis"));
		s += "10th axis:" + Input.GetAxis((index + "_10th axis"));
		s += "11th axis:" + Input.GetAxis((index + "_11th axis"));
		s += "12th axis:" + Input.GetAxis((index + "_12th axis"));
		s += "13th axis:" + Input.GetAxis((index + "_13th axis"));

		s += "\n\n";

		return s;

	}

	void OnGUI()
	{
		// The label spans the whole screen from a 10-pixel margin.
		Rect rect = new Rect(10, 10, Screen.width, Screen.height);

		//run the debug
		string s = "PadController Version:" + mVersion;
		s += "    Controllers Attached :" + mActivePadCount + "\n";

		s += "============================================\n";
		// Uses the count and names from the last Update; before the first Update the count is 0,
		// so the null name array is never touched.
		for (int i = 0; i < mActivePadCount; i++)
		{
			s += i + " " + mPadName[i] + "\n";
			// Known pads show both mapped and raw data; other pads show only raw data under a
			// warning line.
			if (KnownPad(i))
			{
				s += DebugPadData(i);
				s += DebugPadUnknown(i);
			}
			else
			{
				s += "+++DONT HAVE A HANDLER FOR THIS GAMEPAD+++\n";
				s += DebugPadUnknown(i);
			}
		}

		GUI.Label(rect, s);
	}


	/// <summary>
	/// Returns this frame's state for one pad slot; id must be below mMAXCONTROLLERS, and a button
	/// with no case returns false.
	/// </summary>
	public bool isDown(int id, ControllerButtons b)
	{
		switch (b)
		{
			case ControllerButtons.LAS_BUTTON:
				return mPadData[id].leftAsDown;

			case ControllerButtons.RAS_BUTTON:
				return mPadData[id].rightAsDown;

			case ControllerButtons.BUTX:
				return mPadData[id].butX;

			case ControllerButtons.BUTY:
				return mPadData[id].butY;

			case ControllerButtons.BUTA:
				return mPadData[id].butA;

			case ControllerButtons.BUTB:
				return mPadData[id].butB;

			case ControllerButtons.UP:
				return mPadData[id].up;

			case ControllerButtons.DOWN:
				return mPadData[id].down;

			case ControllerButtons.LEFT:
				return mPadData[id].left;

			case ControllerButtons.RIGHT:
				return mPadData[id].right;

			case ControllerButtons.LEFTTOP:
				return mPadData[id].leftTop;

			case ControllerButtons.RIGHTTOP:
				return mPadData[id].rightTop;

			case ControllerButtons.PAUSE:
				return mPadData[id].pause;
		}
		return false;
	}

	/// <summary>
	/// True only on the frame a button goes from up to down: a button held across two frames gives
	/// true on the first and false on the second.
	/// </summary>
	public bool isPressed(int id, ControllerButtons b)
	{
		switch (b)
		{
			case ControllerButtons.LAS_BUTTON:
				return mPadData[id].leftAsDown && !mPadDataOld[id].leftAsDown;

			case ControllerButtons.RAS_BUTTON:
				return mPadData[id].rightAsDown && !mPadDataOld[id].rightAsDown;

			case ControllerButtons.BUTX:
				return mPadData[id].butX && !mPadDataOld[id].butX;

			case ControllerButtons.BUTY:
				return mPadData[id].butY && !mPadDataOld[id].butY;

			case ControllerButtons.BUTA:
				return mPadData[id].butA && !mPadDataOld[id].butA;

			case ControllerButtons.BUTB:
				return mPadData[id].butB && !mPadDataOld[id].butB;

			case ControllerButtons.UP:
				return (mPadData[id].up && !mPadDataOld[id].up) ? true : false;

			case ControllerButtons.DOWN:
				return mPadData[id].down && !mPadDataOld[id].down;

			case ControllerButtons.LEFT:
				return (mPadData[id].left && !mPadDataOld[id].left) ? true : false;

			case ControllerButtons.RIGHT:
				return mPadData[id].right && !mPadDataOld[id].right;

			case ControllerButtons.LEFTTOP:
				return mPadData[id].leftTop && !mPadDataOld[id].leftTop;

			case ControllerButtons.RIGHTTOP:
				return mPadData[id].rightTop && !mPadDataOld[id].rightTop;

			case ControllerButtons.PAUSE:
				return mPadData[id].pause && !mPadDataOld[id].pause;
		}
		return false;
	}

	/// <summary>
	/// Returns one slot's stick or trigger value after the dead zone; an analog with no case
	/// returns 0.
	/// </summary>
	public float getAnalog(int id, ControllerAnalogs c)
	{
		switch (c)
		{
			case ControllerAnalogs.LEFTX:
				return mPadData[id].leftStickX;

			case ControllerAnalogs.LEFTY:
				return mPadData[id].leftStickY;

			case ControllerAnalogs.RIGHTX:
				return mPadData[id].rightStickX;

			case ControllerAnalogs.RIGHTY:
				return mPadData[id].rightStickY;

			case ControllerAnalogs.LEFTTRIGGER:
				return mPadData[id].leftTrigger;

			case ControllerAnalogs.RIGHTTRIGGER:
				return mPadData[id].rightTrigger;
		}
		return 0f;
	}


	//universal interfaces

	public bool isDown(ControllerButtons b)
	{
		//uses RV for efficiency
		for (int i = 0; i < mActivePadCount; i++)
		{
			// Stops at the first active pad that holds the button.
			if (isDown(i, b))
				return true;
		}
		return false;
	}

	public bool isPressed(ControllerButtons b)
	{

		//uses RV for efficiency
		for (int i = 0; i < mActivePadCount; i++)
		{
			// A fresh press on any active pad counts, so presses on two pads in the same frame
			// still give a single true.
			if (isPressed(i, b))
				return true;
		}
		return false;
	}

	public float getAnalog(ControllerAnalogs c)
	{

		//any push wins
		float pos = 0;

		// Adds every active pad's value: 0.7 and 0.6 give 1.3, which is clamped to 1 below, while
		// 0.7 and -0.7 cancel to 0.
		for (int i = 0; i < mActivePadCount; i++)
		{
			pos += getAnalog(i, c);
		}

		// Clamping keeps the sum within -1 to 1; trigger values are summed and clamped the same
		// way.
		if (pos < -1)
			pos = -1;

		if (pos > 1)
			pos = 1;

		return pos;
	}
}
