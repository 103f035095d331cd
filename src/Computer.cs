using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;


/// <summary>
/// The cockpit's text computer, on the GameObject "game". It owns the character buffers that the
/// monitors show, the log printed one line per tick, translation, power and boot, GPS and the
/// finder targets, PETSCII pictures and the tutorial checks.
/// </summary>
public class Computer : MonoBehaviour
{
	public const int mainBuffer = 0;
	public const int landMenuBuffer = 1;
	public const int statsBuffer = 2;
	public const int finderBuffer = 3;
	public const int zeppMenuBuffer = 4;
	public const int zeppRadarPetsciiBuffer = 5;

	// Indexed by buffer id; the names are the MonitorComp.computerTextBufferName values.
	static readonly string[] bufferNames = { "mainBuffer", "landMenuBuffer", "statsBuffer", "finderBuffer", "zeppMenuBuffer", "zeppRadarPetsciiBuffer" };
	// Columns and rows, by buffer id.
	static readonly int[,] bufferSizes = { { 30, 30 }, { 25, 20 }, { 20, 20 }, { 20, 1 }, { 18, 20 }, { 30, 30 } };

	/// <summary>
	/// Rows of the secondary (menu) monitor: the land and zeppelin menus have this many rows.
	/// </summary>
	public static int secondaryMonitorVLines = 20;
	public static int customColorGreen = 254;
	public static int customColorYellow = 255;
	const int textColor = 4;
	const int dangerColor = 5;
	// Fuel injection ratio at or below which the cloak counts as quiet (LandShip FUEL_EROG_TRESHOLD).
	const float quietInjection = 0.55f;

	const string petsciiLow = "@abcdefghijklmnopqrstuvwxyz[£]↑←";
	const string petsciiGraphics = "─♠│────││╮╰╯└╲╱┌┐●─♥▏╭╳○♣▕♦┼▒│π◥ ▌▄▔▁▏▒▕▒◤▕├▗└┐▂┌┴┬┤▎▍▕▔▀▃✓▖▝┘▘▚";
	const string glitchChars = "#%&*/\\?!$<>";

	public delegate void LogDoneCallback();
	/// <summary>
	/// Called once after the last queued main-buffer log line has printed, then cleared.
	/// </summary>
	public LogDoneCallback logDoneCallback;

	struct Cell
	{
		public char c;
		public char glitched;
		public int fg, bg, style;
	}

	class Buffer
	{
		public int w, h;
		public Cell[,] cells;
		public bool enabled, skipTranslation, petscii;
		public RenderTexture renderTexture;
		public List<string> queue = new List<string>();
		public List<int> queueColors = new List<int>();
		public int logRow;
		public ShowPetsciiTask petsciiTask;
	}

	Buffer[] buffers;
	Signal signal = new Signal();
	int startLogRow;
	bool switchedOn;
	bool booted;
	BootTask bootTask;
	string startupCode = "";
	string enteredCode = null;
	int codeDigit = 0;
	bool forcedGlitches;
	Vector3 gpsPosition;
	Vector3 gpsDirection;
	List<MapObject> targets = new List<MapObject>();
	// Tutorial check in progress (1 to 4), 0 for none.
	int checkId;
	// The running check ends once the main log has printed its last queued line.
	bool checkEndsWithLog;

	//==============================
	public static Computer getInstance()
	{
		return GameObject.Find("game").GetComponent<Computer>();
	}

	//==============================
	public Signal getSignal()
	{
		return signal;
	}

	//==============================
	void Awake()
	{
		allocateBuffers();
	}

	//==============================
	// Buffers
	//==============================
	public void allocateBuffers()
	{
		if (buffers != null)
			return;
		buffers = new Buffer[bufferNames.Length];
		for (int i = 0; i < buffers.Length; i++)
		{
			Buffer b = new Buffer();
			b.w = bufferSizes[i, 0];
			b.h = bufferSizes[i, 1];
			b.cells = new Cell[b.w, b.h];
			clearRows(b, 0, b.h);
			buffers[i] = b;
		}
	}

	Buffer buf(int bufferId)
	{
		allocateBuffers();
		if (bufferId < 0 || bufferId >= buffers.Length)
			return null;
		return buffers[bufferId];
	}

	//==============================
	public static int getBufferId(string bufferName)
	{
		return System.Array.IndexOf(bufferNames, bufferName);
	}

	public void setBufferRenderTexture(int bufferId, RenderTexture rt)
	{
		Buffer b = buf(bufferId);
		if (b != null)
			b.renderTexture = rt;
	}

	public void enableBuffer(int bufferId, bool on)
	{
		Buffer b = buf(bufferId);
		if (b != null)
			b.enabled = on;
	}

	public bool isBufferEnabled(int bufferId)
	{
		Buffer b = buf(bufferId);
		return b != null && b.enabled;
	}

	public void getBufferRenderSize(int bufferId, ref int cols, ref int rows)
	{
		Buffer b = buf(bufferId);
		if (b == null)
			return;
		cols = b.w;
		rows = b.h;
	}

	public int getBufferRenderWidth(int bufferId)
	{
		Buffer b = buf(bufferId);
		return b == null ? 0 : b.w;
	}

	/// <summary>
	/// The buffer's rows as plain text, trailing spaces trimmed (read by the host).
	/// </summary>
	public string[] getBufferLines(int bufferId)
	{
		Buffer b = buf(bufferId);
		if (b == null)
			return new string[0];
		string[] lines = new string[b.h];
		char[] row = new char[b.w];
		for (int y = 0; y < b.h; y++)
		{
			for (int x = 0; x < b.w; x++)
				row[x] = b.cells[x, y].c;
			lines[y] = new string(row).TrimEnd();
		}
		return lines;
	}

	//==============================
	/// <summary>
	/// Blanks the whole buffer. It also drops the buffer's pending log lines, restarts its log at
	/// the start row and leaves PETSCII mode.
	/// </summary>
	public void clearBuffer(int bufferId)
	{
		Buffer b = buf(bufferId);
		if (b == null)
			return;
		clearRows(b, 0, b.h);
		b.queue.Clear();
		b.queueColors.Clear();
		b.logRow = logStart(b);
		stopPetscii(b);
	}

	public void clearBufferUntilStartLog(int bufferId)
	{
		Buffer b = buf(bufferId);
		if (b != null)
			clearRows(b, 0, logStart(b));
	}

	/// <summary>
	/// Cells are drawn as they are written, so there is no separate render step to run here.
	/// </summary>
	public void bufferUpdateComplete(int bufferId)
	{
	}

	public void refresh(int bufferId)
	{
	}

	void clearRows(Buffer b, int y0, int y1)
	{
		for (int y = System.Math.Max(y0, 0); y < System.Math.Min(y1, b.h); y++)
			for (int x = 0; x < b.w; x++)
				b.cells[x, y] = new Cell { c = ' ', fg = textColor };
	}

	int logStart(Buffer b)
	{
		return b == buffers[mainBuffer] ? startLogRow : 0;
	}

	//==============================
	// Writing
	//==============================
	public void sendMessage(int bufferId, string text)
	{
		queueLog(bufferId, text, textColor);
	}

	/// <summary>
	/// Writes text at (col,row), wrapped to the buffer width. Returns the row after the last one
	/// written.
	/// </summary>
	public int sendMessage(int bufferId, int col, int row, string text, int color = textColor)
	{
		return write(bufferId, col, row, text, color, 0);
	}

	public int sendMessage(int bufferId, int col, int row, string text, FMGUI.Window.FontStyles style)
	{
		return write(bufferId, col, row, text, textColor, (int)style);
	}

	/// <summary>
	/// Writes text wrapped from column 0. lastRow is the last row written, so callers step to the
	/// next line with row++.
	/// </summary>
	public void sendMessage(int bufferId, int row, string text, out int lastRow)
	{
		lastRow = write(bufferId, 0, row, text, textColor, 0) - 1;
	}

	int write(int bufferId, int col, int row, string text, int color, int style)
	{
		text = translated(bufferId, text);
		Buffer b = buf(bufferId);
		if (b == null)
			return row + 1;
		foreach (string line in wrap(text, b.w - col))
		{
			put(b, col, row, line, color, style);
			row++;
		}
		return row;
	}

	void put(Buffer b, int col, int row, string text, int color, int style)
	{
		if (row < 0 || row >= b.h)
			return;
		for (int i = 0; i < text.Length; i++)
		{
			int x = col + i;
			if (x < 0)
				continue;
			if (x >= b.w)
				break;
			b.cells[x, row].c = text[i];
			b.cells[x, row].glitched = '\0';
			b.cells[x, row].fg = color;
			b.cells[x, row].style = style;
		}
	}

	public void drawLabel(int bufferId, int row, string label, int color = textColor)
	{
		label = translated(bufferId, label);
		Buffer b = buf(bufferId);
		if (b == null || row < 0 || row >= b.h)
			return;
		clearRows(b, row, row + 1);
		for (int x = 0; x < b.w; x++)
			b.cells[x, row].bg = color;
		put(b, 0, row, label, 0, 0);
	}

	public void drawRect(int bufferId, int x0, int y0, int x1, int y1, int color)
	{
		Buffer b = buf(bufferId);
		if (b == null)
			return;
		for (int y = System.Math.Max(y0, 0); y < System.Math.Min(y1, b.h); y++)
			for (int x = System.Math.Max(x0, 0); x < System.Math.Min(x1, b.w); x++)
				b.cells[x, y].bg = color;
	}

	// charCode is a PETSCII screen code; 128 and above are reversed.
	public void sendAscii(int bufferId, int x, int y, int charCode, int bg, int fg)
	{
		Buffer b = buf(bufferId);
		if (b == null || x < 0 || y < 0 || x >= b.w || y >= b.h)
			return;
		b.cells[x, y] = new Cell { c = petsciiChar(charCode), fg = fg, bg = bg };
	}

	static char petsciiChar(int code)
	{
		bool reverse = (code & 128) != 0;
		code &= 127;
		if (code == 32 && reverse)
			return '█';
		if (code < 32)
			return petsciiLow[code];
		if (code < 64)
			return (char)code;
		return petsciiGraphics[code - 64];
	}

	public void turnColumnBlack(int bufferId, int col)
	{
		Buffer b = buf(bufferId);
		if (b == null || col < 0 || col >= b.w)
			return;
		for (int y = 0; y < b.h; y++)
			b.cells[col, y] = new Cell { c = ' ' };
	}

	public void setRowColor(int bufferId, int row, int color)
	{
		Buffer b = buf(bufferId);
		if (b == null || row < 0 || row >= b.h)
			return;
		for (int x = 0; x < b.w; x++)
			b.cells[x, row].bg = color;
	}

	public void highlightWord(int bufferId, string word, int color)
	{
		Buffer b = buf(bufferId);
		if (b == null || string.IsNullOrEmpty(word))
			return;
		string[] lines = getBufferLines(bufferId);
		for (int y = 0; y < b.h; y++)
		{
			for (int i = lines[y].IndexOf(word); i >= 0; i = lines[y].IndexOf(word, i + 1))
				for (int x = i; x < i + word.Length; x++)
					b.cells[x, y].fg = color;
		}
	}

	public List<string> autoWrapText(int bufferId, int width, string text)
	{
		return wrap(text, width);
	}

	/// <summary>
	/// Splits on newlines, then breaks each line at the last space that fits (or hard at width).
	/// Lines that fit keep their spacing.
	/// </summary>
	static List<string> wrap(string text, int width)
	{
		List<string> lines = new List<string>();
		width = System.Math.Max(width, 1);
		foreach (string para in (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
		{
			string rest = para;
			while (rest.Length > width)
			{
				int cut = rest.LastIndexOf(' ', width);
				if (cut <= 0)
				{
					lines.Add(rest.Substring(0, width));
					rest = rest.Substring(width);
				}
				else
				{
					lines.Add(rest.Substring(0, cut).TrimEnd());
					rest = rest.Substring(cut + 1);
				}
			}
			lines.Add(rest);
		}
		return lines;
	}

	//==============================
	// Log
	//==============================
	public void sendLogInternal(string text)
	{
		queueLog(mainBuffer, text, textColor);
	}

	public void sendLogWarn(string text)
	{
		queueLog(mainBuffer, text, customColorYellow);
	}

	public void sendLogDanger(string text)
	{
		queueLog(mainBuffer, text, dangerColor);
	}

	void queueLog(int bufferId, string text, int color)
	{
		text = translated(bufferId, text);
		Buffer b = buf(bufferId);
		if (b == null)
			return;
		foreach (string line in (text ?? "").Replace("\r\n", "\n").Split('\n'))
		{
			b.queue.Add(line);
			b.queueColors.Add(color);
		}
	}

	public int getStartLogRow()
	{
		return startLogRow;
	}

	/// <summary>
	/// The main log prints from this row down and scrolls the rows below it.
	/// </summary>
	public void setStartLogRow(int row)
	{
		startLogRow = row;
		buf(mainBuffer).logRow = row;
	}

	void printLogLine(Buffer b, string text, int color)
	{
		int start = logStart(b);
		foreach (string line in wrap(text, b.w))
		{
			if (b.logRow < start)
				b.logRow = start;
			if (b.logRow >= b.h)
			{
				for (int y = start; y < b.h - 1; y++)
					for (int x = 0; x < b.w; x++)
						b.cells[x, y] = b.cells[x, y + 1];
				b.logRow = b.h - 1;
			}
			clearRows(b, b.logRow, b.logRow + 1);
			put(b, 0, b.logRow, line, color, 0);
			b.logRow++;
		}
	}

	//==============================
	/// <summary>
	/// The computer's tick: one queued log line per buffer (held while the buffer shows a PETSCII
	/// picture), then the log-done callback, the end of a tutorial check and the glitches.
	/// </summary>
	void FixedUpdate()
	{
		allocateBuffers();
		if (enteredCode != null)
			showStartupCode(2);
		foreach (Buffer b in buffers)
		{
			if (b.queue.Count == 0 || b.petscii)
				continue;
			string line = b.queue[0];
			int color = b.queueColors[0];
			b.queue.RemoveAt(0);
			b.queueColors.RemoveAt(0);
			printLogLine(b, line, color);
		}

		bool logDone = buffers[mainBuffer].queue.Count == 0;
		if (logDone && logDoneCallback != null)
		{
			LogDoneCallback cb = logDoneCallback;
			logDoneCallback = null;
			cb();
		}
		if (logDone && checkEndsWithLog)
		{
			checkEndsWithLog = false;
			completeCheck();
		}

		if (forcedGlitches && Random.Range(0, 4) == 0)
		{
			Buffer b = buffers[mainBuffer];
			int x = Random.Range(0, b.w);
			int y = Random.Range(0, b.h);
			if (b.cells[x, y].c != ' ')
			{
				if (b.cells[x, y].glitched == '\0')
					b.cells[x, y].glitched = b.cells[x, y].c;
				b.cells[x, y].c = glitchChars[Random.Range(0, glitchChars.Length)];
			}
		}
	}

	//==============================
	// Translation (the game ships English only, so English text comes back unchanged)
	//==============================
	public string translateString(int bufferId, string text)
	{
		return text;
	}

	public void skipTranslation(int bufferId)
	{
		Buffer b = buf(bufferId);
		if (b != null)
			b.skipTranslation = true;
	}

	string translated(int bufferId, string text)
	{
		Buffer b = buf(bufferId);
		if (b != null && b.skipTranslation)
		{
			b.skipTranslation = false;
			return text;
		}
		return translateString(bufferId, text);
	}

	public void setLangId(int langId)
	{
		GameManager.gameSettings.currentLangId = langId;
	}

	public int getCurrentLangId()
	{
		return GameManager.gameSettings.currentLangId;
	}

	public List<string> getLangLabels()
	{
		return new List<string> { "english" };
	}

	//==============================
	// Power and boot
	//==============================
	public bool isSwitchedOn()
	{
		return switchedOn;
	}

	public bool isBooted()
	{
		return booted;
	}

	/// <summary>
	/// Action of the computer lever ("game.Computer.switchOn"). Switching on clears the main
	/// screen and asks for the startup code, then runs the boot; an on while already on starts
	/// again. Off cancels the boot, blanks the main and menu screens and drops a tutorial check
	/// that waits for the player.
	/// </summary>
	public void switchOn(bool val)
	{
		if (bootTask != null)
			bootTask.isDone = true;
		bootTask = null;
		switchedOn = val;
		enteredCode = null;
		clearBuffer(mainBuffer);
		setBooted(false);
		if (!val)
		{
			clearBuffer(landMenuBuffer);
			// A check waiting for the player is dropped; it starts again with the next engine start.
			if (!checkEndsWithLog)
				checkId = 0;
			return;
		}
		startupCode = Random.Range(100, 1000).ToString();
		enteredCode = "";
		codeDigit = 0;
		showStartupCode();
	}

	void startBoot()
	{
		clearBuffer(mainBuffer);
		bootTask = new BootTask();
		bootTask.computer = this;
		bootTask.mainBuffer = buf(mainBuffer).queue;
		bootTask.game = GameManager.getInstance();
		bootTask.ship = LandShip.getInstance();
		bootTask.callback = bootDone;
		GameManager.getInstance().addTask(bootTask);
	}

	void bootDone()
	{
		bootTask = null;
		// A new tutorial check becomes due at boot: the first one, or the one after a finished
		// check (5 is moved on by StoryScript, 7 means done).
		int check = GameManager.gameData.helperCheck;
		if (check == -1 || check == 1 || check == 3)
			GameManager.gameData.helperCheck = check + 1;
		setBooted(true);
	}

	void setBooted(bool val)
	{
		if (booted == val)
			return;
		booted = val;
		signal.emit("isBooted");
	}

	//==============================
	// Startup code: shown on the main monitor and entered digit by digit with the menu buttons
	// (prev and next change the digit, select confirms it); the boot runs once it matches. The
	// prompt takes the log's first rows (below the zeppelin status screen) and is redrawn each
	// tick, so a screen cleared meanwhile (landing, saved flight) still shows it; the log goes on
	// under it.
	//==============================
	void showStartupCode(int rows = 3)
	{
		Buffer b = buf(mainBuffer);
		clearRows(b, startLogRow, startLogRow + rows);
		skipTranslation(mainBuffer);
		sendMessage(mainBuffer, 0, startLogRow, "startup code: " + startupCode);
		skipTranslation(mainBuffer);
		sendMessage(mainBuffer, 0, startLogRow + 1, "enter code: " + enteredCode + codeDigit);
		b.logRow = System.Math.Max(b.logRow, startLogRow + 3);
	}

	public bool waitingForStartupCode()
	{
		return enteredCode != null;
	}

	public void startupCodePrevButtonPressed()
	{
		codeDigit = (codeDigit + 9) % 10;
		showStartupCode();
	}

	public void startupCodeNextButtonPressed()
	{
		codeDigit = (codeDigit + 1) % 10;
		showStartupCode();
	}

	public void startupCodeSelectButtonPressed()
	{
		enteredCode += codeDigit;
		codeDigit = 0;
		if (enteredCode.Length < startupCode.Length)
		{
			showStartupCode();
			return;
		}
		if (enteredCode == startupCode)
		{
			enteredCode = null;
			startBoot();
			return;
		}
		enteredCode = "";
		showStartupCode();
		skipTranslation(mainBuffer);
		sendMessage(mainBuffer, 0, startLogRow + 2, "wrong code");
	}

	//==============================
	// GPS and finder targets
	//==============================
	public void updateGps(Vector3 position, Vector3 up)
	{
		gpsPosition = position;
		gpsDirection = up;
	}

	public Vector3 getGpsPosition()
	{
		return gpsPosition;
	}

	public Vector3 getGpsDirection()
	{
		return gpsDirection;
	}

	public void addTarget(MapObject mapObj)
	{
		if (!targets.Contains(mapObj))
			targets.Add(mapObj);
	}

	/// <summary>
	/// Moves the named target to the front of the list, where the finder starts.
	/// </summary>
	public void focusTarget(string targetName)
	{
		int i = targets.FindIndex(t => t != null && t.getDisplayName() == targetName);
		if (i <= 0)
			return;
		MapObject target = targets[i];
		targets.RemoveAt(i);
		targets.Insert(0, target);
	}

	public void clearTargets()
	{
		targets.Clear();
	}

	public int getNumTargets()
	{
		return targets.Count;
	}

	MapObject target(int targetId)
	{
		if (targetId < 0 || targetId >= targets.Count || targets[targetId] == null)
			return null;
		return targets[targetId];
	}

	public Vector3 getTargetLocation(int targetId)
	{
		MapObject t = target(targetId);
		return t == null ? Vector3.zero : t.getGpsPosition();
	}

	public string getTargetName(int targetId)
	{
		MapObject t = target(targetId);
		return t == null ? "" : t.getDisplayName();
	}

	//==============================
	// PETSCII, glitches and screen modes
	//==============================
	/// <summary>
	/// Loads Resources/petsciiName (a JSON array of {char,bg,fg} tiles, 30 per row) and draws it
	/// over a few ticks. Log lines for that buffer wait until PETSCII mode ends.
	/// </summary>
	public void showPetscii(string petsciiName, int bufferId = mainBuffer)
	{
		Buffer b = buf(bufferId);
		TextAsset asset = Resources.Load<TextAsset>(petsciiName);
		if (b == null || asset == null)
		{
			Debug.Log("Computer.showPetscii: no picture " + petsciiName);
			return;
		}
		stopPetscii(b);
		clearRows(b, 0, b.h);
		b.petscii = true;
		b.petsciiTask = new ShowPetsciiTask();
		b.petsciiTask.bufferId = bufferId;
		b.petsciiTask.computer = this;
		b.petsciiTask.computerFaulty = GameManager.gameData.shipData.computerPart.faulty;
		b.petsciiTask.tiles = JSON.Parse(asset.text);
		GameManager.getInstance().addTask(b.petsciiTask);
	}

	/// <summary>
	/// Back to text: the picture is wiped and the held log lines print again.
	/// </summary>
	public void exitPetsciiMode(int bufferId)
	{
		Buffer b = buf(bufferId);
		if (b == null || !b.petscii)
			return;
		stopPetscii(b);
		clearRows(b, 0, b.h);
		b.logRow = logStart(b);
	}

	void stopPetscii(Buffer b)
	{
		if (b.petsciiTask != null)
			b.petsciiTask.isDone = true;
		b.petsciiTask = null;
		b.petscii = false;
	}

	public void setForcedGlitches(bool on)
	{
		forcedGlitches = on;
	}

	public void fixGlitchedMainBuffer()
	{
		Buffer b = buf(mainBuffer);
		for (int y = 0; y < b.h; y++)
			for (int x = 0; x < b.w; x++)
				if (b.cells[x, y].glitched != '\0')
				{
					b.cells[x, y].c = b.cells[x, y].glitched;
					b.cells[x, y].glitched = '\0';
				}
	}

	/// <summary>
	/// The final room's monitor shows the main buffer whatever the cockpit monitor does.
	/// </summary>
	public void setupMainBufferForFinalRoom()
	{
		enableBuffer(mainBuffer, true);
	}

	public void resetMainBufferFromFinalRoom()
	{
		clearBuffer(mainBuffer);
	}

	public void setZeppelinMode()
	{
		clearBuffer(mainBuffer);
	}

	public bool isTextMeshActive()
	{
		return false;
	}

	public void showFirstAccessText()
	{
		showStartMenuText();
	}

	/// <summary>
	/// Prints StoryScript.getStartMenuText in the main log; lines starting with "@" are warnings.
	/// The lines come translated already.
	/// </summary>
	public void showStartMenuText()
	{
		clearBuffer(mainBuffer);
		foreach (string line in GameManager.getInstance().storyScript.getStartMenuText())
		{
			skipTranslation(mainBuffer);
			if (line.StartsWith("@"))
				sendLogWarn(line.Substring(1));
			else
				sendLogInternal(line);
		}
	}

	//==============================
	// Tutorial checks. gameData.helperCheck: 0/2/4/6 = check 1-4 due at the next engine start,
	// which stays the value while it runs; finishing a check adds 1 (7 = all done).
	//==============================
	public bool isWaitingForCheck()
	{
		return checkId != 0;
	}

	public void startHelperCheck1()
	{
		checkId = 1;
		sendLogWarn("system check 1/4: motion");
		sendLogInternal("forward lever: move ahead");
		sendLogInternal("direction lever: rotate");
		sendLogInternal("each move builds engine heat");
		sendLogInternal("motion unlocked");
		checkEndsWithLog = true;
	}

	/// <summary>
	/// The cloak check: release the preset heat, lower the fuel injection and raise the cloak
	/// field, which together give the optimized cloak.
	/// </summary>
	public void startHelperCheck2()
	{
		checkId = 2;
		sendLogWarn("system check 2/4: cloak");
		displayHelperCheck2();
	}

	public void displayHelperCheck2()
	{
		if (checkId != 2 || checkEndsWithLog)
			return;
		Engine engine = Engine.getInstance();
		bool heat = engine.getHeat() < 30;
		bool injection = engine.getFuelErogationRate(true) / engine.getMaxFuelErogationRate() <= quietInjection;
		bool cloak = LandShip.getInstance().getStealthPower() > 40;
		logCheckStep("release engine heat", heat);
		logCheckStep("fuel injection 55% or less", injection);
		logCheckStep("cloak field above 40%", cloak);
		if (heat && injection && cloak)
		{
			sendLogInternal("optimized cloak");
			checkEndsWithLog = true;
		}
	}

	void logCheckStep(string step, bool ok)
	{
		sendLogInternal(translateString(mainBuffer, step) + ": " + translateString(mainBuffer, ok ? "ok" : "pending"));
	}

	public void startHelperCheck3()
	{
		checkId = 3;
		sendLogWarn("system check 3/4: radar");
		sendLogInternal("radar scans after each move");
		sendLogInternal("periscope describes objects in sight");
		sendLogInternal("motion unlocked");
		checkEndsWithLog = true;
	}

	public void startHelperCheck4()
	{
		checkId = 4;
		sendLogWarn("system check 4/4: radio");
		sendLogInternal("open the radio message to continue");
	}

	/// <summary>
	/// The radio was opened during check 4. The caller unlocks motion and electrics.
	/// </summary>
	public void helperCheck4Valid()
	{
		if (checkId != 4)
			return;
		checkId = 0;
		GameManager.gameData.helperCheck = 7;
		sendLogInternal("system checks complete");
	}

	/// <summary>
	/// Ends checks 1 to 3 and lifts the motion and electrical locks set at engine start.
	/// </summary>
	void completeCheck()
	{
		int id = checkId;
		checkId = 0;
		if (GameManager.gameData.helperCheck == (id - 1) * 2)
			GameManager.gameData.helperCheck++;
		Engine.getInstance().setMotionInputAllowed(true);
		LandShip.getInstance().setElectricalLocked(false);
		if (id == 2)
			LandShip.getInstance().addFieldNoteOptimizedCloak();
	}
}
