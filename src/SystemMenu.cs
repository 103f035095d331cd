/*
 * Drives the ship's text menus on the computer's menu screens as an immediate-mode interface,
 * where each screen is a draw callback that rebuilds the whole page every time it runs.
 * setScreenDrawCallback installs a screen and resets selection and paging. FixedUpdate calls
 * showBuffer whenever needsUpdate is set, and showBuffer clears the buffer, the row map and the
 * cursors before running the callback. The draw helpers place each text, rule or item at
 * drawItemCursor and ignore their position arguments, so the order of calls alone sets the layout,
 * while handleLongPage pages long screens with scroll arrows. Button and mouse input move
 * selectedEntryId, and selectMenuPressed runs the callback and subject that the last draw stored
 * for that entry; state between screens passes through fields such as currentResource and
 * currentMessage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;

public class SystemMenu : MonoBehaviour
{
    /// <summary>
    /// Pre-made item slots, one per row created in Awake. Each draw overwrites slot N for entry N
    /// instead of allocating, so a page can hold no more items than there are slots.
    /// </summary>
    private List<MenuItem> menuItems = new List<MenuItem>();
    /// <summary>
    /// Maps each screen row to the entry id whose text starts on it, or -1 for rows without an
    /// item. It is refilled on every draw and read by mouse hover to turn a row into a selection.
    /// </summary>
    private List<int> menuItemRows = new List<int>();
    /// <summary>
    /// Text for the active screen: one string for message, important-message and broadcast screens,
    /// three (title, bar header, done text) for progress screens, and empty once a broadcast has
    /// been sent.
    /// </summary>
    private string[] currentMessage = new string[0];
    /// <summary>
    /// Header and body of the current broadcast; a non-empty array is what isShowingRadioMessage
    /// reports as a radio message being shown.
    /// </summary>
    private string[] radioMessage = new string[0];
    private Signal signal = new Signal();
    private Ship ship;
    private LandShip landShip;
    private ZeppelinShip zeppelinShip;
    private Computer computer;
    /// <summary>
    /// Buffer every helper draws into; displayMainMenu, displayZeppelinMenu, displayStartMenu and
    /// the pause menu switch it.
    /// </summary>
    private int renderBufferId;
    /// <summary>
    /// Entry id under the cursor. A value of -1 means a scroll arrow is hovered and no item is
    /// selected.
    /// </summary>
    private int selectedEntryId;
    /// <summary>
    /// Number of entry ids given out in the current draw, which is also the id the next drawn item
    /// receives.
    /// </summary>
    private int numMenuItems;
    private DrawScreenCallback drawScreenCallback;
    /// <summary>
    /// Screen and buffer saved while the pause menu is up, so unpausing can put them back.
    /// </summary>
    private DrawScreenCallback nonPausedCallback;
    private int nonPausedBufferId;
    /// <summary>
    /// Resource being viewed or acted on. Progress done callbacks read it when the bar finishes, so
    /// it has to stay set until then.
    /// </summary>
    private Resource currentResource;
    /// <summary>
    /// Row count of the active buffer. It starts at secondaryMonitorVLines and is replaced with the
    /// buffer height when the main or zeppelin menu is shown.
    /// </summary>
    private int numLines;
    /// <summary>
    /// Progress screen state: the counter climbs toward progressDuration once per redraw and then
    /// runs 50 steps past it before the done callback fires.
    /// </summary>
    private int progressCounter;
    private int progressDuration;
    /// <summary>
    /// Callbacks for the confirm and cancel items of message screens; the confirm one also serves
    /// as the done callback of progress screens.
    /// </summary>
    private MenuItemCallback currentScreenDoneCallback;
    private MenuItemCallback currentScreenCancelCallback;
    /// <summary>
    /// Requests a redraw at the next FixedUpdate; showBuffer clears it.
    /// </summary>
    private bool needsUpdate;
    /// <summary>
    /// True on the start and pause menus. It lets the three buttons bypass the startup-code prompt
    /// and keeps the component enabled while the computer is not booted.
    /// </summary>
    private bool menuMode;
    private float zeppelinProgress;
    private float zeppelinAltitude;
    /// <summary>
    /// When false, showBuffer draws nothing and the previous, next and select handlers ignore
    /// input.
    /// </summary>
    private bool refreshEnabled = true;
    /// <summary>
    /// Holds the chosen island name between the confirmation prompt and setCourseToIslandPressed.
    /// </summary>
    private object[] tempObjects = new object[0];
    private string headerMessageLabel;
    private string okMessageLabel;
    private string cancelMessageLabel;
    private string alertText = "";
    private bool showingAlertScreen;
    private bool zeppelinMode;
    private int partToRepair;
    private bool debugMenusEnabled = false;
    public bool showEnableDebug = false;
    private bool zeppScreenBlank;
    /// <summary>
    /// Row recorded when the selected item is drawn, or set by hover. selectMenuPressed acts only
    /// while it is non-negative, and the previous and next handlers reset it to -1 until the next
    /// draw sets it again.
    /// </summary>
    private int highlightRow = -1;
    /// <summary>
    /// Row under the mouse pointer, or -1 when there is none.
    /// </summary>
    private int mouseRow = -1;
    private bool showAlertScreenDismissButton;
    /// <summary>
    /// Number of leading draw calls to skip on the current page. Scrolling moves it one step at a
    /// time, and installing a screen resets it to 0.
    /// </summary>
    private int longTextOffset;
    /// <summary>
    /// Row the next draw call writes to; each draw starts it at 0.
    /// </summary>
    private int drawItemCursor;
    /// <summary>
    /// Counts draw calls skipped by paging plus items drawn, compared with longTextOffset to decide
    /// what is scrolled off.
    /// </summary>
    private int globalItemCursor;
    /// <summary>
    /// Set during a draw when the up or down arrow was drawn, so hover and button handling can
    /// treat row 0 or the bottom row as scroll controls.
    /// </summary>
    private bool startScrollEnabled;
    private bool endScrollEnabled;

    /// <summary>
    /// Stays 0 until action 1 of the start sequence runs, then 1, which lets action 2 start the
    /// game.
    /// </summary>
    private int iosStartOperation;



    /// <summary>
    /// Looks up the object named "game" by name on every call and returns its SystemMenu component.
    /// </summary>
    public static SystemMenu getInstance()
    {
        return GameObject.Find("game").GetComponent<SystemMenu>();
    }

    /// <summary>
    /// The services must be fetched before reset(), which clears the land menu buffer through
    /// computer. The item slots and the row map are sized once here from secondaryMonitorVLines.
    /// </summary>
    private void Awake()
    {
        ship = Ship.getInstance();
        landShip = LandShip.getInstance();
        zeppelinShip = ZeppelinShip.getInstance();
        computer = Computer.getInstance();
        numLines = Computer.secondaryMonitorVLines;

        for (int i = 0; i < numLines; i++)
        {
            menuItems.Add(new MenuItem());
            menuItemRows.Add(-1);
        }

        // Changes of the computer's boot state reach computerSwitched through this signal, which
        // enables or disables the component and redraws.
        signal.connect("game.Computer.isBooted", computerSwitched);

        reset();
    }

    public Signal getSignal()
    {
        return signal;
    }

    public void setZeppelinMode(bool state)
    {
        zeppelinMode = state;
    }

    /// <summary>
    /// Returns to a blank, disabled state on the land menu buffer. The loop over the row map uses
    /// numLines, which must not exceed the number of rows created in Awake.
    /// </summary>
    public void reset()
    {
        showAlertScreenDismissButton = false;
        radioMessage = new string[]{};

        mouseRow = -1;
        highlightRow = -1;

        startScrollEnabled = false;
        endScrollEnabled = false;

        for (int i = 0; i < numLines; i++)
        {
            menuItemRows[i] = -1;
        }

        longTextOffset = 0;
        zeppScreenBlank = false;
        zeppelinMode = false;
        renderBufferId = Computer.landMenuBuffer;
        selectedEntryId = 0;
        numMenuItems = 0;
        currentResource = null;
        currentMessage = new string[]{};
        progressCounter = 0;
        progressDuration = 0;
        currentScreenDoneCallback = null;
        currentScreenCancelCallback = null;
        drawScreenCallback = null;
        needsUpdate = false;
        menuMode = false;
        // Disabling the component stops Unity from calling FixedUpdate, so no redraws happen until
        // computerSwitched or restoreEnabledState enables it again.
        enabled = false;
        refreshEnabled = true;
        tempObjects = new object[]{};
        showingAlertScreen = false;
        alertText = "";

        // Clearing and then marking the buffer complete puts an empty screen up at once instead of
        // waiting for a draw.
        computer.clearBuffer(renderBufferId);
        computer.bufferUpdateComplete(renderBufferId);
    }

    public void setRefreshEnabled(bool state)
    {
        refreshEnabled = state;
    }

    /// <summary>
    /// Returns the render width of the active buffer; the height the call also fills is discarded.
    /// </summary>
    public int getBufferWidth()
    {
        int w = 0;
        int h = 0;
        computer.getBufferRenderSize(renderBufferId, ref w, ref h);

        return w;
    }

    public int getBottomLine()
    {
        return numLines - 1;
    }

    /// <summary>
    /// Only raises the flag. Drawing waits for the next FixedUpdate, so several refreshes in one
    /// step cost a single redraw.
    /// </summary>
    public void refresh()
    {
        needsUpdate = true;
    }

    public void resetSelection()
    {
        selectedEntryId = 0;
    }



    /// <summary>
    /// Turns the hovered row into a selection. A scroll-arrow row selects -1 and highlights that
    /// row. An item row selects its entry only when it differs from the current one: hovering row
    /// 4, which holds entry 3, while entry 1 is selected gives selection 3 and true, and hovering
    /// it again gives false. Blank rows leave the selection alone.
    /// </summary>
    private bool updateSelectedEntryFromMouse()
    {
        if (mouseRow != -1)
        {
            if (startScrollEnabled && mouseRow == 0)
            {
                highlightRow = 0;
                selectedEntryId = -1;
                return true;
            }

            if (endScrollEnabled && mouseRow == numLines-1)
            {
                highlightRow = numLines-1;
                selectedEntryId = -1;
                return true;
            }


            int entryId = menuItemRows[mouseRow];

            if (entryId != -1 && selectedEntryId != entryId)
            {
                selectedEntryId = entryId;

                // highlightRow receives the entry id here rather than a row number;
                // selectMenuPressed only checks that it is non-negative.
                highlightRow = selectedEntryId;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Redraws only when the hover actually changed the selection, so mouse motion over one row
    /// does not trigger redraws.
    /// </summary>
    public void setMouseRow(int row)
    {
        mouseRow = row;

        if (updateSelectedEntryFromMouse())
        {
            refresh();
        }
    }

    /// <summary>
    /// Full redraw. The per-draw counters and the row map are reset first because the helpers
    /// number entries and place rows from them, and the scroll flags are recomputed by
    /// handleLongPage during the draw. selectedEntryId and longTextOffset are kept, so the
    /// selection and page survive redraws. With refresh disabled it returns early and leaves
    /// needsUpdate set, so the redraw is retried every step until refresh is enabled again.
    /// </summary>
    private void showBuffer()
    {
        if (!refreshEnabled)
        {
            return;
        }

        for (int i = 0; i < numLines; i++)
        {
            menuItemRows[i] = -1;
        }

        drawItemCursor = 0;

        needsUpdate = false;
        numMenuItems = 0;

        globalItemCursor = 0;

        startScrollEnabled = false;
        endScrollEnabled = false;

        computer.clearBuffer(renderBufferId);

        if (drawScreenCallback != null)
        {
            drawScreenCallback();
        }

        // Marks the drawing finished only after the callback has written every row.
        computer.bufferUpdateComplete(renderBufferId);
    }

    /// <summary>
    /// Runs on Unity's fixed timestep, and only while the component is enabled. drawProgress sets
    /// needsUpdate again on every draw, so a progress screen advances once per fixed step.
    /// </summary>
    private void FixedUpdate()
    {
        if (needsUpdate)
        {
            showBuffer();
        }
    }

    /// <summary>
    /// Switches screens only while the jammer is hooked; otherwise the current screen stays.
    /// </summary>
    public void displayJammerMenu()
    {
        if (landShip.isJammerHooked())
        {
            setScreenDrawCallback(drawJammerMenu);
        }
    }

    /// <summary>
    /// posY is not used. It fills barCount columns of the current row with a fixed color and moves
    /// down one row.
    /// </summary>
    public void drawBar(int posY, int barCount)
    {
        if (handleLongPage())
        {
            return;
        }

        int color = 115;

        computer.drawRect(renderBufferId, 0, drawItemCursor, barCount, drawItemCursor+1, color);

        drawItemCursor++;
    }

    /// <summary>
    /// posY is not used. It draws a full-width rule on the current row. With a label, it writes "
    /// label " translated at column 1 and continues at the row sendMessage returns; without one, it
    /// moves down a single row.
    /// </summary>
    public void drawLine(int posY, string label="")
    {
        if (handleLongPage())
        {
            return;
        }
        
        int color = 69;

        int w = 0;
        int h = 0;
        computer.getBufferRenderSize(renderBufferId, ref w, ref h);

        computer.drawRect(renderBufferId, 0, drawItemCursor, w, drawItemCursor+1, color);

        if (label != "")
        {
            label = computer.translateString(renderBufferId, label);
            drawItemCursor = computer.sendMessage(renderBufferId, 1, drawItemCursor, " "+label+" ", FMGUI.Window.FontStyles.Underline);
        }
        else
        {
            drawItemCursor++;
        }
    }

    /// <summary>
    /// Translates the text once, wraps it to the buffer width and writes each wrapped line on its
    /// own row. Every line goes through handleLongPage separately, so long texts page line by line.
    /// cursorY is not used and endLine is always set to 0, so callers that pass offset as the out
    /// argument get offset 0.
    /// </summary>
    public void drawLongText(int cursorY, string message, out int endLine)
    {
        string str = computer.translateString(renderBufferId, message);
        int w = computer.getBufferRenderWidth(renderBufferId);

        List<string> lines = computer.autoWrapText(renderBufferId, w, str);

        endLine = 0;

        for (int i = 0; i < lines.Count; i++)
        {
            if (handleLongPage())
            {
                // A skipped line still advances globalItemCursor inside handleLongPage, so
                // scrolling moves through the text one wrapped line at a time.
                continue;
            }

            // skipTranslation is called before each send because the line was already translated
            // as a whole above.
            computer.skipTranslation(renderBufferId);
            computer.sendMessage(renderBufferId, 0, drawItemCursor, lines[i], FMGUI.Window.FontStyles.Underline);
            drawItemCursor++;
        }
    }

    /// <summary>
    /// No upper bound is applied here; nextMenuPressed calls it only while the down arrow is on
    /// screen.
    /// </summary>
    public void scrollBufferDown()
    {
        longTextOffset++;

        refresh();
    }

    /// <summary>
    /// Clamped at 0, so scrolling up on the first page only forces a redraw.
    /// </summary>
    public void scrollBufferUp()
    {
        longTextOffset--;

        if (longTextOffset < 0)
        {
            longTextOffset = 0;
        }

        refresh();
    }

    public void setHighlightRow(int row)
    {
        highlightRow = row;

        refresh();
    }

    /// <summary>
    /// Writes a down arrow on the bottom line, with a narrower string on the zeppelin buffer, and
    /// highlights it while the mouse is on that row. The flag lets hover and nextMenuPressed treat
    /// the bottom row as a scroll control.
    /// </summary>
    private void drawEndScrollItem()
    {
        string str  = "            ▼            ";

        if (renderBufferId == Computer.zeppMenuBuffer)
        {
            str = "        ▼         ";
        }

        endScrollEnabled = true;

        if (mouseRow == numLines-1)
        {
            computer.skipTranslation(renderBufferId);
            computer.sendMessage(renderBufferId, 0, getBottomLine(), str, FMGUI.Window.FontStyles.Underline|FMGUI.Window.FontStyles.Highlight);
        }
        else
        {
            computer.skipTranslation(renderBufferId);
            computer.sendMessage(renderBufferId, 0, getBottomLine(), str, FMGUI.Window.FontStyles.Underline);
        }
    }

    /// <summary>
    /// Writes an up arrow on row 0, highlighted while hovered, then reserves entry id 0 and row 0.
    /// The first real item on a scrolled page therefore gets id 1 on row 1, which prevMenuPressed
    /// relies on.
    /// </summary>
    public void drawStartScrollItem()
    {
        string str  = "            ▲            ";

        if (renderBufferId == Computer.zeppMenuBuffer)
        {
            str = "        ▲         ";
        }

        if (mouseRow == 0)
        {
            computer.skipTranslation(renderBufferId);
            computer.sendMessage(renderBufferId, 0, 0, str, FMGUI.Window.FontStyles.Underline|FMGUI.Window.FontStyles.Highlight);
        }
        else
        {
            computer.skipTranslation(renderBufferId);
            computer.sendMessage(renderBufferId, 0, 0, str, FMGUI.Window.FontStyles.Underline);
        }

        startScrollEnabled = true;

        numMenuItems = 1;
        drawItemCursor = 1;
    }

    /// <summary>
    /// Reflects the most recent draw, so it is only meaningful after showBuffer has run for the
    /// current screen.
    /// </summary>
    public bool isLongPage()
    {
        if (startScrollEnabled || endScrollEnabled )
        {
            return true;
        }

        return false;
    }

    public bool hasStartScroll()
    {
        return startScrollEnabled;
    }

    public bool hasEndScroll()
    {
        return endScrollEnabled;
    }

    /// <summary>
    /// Decides for each draw call whether it appears, and returns true when the caller must draw
    /// nothing. With longTextOffset 2, the first two calls are skipped while globalItemCursor
    /// climbs from 0 to 2. The third finds drawItemCursor 0 and globalItemCursor 2, so it draws the
    /// up arrow, moves the cursor to row 1 and is swallowed itself. Later calls draw normally until
    /// the cursor reaches numLines.
    /// </summary>
    private bool handleLongPage()
    {
        bool swallowed = false;

        if (globalItemCursor-longTextOffset < 0)
        {
            // Scrolled-off call: it only counts toward the offset.
            globalItemCursor++;
            swallowed = true;
        }
        else if (drawItemCursor == 0 && globalItemCursor > 0)
        {
            // Reached only after something was skipped. On an unscrolled page globalItemCursor is
            // still 0 at row 0, so no up arrow appears.
            drawStartScrollItem();
            swallowed = true;
        }
        else if (drawItemCursor == getBottomLine()+1)
        {
            // The page is full. The cursor is not advanced, so every later call lands here again
            // and rewrites the down arrow.
            drawEndScrollItem();
            swallowed = true;
        }
        else if (drawItemCursor > getBottomLine()+1)
        {
            // Reached when sendMessage returned a row beyond numLines; the call is dropped without
            // an arrow.
            swallowed = true;
        }

        return swallowed;
    }

    /// <summary>
    /// cursorY is not used. The entry id is numMenuItems, so ids follow draw order, starting at 0
    /// (or 1 after an up arrow). The selected entry gets a "&gt;" prefix and highlight, and the
    /// others get "•". The callback and subject are stored in the slot for selectMenuPressed, and
    /// both counters advance.
    /// </summary>
    public void drawMenuItem(int cursorY, string label, MenuItemCallback callback, object subject=null)
    {
        if (handleLongPage())
        {
            return;
        }

        int entryId = numMenuItems;

        string selStr = "•";

        if (selectedEntryId == entryId)
        {
            selStr = ">";
        }

        label = computer.translateString(renderBufferId, label);

        // The row map records the row where the item's text starts, so hover over its wrapped rows
        // selects nothing.
        menuItemRows[drawItemCursor] = entryId;

        if (selectedEntryId == entryId)
        {
            drawItemCursor = computer.sendMessage(renderBufferId, 0, drawItemCursor, selStr+label, FMGUI.Window.FontStyles.Underline|FMGUI.Window.FontStyles.Highlight);
            // sendMessage has already returned the next free row, so highlightRow holds the row
            // just after the selected item.
            highlightRow = drawItemCursor;
        }
        else
        {
            drawItemCursor = computer.sendMessage(renderBufferId, 0, drawItemCursor, selStr+label, FMGUI.Window.FontStyles.Underline);
        }

        // The slot from a previous screen is reused; all three fields are overwritten, including a
        // null subject.
        MenuItem mi = menuItems[entryId];

        mi.callback = callback;
        mi.entryId = entryId;
        mi.subject = subject;

        numMenuItems++;
        globalItemCursor++;
    }

    /// <summary>
    /// Same as drawMenuItem, except that unselected entries are drawn highlighted and blinking to
    /// flag new or unread content; a selected entry looks identical in both.
    /// </summary>
    public void drawMenuItemHighlight(int cursorY, string label, MenuItemCallback callback, object subject=null)
    {
        if (handleLongPage())
        {
            return;
        }

        int entryId = numMenuItems;

        string selStr = "•";

        if (selectedEntryId == entryId)
        {
            selStr = ">";
        }

        label = computer.translateString(renderBufferId, label);

        menuItemRows[drawItemCursor] = entryId;

        if (selectedEntryId == entryId)
        {
            drawItemCursor = computer.sendMessage(renderBufferId, 0, drawItemCursor, selStr+label, FMGUI.Window.FontStyles.Underline|FMGUI.Window.FontStyles.Highlight);
            highlightRow = drawItemCursor;
        }
        else
        {
            drawItemCursor = computer.sendMessage(renderBufferId, 0, drawItemCursor, selStr+label, FMGUI.Window.FontStyles.Underline|FMGUI.Window.FontStyles.Highlight|FMGUI.Window.FontStyles.Blink);
        }

        MenuItem mi = menuItems[entryId];

        mi.callback = callback;
        mi.entryId = entryId;
        mi.subject = subject;

        numMenuItems++;
        globalItemCursor++;
    }

    /// <summary>
    /// Stores the values and requests a redraw; drawZeppelinTransitionMenu reads them.
    /// </summary>
    public void updateZeppelinProgress(float progress, float altitude)
    {
        zeppelinProgress = progress;
        zeppelinAltitude = altitude;
        needsUpdate = true;
    }

    /// <summary>
    /// Progress and altitude are truncated by the int cast, so 42.9 shows as 42%. Pressure and
    /// radiation are derived from the altitude through GameUtils.remap plus random jitter, so they
    /// change on every redraw.
    /// </summary>
    private void drawZeppelinTransitionMenu()
    {
        int offset = 0;

        drawLine(offset, "transitioning");
        offset++;
        offset++;
        int percProgress = (int)zeppelinProgress;

        drawText(offset, computer.translateString(renderBufferId, "progress:")+percProgress+"%");
        offset++;
        offset++;
        int percAltitude = (int)zeppelinAltitude;

        drawText(offset, computer.translateString(renderBufferId, "sail altitude:")+percAltitude+"%");
        offset++;
        offset++;

        // Random.Range with int arguments excludes the upper bound, so the jitter is 0 to 4.
        int percPressure = (int)GameUtils.remap(zeppelinAltitude, 0.0f, 100.0f, 20.0f, 10.0f) + UnityEngine.Random.Range(0, 5);

        drawText(offset, computer.translateString(renderBufferId, "pressure:")+percPressure+"kAtm");
        offset++;
        offset++;

        int percRad = (int)GameUtils.remap(zeppelinAltitude, 0.0f, 100.0f, 0.0f, 70.0f) + UnityEngine.Random.Range(0, 5);

        drawText(offset, computer.translateString(renderBufferId, "radiation:")+percRad+"%");
    }

    /// <summary>
    /// Opening storage clears the hasNewResource flag, which stops the storage entry on the main
    /// menu from blinking. Because rows follow call order, the back item lands right after the salt
    /// line whatever position it is given. It goes to the zeppelin or land main menu depending on
    /// zeppelinMode, and only resources that are not mounted are listed.
    /// </summary>
    private void drawStorage()
    {
        GameManager.gameData.shipData.hasNewResource = false;

        computer.skipTranslation(renderBufferId);
        drawLine(0, "w:"+landShip.getStorageWeight()+"Lbs max:"+ship.getMaxStorageWeight()+"Lbs");

        int offset = 1;

        int salt = ship.getSalt();

        drawText(offset, computer.translateString(renderBufferId, "salt:")+" "+salt+"Lbs");
        offset++;



        if (zeppelinMode)
        {
            drawMenuItem(getBottomLine(), "back", backToMainZeppMenuPressed);
        }
        else
        {
            drawMenuItem(getBottomLine(), "back", returnToMainMenu);
        }

        drawLine(0, "");

        List<Resource> resources = landShip.getResources();

        for (int i = 0; i < resources.Count; i++)
        {
            Resource resource = resources[i];

            if (!resource.equipped)
            {
                string name = resource.name;

                drawMenuItem(offset, name, resourceSelected, resource);
                offset++;
            }
        }
    }

    /// <summary>
    /// Hides the alert and keeps the dismiss button flag set for the next alert.
    /// </summary>
    private void dismissLandShipAlertSelected(object subject)
    {
        setShowingAlertScreen(false, "", true);
    }

    /// <summary>
    /// The note id is added at most once, and a refresh is requested so the field-notes entry
    /// starts blinking.
    /// </summary>
    public void setHasNewFieldNote(int noteId)
    {
        if ( ! GameManager.gameData.shipData.unreadFieldNotes.Contains(noteId) )
        {
            GameManager.gameData.shipData.unreadFieldNotes.Add(noteId);
        }

        refresh();
    }

    /// <summary>
    /// Adds the id without a duplicate check and without requesting a redraw, so the records
    /// highlight shows on the next redraw.
    /// </summary>
    public void setHasNewRecord(int recordId)
    {
        GameManager.gameData.shipData.unreadRecords.Add(recordId);
    }

    /// <summary>
    /// When an alert is active, it replaces the whole menu and the method returns before any other
    /// item is drawn. Otherwise the storage, records and field-notes entries blink when something
    /// is new, and knot-matrix appears only with more than one weapon code. The mounted components
    /// are listed last, and each one opens the equipped-resource screen.
    /// </summary>
    private void drawMainMenu()
    {
        int offset = 0;

        if (showingAlertScreen)
        {
            offset += 2;
            drawLine(offset, "alert");
            offset += 2;

            int outLine;

            drawLongText(offset, alertText, out outLine);

            offset += 2;

            drawLine(offset, "");

            if (showAlertScreenDismissButton)
            {
                offset += 2;
                drawMenuItem(offset, "dismiss", dismissLandShipAlertSelected);
            }

            return;
        }


        drawLine(offset, "main menu");

        offset++;

        if (GameManager.gameData.shipData.hasNewResource)
        {
            drawMenuItemHighlight(offset, "storage", accessStorageSelected);
        }
        else
        {
            drawMenuItem(offset, "storage", accessStorageSelected);
        }

        offset++;

        if (GameManager.gameData.shipData.unreadRecords.Count > 0)
        {
            drawMenuItemHighlight(offset, "records", displayRecordsSelected);
        }
        else
        {
            drawMenuItem(offset, "records", displayRecordsSelected);
        }


        offset++;


        if (GameManager.gameData.shipData.unreadFieldNotes.Count > 0)
        {
            drawMenuItemHighlight(offset, "field-notes", displayFieldNotesSelected);
        }
        else
        {
            drawMenuItem(offset, "field-notes", displayFieldNotesSelected);
        }

        offset++;

        
        // A single weapon code is not enough for the knot-matrix entry to appear.
        if (ship.getPlayerData().weaponCodes.Count > 1)
        {
            drawMenuItem(offset, "knot-matrix", displayWeaponCodesSelected);
            offset++;
        }



        // This offset does not move anything, since rows follow drawItemCursor; the mounted
        // section starts right after the last item.
        offset = getBottomLine()-4;

        drawLine(offset, "mounted Components:");
        offset++;


        List<Resource> resources = landShip.getEquippedResources();

        for (int i = 0; i < resources.Count; i++)
        {
            Resource resource = resources[i];

            drawMenuItem(offset, resource.name, equippedSelected, resource);
            offset++;
        }
    }

    /// <summary>
    /// Stores the chosen mounted resource for drawEquippedResourceMenu and the unmount callbacks.
    /// </summary>
    private void equippedSelected(object resourceObj)
    {
        currentResource = (Resource)resourceObj;

        setScreenDrawCallback(drawEquippedResourceMenu);
    }

    public void drawText(int vCursor, string msg)
    {
        if (handleLongPage())
        {
            return;
        }

        drawItemCursor = computer.sendMessage(renderBufferId, 0, drawItemCursor, msg, FMGUI.Window.FontStyles.Underline);
    }

    /// <summary>
    /// Requires currentResource to be set. It shows the name, description and weight, and an
    /// unmount entry that starts a progress screen.
    /// </summary>
    private void drawEquippedResourceMenu()
    {
        drawLine(0, currentResource.name);

        int offset = 1;

        int endLine;

        drawLongText(offset, currentResource.description, out endLine);

        offset += 2;

        computer.skipTranslation(renderBufferId);
        drawText(offset, "Lbs:"+currentResource.weight);

        drawMenuItem(getBottomLine()-2, "unmount", equippedMenuOkPressed);
        drawMenuItem(getBottomLine()-1, "back", returnToMainMenu);
    }

    /// <summary>
    /// In zeppelin mode only back and discard are offered. On land, an equipable resource offers
    /// mount when a slot is free and a notice otherwise, while a usable one offers use. Discard
    /// asks for confirmation and passes the resource as subject. The description is drawn last,
    /// below the items.
    /// </summary>
    private void drawResourceMenu()
    {
        drawLine(0, "item menu");

        int offset = 2;

        if (zeppelinMode)
        {
            offset++;
            drawMenuItem(offset, "back", returnToZeppelinMenu);
        }
        else
        {
            offset++;
            drawMenuItem(offset, "back", returnToMainMenu);
        }

        if (!zeppelinMode)
        {
            if (currentResource.equipable)
            {
                offset++;

                if (landShip.equipSlotsAvailable())
                {
                    drawMenuItem(offset, "mount", resourceMenuOkPressed);
                }
                else
                {
                    drawText(offset, "-mount slots are full");
                }
            }
            else if (currentResource.canBeUsed)
            {
                offset++;
                drawMenuItem(offset, "use", resourceMenuOkPressed);
            }
        }

        if (currentResource.canBeDiscarded)
        {
            offset++;
            drawMenuItem(offset, "discard", confirmDiscardSelected, currentResource);
        }

        drawLine(0, "");

        computer.skipTranslation(renderBufferId);
        drawText(offset, "Lbs:"+currentResource.weight);

        int endLine;
        drawLongText(0, currentResource.description, out endLine);
    }

    /// <summary>
    /// The back item is drawn first, so it is entry 0 and selected when the screen opens; the
    /// message strings follow below it.
    /// </summary>
    private void drawOkMessageScreen()
    {
        int offset = 0;

        drawMenuItem(0, "back", currentScreenDoneCallback);

        drawLine(0, "");

        for (int i = 0; i < currentMessage.Length; i++)
        {
            drawText(offset, currentMessage[i]);
        }
    }

    /// <summary>
    /// Installs a one-button screen; callback runs when back is chosen.
    /// </summary>
    public void setOkMessageScreen(string msg, MenuItemCallback callback)
    {
        currentMessage = new string[]{msg};
        currentScreenDoneCallback = callback;

        setScreenDrawCallback(drawOkMessageScreen);
    }

    /// <summary>
    /// The ok label is stored untranslated and translated when drawn, while the cancel label is
    /// translated now for the current buffer.
    /// </summary>
    public void setOkCancelMessageScreen(string message, MenuItemCallback okCallback, MenuItemCallback cancelCallback)
    {
        currentMessage = new string[]{message};
        currentScreenDoneCallback = okCallback;
        currentScreenCancelCallback = cancelCallback;

        headerMessageLabel = "";
        okMessageLabel = "ok";
        cancelMessageLabel = computer.translateString(renderBufferId, "cancel");

        setScreenDrawCallback(drawOkCancelMessageScreen);
    }

    /// <summary>
    /// With a null cancelCallback, drawOkCancelMessageScreen shows only the confirm item and
    /// cancelLabel is not drawn.
    /// </summary>
    public void setCustomMessageScreen(string header, string message, string okLabel, string cancelLabel, MenuItemCallback okCallback, MenuItemCallback cancelCallback=null)
    {
        currentMessage = new string[]{message};
        currentScreenDoneCallback = okCallback;
        currentScreenCancelCallback = cancelCallback;

        headerMessageLabel = header;
        okMessageLabel = okLabel;
        cancelMessageLabel = cancelLabel;

        setScreenDrawCallback(drawOkCancelMessageScreen);
    }

    /// <summary>
    /// Cycles the page offset through the message. With numLines 20, the bottom line is 19 and
    /// footerOffset is 16, so 20 strings give 20+1-16 = 5 as scrollMax: the offset runs 1 to 5 and
    /// then wraps to 0. A shorter message keeps scrollMax 0, so the offset stays 0.
    /// </summary>
    private void advanceLongTextSelected(object subject)
    {
        int headerOffset = 1;

        int footerOffset = getBottomLine()-3;

        int scrollMax = 0;

        if (currentMessage.Length+headerOffset >= footerOffset)
        {
            scrollMax = currentMessage.Length+headerOffset-footerOffset;
        }

        longTextOffset++;

        if (longTextOffset > scrollMax)
        {
            longTextOffset = 0;
        }

        refresh();
    }

    /// <summary>
    /// Draws the header rule, then the confirm item as entry 0 and the cancel item as entry 1 when
    /// it has a callback, then the body. currentMessage must hold at least one string.
    /// </summary>
    private void drawOkCancelMessageScreen()
    {
        drawLine(0, headerMessageLabel);

        int offset = 1;

        drawMenuItem(offset, computer.translateString(renderBufferId, okMessageLabel), currentScreenDoneCallback);
        if (currentScreenCancelCallback != null)
        {
            offset++;
            drawMenuItem(offset, cancelMessageLabel, currentScreenCancelCallback);
        }

        drawLine(0, "");

        int endLine;

        drawLongText(0, currentMessage[0], out endLine);
    }

    /// <summary>
    /// Runs at the end of the unmount progress screen, which is when the resource is actually
    /// unmounted.
    /// </summary>
    private void resourceUnequipped(object subject)
    {
        landShip.unequipResource(currentResource);

        currentResource = null;

        returnToMainMenu();
    }

    /// <summary>
    /// The sound plays while the bar runs; the unmount waits for resourceUnequipped.
    /// </summary>
    private void equippedMenuOkPressed(object subject)
    {
        startProgress(100, currentResource.name, "unmount", "done", resourceUnequipped);

        landShip.playSound("transload2Sound", 0.5f, false, 0.0f);
    }

    /// <summary>
    /// Runs at the end of the mount progress screen and reads the resource restored by
    /// resourceMenuOkPressed.
    /// </summary>
    private void resourceEquipped(object subject)
    {
        landShip.equipResource(currentResource);

        currentResource = null;

        returnToMainMenu();
    }

    /// <summary>
    /// currentResource is cleared first and restored only on the mount path, because
    /// resourceEquipped reads it when the progress ends. A resource that is not equipable goes to
    /// landShip.useResource, and this method leaves the screen as it is on that path.
    /// </summary>
    private void resourceMenuOkPressed(object subject)
    {
        Resource resource = currentResource;

        currentResource = null;

        if (resource.equipable)
        {
            if (!landShip.equipSlotsAvailable())
            {
                setOkMessageScreen("mount slots are full, unmount a slot first", returnToMainMenu);
            }
            else
            {
                currentResource = resource;
                startProgress(100, resource.name, "mounting component:", "component mounted", resourceEquipped);
                landShip.playSound("transload2Sound", 0.5f, false, 0.0f);
                return;
            }
        }
        else
        {
            landShip.useResource(resource);
            return;
        }

        setScreenDrawCallback(drawMainMenu);
    }

    public void returnToZeppelinMenu(object subject)
    {
        currentResource = null;

        setScreenDrawCallback(drawZeppelinMenu);
    }

    public void returnToMainMenu(object subject=null)
    {
        currentResource = null;

        setScreenDrawCallback(drawMainMenu);
    }

    public void displayZeppelinTransitionMenu()
    {
        currentResource = null;

        setScreenDrawCallback(drawZeppelinTransitionMenu);
    }

    private void accessStorageSelected(object subject)
    {
        setScreenDrawCallback(drawStorage);
    }

    /// <summary>
    /// Reads the island name that islandPressed saved and clears it before setting the course.
    /// </summary>
    private void setCourseToIslandPressed(object subject)
    {
        zeppelinShip.clearHighlightedIsland();

        string islandName = (string)tempObjects[0];

        tempObjects = new object[]{};

        zeppelinShip.setCourseToIsland(islandName);

        displayZeppelinMenu();
    }

    /// <summary>
    /// The name is saved in tempObjects for the confirm callback. Once the game is ready for its
    /// final stage, the course prompt is replaced by a message.
    /// </summary>
    private void islandPressed(object islandNameObj)
    {
        string islandName = (string)islandNameObj;

        tempObjects = new object[]{islandNameObj};

        if (!zeppelinShip.isGameReadyForFinalStage())
        {
            setOkCancelMessageScreen(computer.translateString(renderBufferId, "set course to island")+" "+computer.translateString(renderBufferId, islandName)+"?", setCourseToIslandPressed, backToMainZeppMenuPressed);
        }
        else
        {
            setOkMessageScreen("navigation disabled, this Nauticrawl is ready to complete hyperchage", backToMainZeppMenuPressed);
        }
    }

    /// <summary>
    /// Clears any island highlight left by the map screen before returning to the zeppelin menu.
    /// </summary>
    public void backToMainZeppMenuPressed(object subject)
    {
        zeppelinShip.clearHighlightedIsland();

        displayZeppelinMenu();
    }

    /// <summary>
    /// Islands are listed only when there is more than one; a single island shows "empty". Because
    /// rules take no entry id, island items get ids 0 to n-1, so selectedEntryId doubles as the
    /// island index for the map highlight. With 3 islands, entry 1 highlights island 1 and entry 3,
    /// back, clears it. With one island, back is entry 0, and 0 &lt; 1 highlights island 0.
    /// </summary>
    private void drawMapMenu()
    {
        int offset = 0;

        drawLine(0, "map coordinates");

        offset++;

        List<string> islandNames = zeppelinShip.getIslandsName();

        if (islandNames.Count > 1)
        {
            for (int i = 0; i < islandNames.Count; i++)
            {
                string islandName = islandNames[i];
                offset++;
                drawMenuItem(offset, islandName, islandPressed, islandName);
            }
        }
        else
        {
            offset++;
            drawLongText(offset, "empty", out offset);
        }

        drawMenuItem(getBottomLine(), "back", backToMainZeppMenuPressed);

        // Runs on every redraw, so the highlighted island follows the cursor.
        if (selectedEntryId < islandNames.Count)
        {
            zeppelinShip.highlightIsland(selectedEntryId);
        }
        else
        {
            zeppelinShip.clearHighlightedIsland();
        }
    }

    private void mapCoordinatesSelected(object subject)
    {
        setScreenDrawCallback(drawMapMenu);
    }

    private void displayFieldNotesSelected(object subject)
    {
        setScreenDrawCallback(drawFieldNotes);
    }

    private void displayRecordsSelected(object subject)
    {
        setScreenDrawCallback(drawRecords);
    }

    /// <summary>
    /// Matrix buttons are reset before the list is shown, which clears a pattern left by
    /// signalSelected.
    /// </summary>
    private void displaySignalsSelected(object subject)
    {
        zeppelinShip.resetMatrixButtons();

        setScreenDrawCallback(drawSignals);
    }

    public void displayWeaponCodes()
    {
        setScreenDrawCallback(drawWeaponCodes);
    }

    private void displayWeaponCodesSelected(object subject)
    {
        setScreenDrawCallback(drawWeaponCodes);
    }

    private void selectedLanding(object subject)
    {
        zeppelinShip.landOnTargetIsland();
    }

    /// <summary>
    /// The anchor check comes before the distance check, and each failure shows its own message and
    /// returns to the zeppelin menu. Only when both pass is the landing confirmation shown.
    /// </summary>
    private void landingSelected(object subject)
    {
        if (!zeppelinShip.isAnchorDeployed())
        {
            setOkMessageScreen("landing requires anchor to be deployed", backToMainZeppMenuPressed);
            return;
        }

        if (!zeppelinShip.isCloseEnoughToTargetIsland())
        {
            setOkMessageScreen("safe distance to target not reached", backToMainZeppMenuPressed);
            return;
        }

        setOkCancelMessageScreen("Start landing sequence?", selectedLanding, backToMainZeppMenuPressed);
    }

    /// <summary>
    /// The subject is an index into ship.getRecords(). The record is marked read, then its story
    /// text is split on ": " with part 0 as header and part 1 as body, so the text needs at least
    /// one separator. "A: B: C" gives header A and body B.
    /// </summary>
    private void recordSelected(object recordEntryIdObj)
    {
        int recordEntryId = (int)recordEntryIdObj;

        if (GameManager.gameData.shipData.unreadRecords.Contains(recordEntryId))
        {
            GameManager.gameData.shipData.unreadRecords.Remove(recordEntryId);
        }

        Record r = ship.getRecords()[recordEntryId];

        string[] recordText = computer.translateString(renderBufferId, GameManager.getInstance().storyScript.readText("records", r.id)).Split(new string[]{": "}, StringSplitOptions.None);
        string msg = recordText[1];
        string recordData = computer.translateString(renderBufferId, "data acquired from:")+"\n"+computer.translateString(renderBufferId, r.downloadedFrom)+"\n"+msg+"\n\n";

        recordData += computer.translateString(renderBufferId, "status")+":";

        if (r.completed)
        {
            recordData += computer.translateString(renderBufferId, "completed");
        }
        else
        {
            recordData += computer.translateString(renderBufferId, "in progress");
        }

        setCustomMessageScreen(recordText[0], recordData, "back", "", displayRecordsSelected);
    }

    /// <summary>
    /// The subject indexes landShip.getWeaponCodes(), and the story text is split on ": " like
    /// records, with header and description.
    /// </summary>
    private void weaponCodeSelected(object weaponCodeEntryIdObj)
    {
        int weaponEntryId = (int)weaponCodeEntryIdObj;

        WeaponCode wC = landShip.getWeaponCodes()[weaponEntryId];

        GameManager g = GameManager.getInstance();

        string[] codeText = computer.translateString(renderBufferId, g.storyScript.readText("weapons", wC.id)).Split(new string[]{": "}, StringSplitOptions.None);

        string header = codeText[0];
        string description = codeText[1];

        setCustomMessageScreen(header, description+"\n\n"+computer.translateString(renderBufferId, "knot-matrix")+":\n"+wC.codeStr, "back", "", displayWeaponCodesSelected);
    }

    /// <summary>
    /// Secret codes are hidden, but each item's subject is its index in the full list, so
    /// weaponCodeSelected finds the right code. The header text here is translated with buffer id
    /// -1 rather than the active buffer.
    /// </summary>
    private void drawWeaponCodes()
    {
        int offset = 0;

        drawLine(0, "knot-matrix");

        offset++;

        if (zeppelinMode)
        {
            drawMenuItem(getBottomLine(), "back", backToMainZeppMenuPressed);
        }
        else
        {
            drawMenuItem(getBottomLine(), "back", returnToMainMenu);
        }




        GameManager g = GameManager.getInstance();

        List<WeaponCode> weaponCodes = landShip.getWeaponCodes();

        if (weaponCodes.Count > 0)
        {
            
            for (int i = 0; i < weaponCodes.Count; i++)
            {
                WeaponCode wC = weaponCodes[i];

                if ( ! wC.secret )
                {
                    string msg = computer.translateString(-1, g.storyScript.readText("weapons", wC.id)).Split(new string[]{": "}, StringSplitOptions.None)[0];
                    drawMenuItem(offset, msg, weaponCodeSelected, i);
                    offset++;
                }
            }
        }
        else
        {
            offset++;
            drawLongText(offset, "empty", out offset);
        }
    }

    /// <summary>
    /// Shows the signal's pattern on the ship's matrix while its details are displayed. Back
    /// returns through displaySignalsSelected, which resets the matrix.
    /// </summary>
    private void signalSelected(object signalObj)
    {
        ZeppelinSignal signal = (ZeppelinSignal)signalObj;

        zeppelinShip.highlightSignalMatrix(signal.codeStr);

        setCustomMessageScreen(signal.label, computer.translateString(renderBufferId, signal.description)+"\n\n"+computer.translateString(renderBufferId, "signal")+":\n"+signal.codeStr, "back", "", displaySignalsSelected);
    }

    private void drawSignals()
    {
        int offset = 0;

        drawLine(0, "signals");

        offset++;

        List<ZeppelinSignal> signals = ship.getSignals();

        if (signals.Count > 0)
        {
            for (int i = 0; i < signals.Count; i++)
            {
                ZeppelinSignal signal = signals[i];

                drawMenuItem(offset, signal.label, signalSelected, signal);
                offset++;
            }
        }
        else
        {
            offset++;
            drawLongText(offset, "empty", out offset);
        }

        if (zeppelinMode)
        {
            drawMenuItem(getBottomLine(), "back", backToMainZeppMenuPressed);
        }
        else
        {
            drawMenuItem(getBottomLine(), "back", returnToMainMenu);
        }
    }

    /// <summary>
    /// The subject is an index into ship.getFieldNotes(). Viewing marks the note read. A filled
    /// note unlocks its achievement on every view and shows its text; otherwise a placeholder is
    /// shown.
    /// </summary>
    private void fieldNoteSelected(object fieldNoteIdObj)
    {
        int fieldNoteEntryId = (int)fieldNoteIdObj;

        if (GameManager.gameData.shipData.unreadFieldNotes.Contains(fieldNoteEntryId))
        {
            GameManager.gameData.shipData.unreadFieldNotes.Remove(fieldNoteEntryId);
        }

        FieldNote fN = ship.getFieldNotes()[fieldNoteEntryId];
        string fieldNoteData = computer.translateString(renderBufferId, "data acquired from:")+"\n"+computer.translateString(renderBufferId, fN.downloadedFrom)+".\n";

        if (fN.filled)
        {
            GameManager.getInstance().unlockFieldNoteAchievement(fN);

            fieldNoteData += computer.translateString(renderBufferId, fN.text);
        }
        else
        {
            fieldNoteData += computer.translateString(renderBufferId, "data is still insufficient to resolve meaning.");
        }

        setCustomMessageScreen(fN.header, fieldNoteData, "back", "", displayFieldNotesSelected);
    }

    /// <summary>
    /// Unread state is looked up by list index, so a note blinks while its index is in
    /// unreadFieldNotes.
    /// </summary>
    private void drawFieldNotes()
    {
        int offset = 0;

        drawLine(0, "field-notes");

        offset++;

        if (zeppelinMode)
        {
            drawMenuItem(getBottomLine(), "back", backToMainZeppMenuPressed);
        }
        else
        {
            drawMenuItem(getBottomLine(), "back", returnToMainMenu);
        }

        drawLine(0, "");

        List<FieldNote> fieldNotes = ship.getFieldNotes();

        if (fieldNotes.Count > 0)
        {
            
            for (int i = 0; i < fieldNotes.Count; i++)
            {
                FieldNote fN = fieldNotes[i];

                if (GameManager.gameData.shipData.unreadFieldNotes.Contains(i))
                {
                    drawMenuItemHighlight(offset, fN.header, fieldNoteSelected, i);
                }
                else
                {
                    drawMenuItem(offset, fN.header, fieldNoteSelected, i);
                }

                offset++;
            }
        }
        else
        {
            offset++;
            drawLongText(offset, "empty", out offset);
        }
    }

    /// <summary>
    /// Each item's label is the part of the record's story text before the first ": ", and the
    /// subject is the record's index.
    /// </summary>
    private void drawRecords()
    {
        int offset = 0;

        drawLine(0, "records");

        offset++;

        if (zeppelinMode)
        {
            drawMenuItem(getBottomLine(), "back", backToMainZeppMenuPressed);
        }
        else
        {
            drawMenuItem(getBottomLine(), "back", returnToMainMenu);
        }

        List<Record> records = ship.getRecords();

        if (records.Count > 0)
        {
            GameManager g = GameManager.getInstance();

            for (int i = 0; i < records.Count; i++)
            {
                Record r = records[i];

                string headerText = computer.translateString(renderBufferId, g.storyScript.readText("records", r.id)).Split(new string[]{": "}, StringSplitOptions.None)[0];

                if (GameManager.gameData.shipData.unreadRecords.Contains(i))
                {
                    drawMenuItemHighlight(offset, headerText, recordSelected, i);
                }
                else
                {
                    drawMenuItem(offset, headerText, recordSelected, i);
                }

                offset++;
            }
        }
        else
        {
            offset++;
            drawLongText(offset, "empty", out offset);
        }
    }

    /// <summary>
    /// A blank zeppelin screen draws only its header rule.
    /// </summary>
    public void setZeppelinScreenBlank(bool state)
    {
        zeppScreenBlank = state;

        refresh();
    }

    public bool isShowingAlert()
    {
        return showingAlertScreen;
    }

    /// <summary>
    /// An empty msg keeps the previous alert text. Hiding the alert notifies landShip even in
    /// zeppelin mode.
    /// </summary>
    public void setShowingAlertScreen(bool state, string msg="", bool showDismissButton=true)
    {
        if (msg != "")
        {
            alertText = msg;
        }

        showingAlertScreen = state;
        showAlertScreenDismissButton = showDismissButton;

        refresh();

        if (!state)
        {
            landShip.alertScreenDismissed();
        }
    }

    /// <summary>
    /// Clears alertText after the alert is hidden, so a later alert without text shows no body.
    /// </summary>
    private void dismissZeppelinAlertSelected(object subject)
    {
        setShowingAlertScreen(false, "", true);
        zeppelinShip.dismissAlertScreen();

        alertText = "";
    }

    /// <summary>
    /// In blank mode only the header is drawn. An active alert replaces the menu with its text and
    /// an optional dismiss item. The operations section with start landing appears only once a
    /// course is set.
    /// </summary>
    private void drawZeppelinMenu()
    {
        int offset = 0;

        drawLine(0, "zeppelin menu");

        if (zeppScreenBlank)
        {
            return;
        }

        if (showingAlertScreen)
        {
            if (alertText != "")
            {
                offset += 2;

                // drawLongText always sets offset to 0 through its out argument.
                drawLongText(offset, alertText, out offset);
            }

            if (showAlertScreenDismissButton)
            {
                offset += 2;
                drawMenuItem(offset, "dismiss", dismissZeppelinAlertSelected);
            }

            return;
        }

        offset++;
        drawMenuItem(offset, "storage", accessStorageSelected);
        offset++;
        drawMenuItem(offset, "map coordinates", mapCoordinatesSelected);
        offset++;
        drawMenuItem(offset, "signals", displaySignalsSelected);
        offset++;

        if (GameManager.gameData.shipData.unreadRecords.Count > 0)
        {
            drawMenuItemHighlight(offset, "records", displayRecordsSelected);
        }
        else
        {
            drawMenuItem(offset, "records", displayRecordsSelected);
        }

        offset++;

        if (GameManager.gameData.shipData.unreadFieldNotes.Count > 0)
        {
            drawMenuItemHighlight(offset, "field-notes", displayFieldNotesSelected);
        }
        else
        {
            drawMenuItem(offset, "field-notes", displayFieldNotesSelected);
        }

        if (zeppelinShip.courseToIslandIsSet())
        {
            offset++;

            drawLine(offset, "operations");

            offset++;

            drawMenuItem(offset, "start landing", landingSelected);
        }
    }

    /// <summary>
    /// Switches to the zeppelin buffer and takes its height as numLines before installing the
    /// screen, so the bottom line and paging use that height.
    /// </summary>
    public void displayZeppelinMenu()
    {
        renderBufferId = Computer.zeppMenuBuffer;
        int w = 0;
        int h = 0;

        computer.getBufferRenderSize(renderBufferId, ref w, ref h);

        numLines = h;

        currentResource = null;

        setScreenDrawCallback(drawZeppelinMenu);
    }

    private void unhookEncounterSelected(object subject)
    {
        zeppelinShip.getEncounter().unhook();
    }

    /// <summary>
    /// The encounter draws its own items through this menu's helpers.
    /// </summary>
    private void drawEncounterMenu()
    {
        BaseEncounter enc = zeppelinShip.getEncounter();

        int offset = 0;

        enc.drawMenu(offset);
    }

    public void displayEncounterMenu()
    {
        setScreenDrawCallback(drawEncounterMenu);
    }

    /// <summary>
    /// Makes enabled mirror the computer's boot state, which also starts or stops redraws.
    /// </summary>
    public void restoreEnabledState()
    {
        if (computer.isBooted())
        {
            enabled = true;
        }
        else
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Every boot change drops any pending radio message. menuMode keeps the menu enabled on the
    /// start and pause menus even when the computer is off, and enabling goes straight to the main
    /// menu.
    /// </summary>
    private void computerSwitched()
    {
        clearRadioMessage();

        if (menuMode || computer.isBooted())
        {
            enabled = true;

            needsUpdate = true;

            displayMainMenu();
        }
        else
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Switches back to the land buffer and its height before installing the main menu.
    /// </summary>
    public void displayMainMenu()
    {
        renderBufferId = Computer.landMenuBuffer;
        int w = 0;
        int h = 0;

        computer.getBufferRenderSize(renderBufferId, ref w, ref h);

        numLines = h;

        currentResource = null;

        returnToMainMenu();
    }

    /// <summary>
    /// Linear search by entry id. Slots 0 to numMenuItems-1 are rewritten on each draw with entryId
    /// equal to their index, so a valid id is found in its own slot first; returns null when no
    /// slot matches.
    /// </summary>
    MenuItem findMenuItem(int entryId)
    {
        for (int i = 0; i < menuItems.Count; i++)
        {
            if (menuItems[i].entryId == entryId)
            {
                return menuItems[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Action recorded for one entry by the last draw: callback and the subject passed to it.
    /// </summary>
    class MenuItem
    {
        public int entryId;
        public MenuItemCallback callback;
        public object subject;
    }

    /// <summary>
    /// Stores the resource for drawResourceMenu and the mount, use and discard callbacks.
    /// </summary>
    private void resourceSelected(object resourceObj)
    {
        currentResource = (Resource)resourceObj;

        setScreenDrawCallback(drawResourceMenu);
    }

    /// <summary>
    /// While the computer waits for the startup code outside menu mode, the button goes to the code
    /// prompt. On a scrolled page entry 0 is the up arrow's slot, so stepping below 1 scrolls up
    /// one step and keeps the first real item selected; on an unscrolled page the selection stops
    /// at 0. The redraw happens on the next fixed step.
    /// </summary>
    public void prevMenuPressed()
    {
        highlightRow = -1;

        if (computer.waitingForStartupCode() && !menuMode)
        {
            computer.startupCodePrevButtonPressed();
            return;
        }

        if (!refreshEnabled)
        {
            return;
        }

        selectedEntryId--;

        if (longTextOffset > 0)
        {
            if (selectedEntryId < 1)
            {
                // in this case we skip the start scroll and scroll the buffer
                scrollBufferUp();
                // Keeps the first real item selected instead of the reserved arrow slot.
                selectedEntryId = 1;
            }
        }
        else if (selectedEntryId < 0)
        {
            selectedEntryId = 0;
        }

        needsUpdate = true;
    }

    public int getSelectedEntryId()
    {
        return selectedEntryId;
    }

    /// <summary>
    /// Startup-code handling and the refresh check match prevMenuPressed. Stepping onto id
    /// numMenuItems while the down arrow is shown scrolls one step and steps back; otherwise the
    /// selection is clamped to the last item. With six items, ids 0 to 5, and selection 5, the step
    /// to 6 scrolls and returns to 5.
    /// </summary>
    public void nextMenuPressed()
    {
        highlightRow = -1;

        if (computer.waitingForStartupCode() && !menuMode)
        {
            computer.startupCodeNextButtonPressed();
            return;
        }

        if (!refreshEnabled)
        {
            return;
        }

        selectedEntryId++;

        int entryId = menuItemRows[selectedEntryId];

        if (endScrollEnabled)
        {
            if (highlightRow == numLines-1 || selectedEntryId == numMenuItems)
            {
                // Stepping back keeps the same id selected, and on the scrolled page the redraw
                // assigns that id to the next item.
                scrollBufferDown();
                selectedEntryId--;
            }
        }

        if (selectedEntryId > numMenuItems-1)
        {
            selectedEntryId = numMenuItems-1;
        }

        needsUpdate = true;
    }

    /// <summary>
    /// Nothing runs until a draw has recorded highlightRow, so a press right after prev or next
    /// waits for the redraw. The range check rules out -1, which the scroll arrows set.
    /// </summary>
    public void selectMenuPressed()
    {
        if (computer.waitingForStartupCode() && !menuMode)
        {
            computer.startupCodeSelectButtonPressed();
            return;
        }

        if (!refreshEnabled)
        {
            return;
        }

        if (highlightRow < 0)
        {
            return;
        }

        if (numMenuItems > 0 && selectedEntryId < numMenuItems && selectedEntryId > -1)
        {
            MenuItem mi = findMenuItem(selectedEntryId);

            // The callback often installs a new screen; the redraw request below covers callbacks
            // that change data only.
            mi.callback(mi.subject);

            ship.playSound("sysMenuSound", 1.0f);
        }

        needsUpdate = true;
    }

    /// <summary>
    /// Applies the same resets as installing a screen, without changing the screen or requesting a
    /// redraw.
    /// </summary>
    public void resetPage()
    {
        selectedEntryId = 0;
        drawItemCursor = 0;
        numMenuItems = 0;
        longTextOffset = 0;
    }

    public delegate void DrawScreenCallback();

    /// <summary>
    /// A new screen starts at entry 0, row 0 and the first page. The hover is reapplied at once,
    /// but the row map still holds the previous screen's rows until the redraw.
    /// </summary>
    public void setScreenDrawCallback(DrawScreenCallback drawCallback)
    {
        selectedEntryId = 0;
        drawItemCursor = 0;
        numMenuItems = 0;
        longTextOffset = 0;

        drawScreenCallback = drawCallback;
        needsUpdate = true;

        updateSelectedEntryFromMouse();
    }

    public delegate void MenuItemCallback(object subject);

    /// <summary>
    /// Repairs the part chosen in the repair menu and uses up the resource passed to
    /// displayRepairMenu.
    /// </summary>
    private void partRepaired(object subject)
    {
        Resource resource = currentResource;

        landShip.repairDamagedPart(partToRepair);

        landShip.discardResource(resource);

        currentResource = null;

        returnToMainMenu();
    }

    /// <summary>
    /// The subject is the part's index in landShip.getParts(), kept until partRepaired runs.
    /// </summary>
    private void repairPartPressed(object subject)
    {
        partToRepair = (int)subject;

        startProgress(100, "repairing", "progress:", "part fixed", partRepaired);
    }

    /// <summary>
    /// Faulty parts are listed as faulty, and other parts below 100 integrity show a percentage.
    /// Integrity 57 formats as "057", trimmed to "57%", while 0 trims to an empty string and shows
    /// only "%". The back item is drawn last, at the current row.
    /// </summary>
    private void drawRepairMenu()
    {
        drawLine(0, "repair menu");

        int offset = 1;

        drawText(offset, "select part to repair");
        offset++;

        int numParts = 0;

        List<ShipPart> parts = landShip.getParts();

        for (int i = 0; i < parts.Count; i++)
        {
            ShipPart part = parts[i];

            if (part.faulty)
            {
                drawMenuItem(offset, computer.translateString(renderBufferId, part.name)+" "+computer.translateString(renderBufferId, "faulty"), repairPartPressed, i);
                numParts++;
                offset++;
            }
            else if (part.integrity < 100)
            {
                drawMenuItem(offset, computer.translateString(renderBufferId, part.name)+" "+part.integrity.ToString("000").TrimStart(new Char[]{'0'}) + "%", repairPartPressed, i);
                numParts++;
                offset++;
            }
        }

        if (numParts == 0)
        {
            drawText(offset, "empty");
            offset++;
        }

        offset = Computer.secondaryMonitorVLines-1;
        drawMenuItem(offset, "back", returnToMainMenu);
    }

    /// <summary>
    /// Keeps the resource so useResourceDone can discard it once the bar finishes.
    /// </summary>
    public void displayTankRefill(Resource resource, int tankId)
    {
        currentResource = resource;

        startProgress(100, computer.translateString(renderBufferId, "refilling tank")+" "+tankId.ToString(), "progress:", "tank refilled", useResourceDone);
    }

    /// <summary>
    /// Consumes the resource that a refill or recharge used.
    /// </summary>
    private void useResourceDone(object subject)
    {
        landShip.discardResource(currentResource);

        currentResource = null;

        returnToMainMenu();
    }

    /// <summary>
    /// Same flow as the tank refill, with its own title and sound.
    /// </summary>
    public void displayBatteryRecharge(Resource resource)
    {
        currentResource = resource;

        startProgress(100, "recharging battery", "progress:", "battery recharged", useResourceDone);

        landShip.playSound("crystalBuzz", 0.5f, false, 0.0f);
    }

    /// <summary>
    /// Random.Range(0, 3) yields 0, 1 or 2 with equal chance, giving fuel, battery or a repair kit.
    /// The new item is added and announced, and then the encrypted item held in currentResource is
    /// discarded.
    /// </summary>
    public void itemDecrypted(object subject)
    {
        Resource itemResource;

        int r = UnityEngine.Random.Range(0, 3);

        if (r == 0)
        {
            itemResource = ResourcesCatalogue.newFuelResource();
        }
        else if (r == 1)
        {
            itemResource = ResourcesCatalogue.newBatteryResource();
        }
        else
        {
            itemResource = ResourcesCatalogue.newRepairKitResource();
        }

        ship.addResource(itemResource);


        setOkMessageScreen(computer.translateString(renderBufferId, "item decrypted")+":\n"+computer.translateString(renderBufferId, itemResource.name), returnToMainMenu);

        if (currentResource != null)
        {
            ship.discardResource(currentResource);
            currentResource = null;
        }
    }

    /// <summary>
    /// The subject is an index into ship.getResources(). A name other than "encrypted item" aborts
    /// with a message. On success the decrypter, the previous currentResource, is discarded at
    /// once, and the encrypted item is kept as currentResource for itemDecrypted.
    /// </summary>
    public void decryptPartPressed(object subject)
    {
        int resourceId = (int)subject;

        Resource itemToDecrypt = ship.getResources()[resourceId];

        Resource cachedResource = currentResource;

        currentResource = null;

        if (itemToDecrypt.name != "encrypted item")
        {
            setOkMessageScreen("item not encrypted, aborting decryption", returnToMainMenu);
            return;
        }
        else
        {
            landShip.discardResource(cachedResource);

            currentResource = itemToDecrypt;

            startProgress(100, "decrypting", "progress:", "item decrypted", itemDecrypted);
        }
    }

    /// <summary>
    /// Every resource except the decrypter is listed, and each subject is the index in the list
    /// read for this draw.
    /// </summary>
    private void drawDecryptMenu()
    {
        drawLine(0, "decrypt menu");

        int offset = 1;

        drawText(offset, "select encrypted item");
        offset++;

        List<Resource> resources = ship.getResources();

        for (int i = 0; i < resources.Count; i++)
        {
            Resource resource = resources[i];

            if (resource.name != "decrypter")
            {
                drawMenuItem(offset, resource.name, decryptPartPressed, i);
            }
        }

        offset = Computer.secondaryMonitorVLines-1;
        drawMenuItem(offset, "back", returnToMainMenu);
    }

    /// <summary>
    /// Stores the decrypter so decryptPartPressed can consume it.
    /// </summary>
    public void displayDecryptMenu(Resource resource)
    {
        currentResource = resource;

        setScreenDrawCallback(drawDecryptMenu);
    }

    /// <summary>
    /// Stores the repair resource so partRepaired can consume it.
    /// </summary>
    public void displayRepairMenu(Resource resource)
    {
        currentResource = resource;

        setScreenDrawCallback(drawRepairMenu);
    }

    /// <summary>
    /// Draws the hooked object's name, then lets the object draw its own items.
    /// </summary>
    private void drawJammerMenu()
    {
        MapObject mapObj = landShip.getJammedMapObject();

        computer.skipTranslation(renderBufferId);
        drawLine(0, mapObj.getDisplayName());

        int offset = 1;

        mapObj.drawJammerMenu(offset);
    }

    public void returnToJammerMenu(object obj)
    {
        currentResource = null;
        setScreenDrawCallback(drawJammerMenu);
    }

    /// <summary>
    /// The counter is shown and then grows by 1 to 9 on each redraw. With duration 100 it might run
    /// 0, 5, 12 ... 97, 103. From 103 the done text shows while it climbs 1 per redraw to 150, and
    /// at exactly 150 the done callback runs once. The counter then sits at 151 and nothing more
    /// happens.
    /// </summary>
    private void drawProgress()
    {
        drawLine(0, currentMessage[0]);

        int offset = 1;

        drawText(offset, currentMessage[1]);

        offset += 2;

        if (progressCounter < progressDuration)
        {
            computer.skipTranslation(renderBufferId);
            drawText(offset, progressCounter+"%");

            progressCounter += UnityEngine.Random.Range(1, 10);
        }
        else
        {
            if (progressCounter < progressDuration+50)
            {
                drawText(offset, currentMessage[2]);

                progressCounter++;
            }
            else if (progressCounter == progressDuration+50)
            {
                currentScreenDoneCallback(null);
                progressCounter++;
            }
        }

        // Keeps the screen redrawing every fixed step so the counter keeps moving.
        needsUpdate = true;
    }

    /// <summary>
    /// Salt is added to the ship's salt by weight, and everything else is added as an item; the
    /// object is then emptied and the jammer menu redrawn.
    /// </summary>
    private void transloadAllDone(object subject)
    {
        MapObject mapObj = landShip.getJammedMapObject();

        List<Resource> resources;

        resources = mapObj.getResources();

        for (int i = 0; i < resources.Count; i++)
        {
            Resource res = resources[i];

            if (res.name == "salt")
            {
                ship.addSalt(res.weight);
            }
            else
            {
                landShip.addResource(res);
            }
        }

        mapObj.clearAllResources();

        displayJammerMenu();
    }

    /// <summary>
    /// Salt counts toward the free-slot check, even though it does not take a slot when
    /// transferred. When there is not enough room, the discard screen is shown instead.
    /// </summary>
    public void transloadAllResourcesFrom(MapObject mapObj)
    {
        if (mapObj.getResources().Count <= landShip.numResourceSlotAvailable())
        {
            startProgress(100, "acquiring resources", "progress:", "resources acquired", transloadAllDone);

            landShip.playSound("transload1Sound", 1.0f);

            return;
        }

        setScreenDrawCallback(wantToDiscardResourceScreen);
    }

    /// <summary>
    /// Moves the resource from the hooked object into storage at the end of the progress screen.
    /// </summary>
    private void gettingResourceDone(object subject)
    {
        Resource resource = currentResource;

        landShip.addResource(resource);

        MapObject mapObj = landShip.getJammedMapObject();

        mapObj.removeResource(resource);

        currentResource = null;

        displayJammerMenu();
    }

    /// <summary>
    /// Salt goes to the ship's salt by weight instead of into storage.
    /// </summary>
    private void gettingSaltDone(object subject)
    {
        Resource resource = currentResource;

        ship.addSalt(resource.weight);

        MapObject mapObj = landShip.getJammedMapObject();

        mapObj.removeResource(resource);

        currentResource = null;

        displayJammerMenu();
    }

    /// <summary>
    /// Discards without confirmation; selectMenuPressed's redraw shows the shorter list.
    /// </summary>
    private void discardResourceSelected(object resource)
    {
        landShip.discardResource((Resource)resource);

        landShip.playSound("transload1Sound", 0.5f);
    }

    /// <summary>
    /// Discards the resource saved by confirmDiscardSelected and returns to storage.
    /// </summary>
    private void discardConfirmed(object resource)
    {
        landShip.discardResource(currentResource);

        landShip.playSound("transload1Sound", 0.5f);

        currentResource = null;

        accessStorageSelected(null);
    }

    private void cancelDiscard(object resource)
    {
        currentResource = null;
        accessStorageSelected(null);
    }

    /// <summary>
    /// The resource is kept in currentResource, since discardConfirmed ignores its subject.
    /// </summary>
    private void confirmDiscardSelected(object resource)
    {
        currentResource = (Resource)resource;
        setCustomMessageScreen(computer.translateString(renderBufferId, "confirm discard?"), computer.translateString(renderBufferId, "resource:")+" "+computer.translateString(renderBufferId, currentResource.name), computer.translateString(renderBufferId, "discard"), computer.translateString(renderBufferId, "cancel"), discardConfirmed, cancelDiscard);
    }

    /// <summary>
    /// Lists every discardable item with the current free slot count. Back returns to the jammer
    /// menu, where the acquire can be retried.
    /// </summary>
    private void wantToDiscardResourceScreen()
    {
        int freeSlots = landShip.numResourceSlotAvailable();

        if (freeSlots == 0)
        {
            drawLine(0, "storage full");
        }
        else
        {
            drawLine(0, computer.translateString(renderBufferId, "free slots")+": "+freeSlots);
        }

        int offset = 1;

        drawText(offset, "discard item?");
        offset++;

        List<Resource> resources = landShip.getResources();

        for (int i = 0; i < resources.Count; i++)
        {
            Resource res = resources[i];

            if (res.canBeDiscarded)
            {
                drawMenuItem(offset, res.name, discardResourceSelected, res);
                offset++;
            }
        }

        offset++;

        drawMenuItem(offset, "back", returnToJammerMenu);
    }

    /// <summary>
    /// Salt skips the slot check. Other resources need a free slot; otherwise the discard screen is
    /// shown.
    /// </summary>
    private void getResourcePressed(object obj)
    {
        Resource res = currentResource;

        if (res.name == "salt")
        {
            startProgress(100, "acquiring resources", "progress:", "resources acquired", gettingSaltDone);

            landShip.playSound("transload1Sound", 1.0f);

            return;
        }

        if (landShip.resourceSlotAvailable())
        {
            startProgress(100, "acquiring resources", "progress:", "resources acquired", gettingResourceDone);

            landShip.playSound("transload1Sound", 1.0f);

            return;
        }

        setScreenDrawCallback(wantToDiscardResourceScreen);
    }

    /// <summary>
    /// A map resource cannot be acquired here: it only shows a notice and a back item. The other
    /// resources get ok and cancel items.
    /// </summary>
    private void drawGetResourceMenu()
    {
        drawLine(0, "acquire resource");

        int offset = 1;
        Resource res = currentResource;

        drawText(offset, computer.translateString(renderBufferId, res.name)+":");
        offset++;

        int endLine;

        drawLongText(0, res.description, out endLine);

        offset = numLines-5;

        drawLine(offset, "");

        if (res.name == "map")
        {
            offset++;
            drawText(offset, "data auto-downloaded");
            offset++;
            drawMenuItem(offset, "back", returnToJammerMenu);

            return;
        }

        offset++;
        drawLongText(offset, "acquire resource?", out endLine);
        offset++;
        drawMenuItem(offset, "ok", getResourcePressed);
        offset++;
        drawMenuItem(offset, "cancel", returnToJammerMenu);
    }

    public void showGetResourceMenu(Resource resource)
    {
        currentResource = resource;

        setScreenDrawCallback(drawGetResourceMenu);
    }

    public void unhookJammerSelected(object subject)
    {
        landShip.unhookJammedTarget();

        currentResource = null;

        setScreenDrawCallback(drawMainMenu);
    }

    /// <summary>
    /// duration is the counter value at which the bar counts as full; the three strings are stored
    /// in currentMessage for drawProgress.
    /// </summary>
    public void startProgress(int duration, string title, string barHeader, string onDoneMsg, MenuItemCallback onEndCallback)
    {
        currentMessage = new string[]{title, barHeader, onDoneMsg};
        currentScreenDoneCallback = onEndCallback;

        progressCounter = 0;
        progressDuration = duration;

        setScreenDrawCallback(drawProgress);
    }

    /// <summary>
    /// Cancels a redraw requested earlier in the same step.
    /// </summary>
    public void skipRefresh()
    {
        needsUpdate = false;
    }

    private void gameStartSelected(object subject)
    {
        GameManager.getInstance().startGame();
    }

    /// <summary>
    /// Closes the pause menu, then ends the run through the zeppelin or the land ship depending on
    /// the mode.
    /// </summary>
    private void resetToGameMenuSelected(object subject)
    {
        GameManager.getInstance().showPauseMenu(false);

        if (zeppelinMode)
        {
            zeppelinShip.gameOver();
        }
        else
        {
            landShip.ejectButtonPressed();
        }
    }

    /// <summary>
    /// Writes the credits to the main buffer; the menu screen stays as it is.
    /// </summary>
    private void gameCreditsSelected(object subject)
    {
        computer.clearBuffer(Computer.mainBuffer);
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "credits");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "-----------------------------");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "Nauticrawl:");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "20,000 Atmospheres");
        computer.sendMessage(Computer.mainBuffer, "");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "V"+GameManager.version);

        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "A game by:");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "Sam Example");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "Published by:");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "Example Publishing");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "Petscii Art by: ");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "Alex Sample");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "Music score by: ");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "Jordan Placeholder");
    }

    private void gameExitSelected(object subject)
    {
        GameManager.getInstance().quitApplication();
    }

    private void returnToGameSelected(object subject)
    {
        GameManager.getInstance().showPauseMenu(false);
    }

    private void returnToStartMenu(object subject)
    {
        GameManager.getInstance().quitCurrentGame();
    }

    /// <summary>
    /// Tracking is disabled before each debug shortcut runs.
    /// </summary>
    private void debugCrystalSelected(object subject)
    {
        Tracker.disable();
        landShip.addResource(ResourcesCatalogue.newCrystalResource());
        GameManager.getInstance().showPauseMenu(false);
    }

    private void debugFinalRoomSelected(object subject)
    {
        Tracker.disable();
        GameManager.getInstance().debug_quickSwitchToEnding();
    }

    private void debugZeppelinSelected(object subject)
    {
        Tracker.disable();
        GameManager.getInstance().debug_quickSwitchToZeppelin();
    }

    /// <summary>
    /// Clears saved data and returns to the start menu.
    /// </summary>
    private void confirmedClearSaveFile(object subject)
    {
        GameManager.getInstance().clearGameData();
        backToStartMenu(null);
    }

    /// <summary>
    /// Cancel also returns to the start menu; the message body is empty.
    /// </summary>
    private void clearSaveDataSelected(object subject)
    {
        setCustomMessageScreen("Are you sure?", "", "confirm", "cancel", confirmedClearSaveFile, backToStartMenu);
    }

    private void backToPauseMenu(object subject)
    {
        setScreenDrawCallback(drawPauseMenu);
    }

    private void backToStartMenu(object subject)
    {
        currentResource = null;

        setScreenDrawCallback(drawStartMenu);
    }

    public void enableDebugMenu()
    {
        debugMenusEnabled = true;
    }

    /// <summary>
    /// Redraws the start menu so the debug section appears.
    /// </summary>
    private void enableDebugSelected(object subject)
    {
        debugMenusEnabled = true;
        setScreenDrawCallback(drawStartMenu);
    }

    private void debugVideoKeysSelected(object subject)
    {
        GameManager.getInstance().debug_videoKeysEnable();
    }

    /// <summary>
    /// A subject of 1 selects exclusive full screen, and any other value selects windowed mode.
    /// </summary>
    private void fullScreenSelected(object subject)
    {
        if ((int)subject ==  1)
        {
            UnityEngine.Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
        }
        else
        {
            UnityEngine.Screen.fullScreenMode = FullScreenMode.Windowed;
        }

        GameManager.gameSettings.fullScreen = !UnityEngine.Screen.fullScreen;

        refresh();
    }


    /// <summary>
    /// The subject is an index into the full Screen.resolutions array. The current full-screen
    /// state is kept, and the chosen size is stored in the settings.
    /// </summary>
    private void newScreenResolutionSelected(object subject)
    {
        int resIndex = (int)subject;

        UnityEngine.Resolution r = UnityEngine.Screen.resolutions[resIndex];

        UnityEngine.Screen.SetResolution(r.width, r.height, UnityEngine.Screen.fullScreen, r.refreshRate);
        GameManager.gameSettings.screenWidth = r.width;
        GameManager.gameSettings.screenHeight = r.height;

        GameManager.getInstance().compensateScreenRatio();

        refresh();
    }

    private void newQualitySettingSelected(object subject)
    {
        int qualityId = (int)subject;

        GameManager.getInstance().setQuality(qualityId);

        refresh();
    }

    /// <summary>
    /// Back returns to whichever menu opened this screen, judged by pause state. The current
    /// quality level is marked with "&lt;&lt;&lt;", and each subject is its index in
    /// QualitySettings.names.
    /// </summary>
    private void drawQualitySettings()
    {
        drawLine(0, "quality");

        if (GameManager.getInstance().isGamePaused())
        {
            drawMenuItem(0, "back", backToPauseMenu);
        }
        else
        {
            drawMenuItem(0, "back", backToStartMenu);
        }

        drawLine(0, "");

        for (int i = 0; i < QualitySettings.names.Length; i++)
        {
            string qLabel = computer.translateString(renderBufferId, QualitySettings.names[i]);

            if (GameManager.gameSettings.quality == i)
            {
                qLabel += " <<<";
            }

            drawMenuItem(0, qLabel, newQualitySettingSelected, i);
        }
    }

    /// <summary>
    /// Resolutions 600 pixels wide or less are not listed, but each subject is the index in the
    /// unfiltered array, so newScreenResolutionSelected finds the right entry. The current mode is
    /// marked only when width, height and refresh rate all match.
    /// </summary>
    private void drawScreenResSettings()
    {
        drawLine(0, "screen");

        int offset = 1;

        if (GameManager.getInstance().isGamePaused())
        {
            drawMenuItem(0, "back", backToPauseMenu);
        }
        else
        {
            drawMenuItem(0, "back", backToStartMenu);
        }

        

        if (UnityEngine.Screen.fullScreen)
        {
            drawMenuItem(offset, "switch to windowed", fullScreenSelected, 0);
        }
        else
        {
            drawMenuItem(offset, "switch to full screen", fullScreenSelected, 1);
        }

        offset++;

        drawLine(offset, "resolutions");

        offset++;

        UnityEngine.Resolution[] r = UnityEngine.Screen.resolutions;

        for (int i = 0; i < r.Length; i++)
        {
            UnityEngine.Resolution res = r[i];

            if (res.width > 600)
            {
                string rStr = res.width+"X"+res.height+" "+res.refreshRate+"Hz";

                if (res.width == UnityEngine.Screen.width && res.height == UnityEngine.Screen.height)
                {
                    if (res.refreshRate == UnityEngine.Screen.currentResolution.refreshRate)
                    {
                        rStr += " <<<";
                    }
                }

                computer.skipTranslation(renderBufferId);
                drawMenuItem(offset, rStr, newScreenResolutionSelected, i);
                offset++;
            }
        }
    }

    /// <summary>
    /// Clearing the main buffer removes the side text left by the start or pause menu.
    /// </summary>
    private void displayScreenResSettingSelected(object subject)
    {
        computer.clearBuffer(Computer.mainBuffer);

        setScreenDrawCallback(drawScreenResSettings);
    }

    private void displayQualitySettingSelected(object subject)
    {
        computer.clearBuffer(Computer.mainBuffer);

        setScreenDrawCallback(drawQualitySettings);
    }

    private void newBrightnessSelected(object subject)
    {
        int brightLevel = (int)subject;

        GameManager.getInstance().setBrightness(brightLevel);

        refresh();
    }

    /// <summary>
    /// Three fixed levels, 0 to 2, with the active one marked.
    /// </summary>
    private void drawScreenBrightSetttings()
    {
        drawLine(0, "brightness");

        if (GameManager.getInstance().isGamePaused())
        {
            drawMenuItem(0, "back", backToPauseMenu);
        }
        else
        {
            drawMenuItem(0, "back", backToStartMenu);
        }

        int offset = 1;

        string bLabel = "";

        bLabel = computer.translateString(renderBufferId, "low");

        if (GameManager.gameSettings.brightLevel == 0)
        {
            bLabel += " <<<";
        }

        drawMenuItem(offset, bLabel, newBrightnessSelected, 0);
        offset++;

        bLabel = computer.translateString(renderBufferId, "high");

        if (GameManager.gameSettings.brightLevel == 1)
        {
            bLabel += " <<<";
        }

        drawMenuItem(offset, bLabel, newBrightnessSelected, 1);
        offset++;

        bLabel = computer.translateString(renderBufferId, "strong");

        if (GameManager.gameSettings.brightLevel == 2)
        {
            bLabel += " <<<";
        }

        drawMenuItem(offset, bLabel, newBrightnessSelected, 2);
    }

    private void displayBrightnessSettingSelected(object subject)
    {
        computer.clearBuffer(Computer.mainBuffer);

        setScreenDrawCallback(drawScreenBrightSetttings);
    }

    /// <summary>
    /// A subject of 1 or -1 moves the volume by 0.1, clamped to 0..1; 0.95 plus 0.1 ends at 1.0.
    /// The result is stored in the settings.
    /// </summary>
    private void newSoundVolumeSelected(object subject)
    {
        float vol = (int)subject*0.1f;

        UnityEngine.AudioListener.volume += vol;

        if (UnityEngine.AudioListener.volume > 1.0f)
        {
            UnityEngine.AudioListener.volume = 1.0f;
        }
        else if (UnityEngine.AudioListener.volume < 0.0f)
        {
            UnityEngine.AudioListener.volume = 0.0f;
        }

        GameManager.gameSettings.audioVolume = UnityEngine.AudioListener.volume;

        refresh();
    }

    private void displayVolumeSettingSelected(object subject)
    {
        computer.clearBuffer(Computer.mainBuffer);

        setScreenDrawCallback(drawVolumeSetting);
    }

    /// <summary>
    /// The bar is "@" followed by RoundToInt(23*volume) characters: full volume gives 23 and 0.4
    /// gives 9.
    /// </summary>
    private void drawVolumeSetting()
    {
        drawLine(0, "volume");

        if (GameManager.getInstance().isGamePaused())
        {
            drawMenuItem(0, "back", backToPauseMenu);
        }
        else
        {
            drawMenuItem(0, "back", backToStartMenu);
        }

        int numChars = Mathf.RoundToInt(23*UnityEngine.AudioListener.volume);
        string barLabel = "@";

        for (int i = 0; i < numChars; i++)
        {
            barLabel += ")";
        }

        drawMenuItem(0, "+", newSoundVolumeSelected, 1);
        drawMenuItem(0, "-", newSoundVolumeSelected, -1);

        drawText(0, barLabel);
    }

    private void firstPlaySelected(object subject)
    {
        computer.showFirstAccessText();
    }

    /// <summary>
    /// Flips the setting and redraws so the label shows the new state.
    /// </summary>
    private void debugQuickStartSelected(object subject)
    {
        GameManager.gameSettings.debugQuickStart = !GameManager.gameSettings.debugQuickStart;

        refresh();
    }

    /// <summary>
    /// Selecting the locked entry has no effect.
    /// </summary>
    private void accessLockedSelected(object subject){}

    /// <summary>
    /// Records the ids of the first four items by reading numMenuItems just before each is drawn.
    /// After drawing, it shows side text on the main buffer for the selected one: start text, the
    /// clear-save explanation, credits or the quit prompt; other entries clear it. Every selection
    /// change redraws, so the side text follows the cursor.
    /// </summary>
    private void drawStartMenuDesktop()
    {
        drawLine(0, "operations");

        int offset = 1;

        GameData gameData = GameManager.gameData;


        int gameStartEntryId = 0;
        int cancelGameDataEntryId = 0;
        int creditEntryId = 0;
        int exitEntryId = -1;

        gameStartEntryId = numMenuItems;

        if (gameData.wasGameEnded)
        {
            drawMenuItem(offset, "entry is locked", accessLockedSelected);
        }
        else if (gameData.startingNewRun)
        {
            drawMenuItem(offset, "launch new Nauticrawl", gameStartSelected);
        }
        else
        {
            drawMenuItem(offset, "load previous game", gameStartSelected);
        }

        cancelGameDataEntryId = numMenuItems;

        offset++;
        drawMenuItem(offset, "clear save file", clearSaveDataSelected);

        creditEntryId = numMenuItems;

        offset++;
        drawMenuItem(offset, "credits", gameCreditsSelected);

        exitEntryId = numMenuItems;

        offset++;
        drawMenuItem(offset, "quit", gameExitSelected);


        offset += 2;
        drawLine(offset, "config");
        offset++;
        drawMenuItem(offset, "screen resolution", displayScreenResSettingSelected);
        offset++;
        drawMenuItem(offset, "quality", displayQualitySettingSelected);
        offset++;
        drawMenuItem(offset, "brightness", displayBrightnessSettingSelected);
        offset++;
        drawMenuItem(offset, "volume", displayVolumeSettingSelected);

        offset++;
        computer.skipTranslation(renderBufferId);
        drawMenuItem(offset, computer.translateString(renderBufferId, "language")+" ^", displayLangSettingSelected);

        // Offered only when showEnableDebug is set and debug menus are still off.
        if (!debugMenusEnabled && showEnableDebug)
        {
            offset++;
            drawMenuItem(offset, "enable debug", enableDebugSelected);
        }

        if (debugMenusEnabled)
        {
            offset += 2;
            drawLine(offset, "debug");

            if (!GameManager.gameSettings.debugQuickStart)
            {
                drawMenuItem(offset, "quick start: OFF", debugQuickStartSelected);
            }
            else
            {
                drawMenuItem(offset, "quick start: ON", debugQuickStartSelected);
            }

            offset++;
            drawMenuItem(offset, "start in zeppelin", debugZeppelinSelected);

            offset++;
            drawMenuItem(offset, "final room", debugFinalRoomSelected);

            offset++;
            drawMenuItem(offset, "enable video keys", debugVideoKeysSelected);
        }

        if (selectedEntryId == gameStartEntryId)
        {
            computer.showStartMenuText();
        }
        else if (selectedEntryId == cancelGameDataEntryId)
        {
            computer.clearBuffer(Computer.mainBuffer);
            computer.sendMessage(Computer.mainBuffer, "clear save?");
            computer.skipTranslation(Computer.mainBuffer);
            computer.sendMessage(Computer.mainBuffer, "-----------------------------");

            // The save counts as brand new only on a fresh run with no game overs.
            if (gameData.startingNewRun && gameData.numGameOvers == 0)
            {
                computer.sendMessage(Computer.mainBuffer, "Your save file is brand new.");
            }
            else
            {
                computer.sendMessage(Computer.mainBuffer, "Clearing your save file means restarting the whole narrative experience from scratch.");
            }
        }
        else if (selectedEntryId == creditEntryId)
        {
            gameCreditsSelected(null);
        }
        else if (selectedEntryId == exitEntryId)
        {
            computer.clearBuffer(Computer.mainBuffer);
            computer.sendMessage(Computer.mainBuffer, "quit?");
            computer.skipTranslation(Computer.mainBuffer);
            computer.sendMessage(Computer.mainBuffer, "-----------------------------");
            computer.sendMessage(Computer.mainBuffer, "Ready to shut down all systems");
        }
        else
        {
            computer.clearBuffer(Computer.mainBuffer);
            computer.bufferUpdateComplete(Computer.mainBuffer);
        }
    }

    private void iosConfirmStartGateOpen()
    {
        computer.clearBuffer(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "command issued");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "-----------------------------");
        computer.sendMessage(Computer.mainBuffer, "gate is open");
    }

    private void iosWrongStartSequence()
    {
        computer.clearBuffer(Computer.mainBuffer);
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "-----------------------------");
        computer.sendMessage(Computer.mainBuffer, "command issued");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "-----------------------------");
        computer.sendMessage(Computer.mainBuffer, "entry is locked");
    }

    /// <summary>
    /// Action 0 shows the start text. Action 1 plays a sound the first time and arms the sequence,
    /// then schedules the gate message. Action 2 before arming schedules the wrong-sequence text
    /// and beeps; after arming it starts the game.
    /// </summary>
    private void iosFirstStartMenuSequence(object subject)
    {
        int actionId = (int)subject;

        if (actionId == 0)
        {
            computer.showStartMenuText();
        }
        else if (actionId == 1)
        {
            if (iosStartOperation == 0)
            {
                landShip.playSound("guardianDownSound", 0.5f);
                iosStartOperation = 1;
            }

            GameManager.getInstance().addTimedCallback(1, iosConfirmStartGateOpen);
        }
        else if (actionId == 2)
        {
            if (iosStartOperation == 0)
            {
                GameManager.getInstance().addTimedCallback(1, iosWrongStartSequence);

                landShip.playSound("beepSound", 1.0f, false, 0.3f);
            }
            else
            {
                gameStartSelected(null);
            }
        }
    }

    /// <summary>
    /// Ids follow draw order: alert 0, start 1, and clear save 2 only when this is not the first
    /// access. The side text on the main buffer follows the selected entry, as in the desktop menu.
    /// </summary>
    private void iosDrawStartMenu()
    {
        drawLine(0, "operations");

        GameData gameData = GameManager.gameData;


        int firstActionId = 0;
        int cancelGameDataEntryId = -1;
        int creditEntryId = -1;

        firstActionId = 0;
        drawMenuItem(0, "alert", iosFirstStartMenuSequence, 0);

        if (gameData.wasGameEnded)
        {
            drawMenuItem(0, "entry is locked", accessLockedSelected);
        }
        else if (gameData.startingNewRun)
        {
            drawMenuItem(0, "launch new Nauticrawl", gameStartSelected);
        }
        else
        {
            drawMenuItem(0, "load previous game", gameStartSelected);
        }

        if ( ! GameManager.gameSettings.firstAccess )
        {
            cancelGameDataEntryId = numMenuItems;
            drawMenuItem(0, "clear save file", clearSaveDataSelected);

        }

        drawMenuItem(0, computer.translateString(renderBufferId, "language"), displayLangSettingSelected);


        creditEntryId = numMenuItems;
        drawMenuItem(0, "credits", gameCreditsSelected);

        drawMenuItem(0, "debugJumpToEnd", debugFinalRoomSelected);


        if (selectedEntryId == firstActionId)
        {
            ship.playSound("computerProcessingShort", 0.1f);

            computer.showStartMenuText();
        }
        else if (selectedEntryId == cancelGameDataEntryId)
        {
            ship.playSound("computerProcessingShort", 0.1f);

            computer.clearBuffer(Computer.mainBuffer);
            computer.sendMessage(Computer.mainBuffer, "clear save?");
            computer.skipTranslation(Computer.mainBuffer);
            computer.sendMessage(Computer.mainBuffer, "-----------------------------");

            if (gameData.startingNewRun && gameData.numGameOvers == 0)
            {
                computer.sendMessage(Computer.mainBuffer, "Your save file is brand new.");
            }
            else
            {
                computer.sendMessage(Computer.mainBuffer, "Clearing your save file means restarting the whole narrative experience from scratch.");
            }
        }
        else if (selectedEntryId == creditEntryId)
        {
            ship.playSound("computerProcessingShort", 0.1f);
            gameCreditsSelected(null);
        }
        else
        {
            computer.clearBuffer(Computer.mainBuffer);
            computer.bufferUpdateComplete(Computer.mainBuffer);
        }
    }

    /// <summary>
    /// The start menu always uses the desktop layout.
    /// </summary>
    public void drawStartMenu()
    {
        drawStartMenuDesktop();
    }

    public void jumpToZeppelinSelected(object subject)
    {
        GameManager.getInstance().debug_quickStartZeppelinGame();
    }


    /// <summary>
    /// Lists each bound action with its key on the main buffer, then the fixed mouse wheel line.
    /// </summary>
    private void listBindingsSelected(object subject)
    {
        computer.clearBuffer(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "external controls:");

        GameManager gM = GameManager.getInstance();

        foreach (string label in gM.getBindedKeys().Keys)
        {
            string bindingLine = label;

            bindingLine += ": "+(gM.getBindedKeyForAction(label));

            computer.skipTranslation(Computer.mainBuffer);
            computer.sendMessage(Computer.mainBuffer, bindingLine);
        }

        computer.skipTranslation(Computer.mainBuffer);
        computer.sendMessage(Computer.mainBuffer, "mouseWheel: zoom");
    }

    private void unlockEjectPressed(object subject)
    {
        landShip.forceUnlockEject();

        returnToGameSelected(null);
    }

    private void debugZeppGetMapSelected(object subject)
    {
        returnToGameSelected(null);
        zeppelinShip.debugZeppGetMapSelected();
    }

    private void debugZeppLandSelected(object subject)
    {
        returnToGameSelected(null);
        zeppelinShip.debugLandOnTargetIsland();
    }

    /// <summary>
    /// On land the ids are continue 0, save 1, unlock eject 2 and keyboard 3, and the fixed 2
    /// matches that draw order. In zeppelin mode both stay -100, so no side text is shown. Debug
    /// items are appended after the config section.
    /// </summary>
    public void drawPauseMenu()
    {
        drawLine(0, "system frozen");

        int offset = 1;

        offset++;
        drawMenuItem(offset, "continue game", returnToGameSelected);

        offset++;
        drawMenuItem(offset, "save and return to menu", returnToStartMenu);

        int unlockEjectEntryId = -100;

        if (!zeppelinMode)
        {
            drawMenuItem(0, "unlock eject", unlockEjectPressed);
            unlockEjectEntryId = 2;
        }

        int keyboardEntryId = -100;

        if (!zeppelinMode)
        {
            offset++;
            drawMenuItem(offset, "keyboard", listBindingsSelected);
            keyboardEntryId = unlockEjectEntryId+1;
        }

        offset += 2;
        drawLine(offset, "config");
        offset++;
        drawMenuItem(offset, "screen resolution", displayScreenResSettingSelected);
        offset++;
        drawMenuItem(offset, "quality", displayQualitySettingSelected);
        offset++;
        drawMenuItem(offset, "brightness", displayBrightnessSettingSelected);
        offset++;
        drawMenuItem(offset, "volume", displayVolumeSettingSelected);

        if (selectedEntryId == unlockEjectEntryId)
        {
            computer.clearBuffer(Computer.mainBuffer);
            computer.sendMessage(Computer.mainBuffer, "Feeling stuck? That’s ok, ejecting is part of the process.");
        }
        else if (selectedEntryId == keyboardEntryId)
        {
            listBindingsSelected(null);
        }
        else
        {
            computer.clearBuffer(Computer.mainBuffer);
            computer.bufferUpdateComplete(Computer.mainBuffer);
        }

        if (debugMenusEnabled)
        {
            if (!zeppelinMode)
            {
                offset += 2;
                drawLine(offset, "debug");
                offset++;
                drawMenuItem(offset, "get crystal", debugCrystalSelected);
                offset++;
                drawMenuItem(offset, "jump to zeppelin", debugZeppelinSelected);
            }
            else
            {
                drawLine(offset, "debug");
                drawMenuItem(0, "obtain map", debugZeppGetMapSelected);
                drawMenuItem(0, "land on target island", debugZeppLandSelected);
            }
        }
    }

    private void displayLangSettingSelected(object subject)
    {
        setScreenDrawCallback(drawLangSetting);
    }

    /// <summary>
    /// Saves the settings right away, so the language choice persists.
    /// </summary>
    private void langSelected(object subject)
    {
        int langId = (int)subject;

        computer.setLangId(langId);
        
        GameDataSerializer.saveSettings(GameManager.gameSettings);

        refresh();
    }

    /// <summary>
    /// The active language is marked with " &lt;", and each subject is its index in the label list.
    /// </summary>
    private void drawLangSetting()
    {
        drawLine(0, "^");

        if (GameManager.getInstance().isGamePaused())
        {
            drawMenuItem(0, "back", backToPauseMenu);
        }
        else
        {
            drawMenuItem(0, "back", backToStartMenu);
        }

        drawLine(0, "");

        int currLang = computer.getCurrentLangId();

        List<string> langLabels = computer.getLangLabels();

        for (int i = 0; i < langLabels.Count; i++)
        {
            computer.skipTranslation(renderBufferId);
            string indexLabel = "";
            
            if (i == currLang)
            {
                indexLabel = " <";
            }

            drawMenuItem(0, langLabels[i]+indexLabel, langSelected, i);
        }
    }

    private void debugDepleatBattery(object arg)
    {
        ElectricalGroup.getInstance().depleatBattery();
    }

    /// <summary>
    /// menuMode is set before computerSwitched so the component enables even with the computer off.
    /// computerSwitched installs the main menu, which is replaced right away by the start menu.
    /// </summary>
    public void displayStartMenu()
    {
        renderBufferId = Computer.landMenuBuffer;
        menuMode = true;
        computerSwitched();
        currentResource = null;

        setScreenDrawCallback(drawStartMenu);
    }

    public void disableMenuMode()
    {
        menuMode = false;
    }

    /// <summary>
    /// Pausing saves the current buffer and screen, shows the pause menu on the land buffer and
    /// forces refresh on. Unpausing restores them, but setScreenDrawCallback resets the selection
    /// and page. showBuffer draws at once instead of waiting for the next fixed step.
    /// </summary>
    public void displayPauseMenu(bool state)
    {
        if (state)
        {
            nonPausedBufferId = renderBufferId;
            renderBufferId = Computer.landMenuBuffer;

            nonPausedCallback = drawScreenCallback;
            setScreenDrawCallback(drawPauseMenu);

            setRefreshEnabled(true);
        }
        else
        {
            renderBufferId = nonPausedBufferId;

            setScreenDrawCallback(nonPausedCallback);
            nonPausedCallback = null;
        }

        menuMode = state;
        refresh();
        showBuffer();
    }

    /// <summary>
    /// cY is h/2 minus half the message count, so h 20 with one string gives 10. It is passed as
    /// the position, which the helpers do not use; the rule, text and rule start at the current
    /// row.
    /// </summary>
    private void drawImportantMessage()
    {
        int w = 0;
        int h = 0;

        computer.getBufferRenderSize(renderBufferId, ref w, ref h);

        int cY = h/2 - currentMessage.Length/2;

        computer.skipTranslation(renderBufferId);
        drawLine(cY-1, "");

        drawText(cY, computer.translateString(renderBufferId, currentMessage[0]));

        computer.skipTranslation(renderBufferId);
        drawLine(cY+1, "");
    }

    /// <summary>
    /// Draws immediately instead of on the next fixed step.
    /// </summary>
    public void displayImportantMessage(string msg)
    {
        currentMessage = new string[]{msg};
        setScreenDrawCallback(drawImportantMessage);
        showBuffer();
    }

    public void displayCrystalMountingProgress(MenuItemCallback callback)
    {
        startProgress(100, "loading crystal", "progress:", "completed", callback);
    }

    public void clearRadioMessage()
    {
        radioMessage = new string[]{};
    }

    /// <summary>
    /// Tells the story script the message was received, clears both copies of the message and the
    /// alert state, then returns to the main menu.
    /// </summary>
    public void dismissRadioMessage(object subject=null)
    {
        StoryScript.getInstance().pendingRadioMessageReceived();

        radioMessage = new string[]{};
        landShip.clearRadioMessage();
        alertText = "";
        showingAlertScreen = false;
        showAlertScreenDismissButton = false;
        displayMainMenu();
    }

    private void showRadioMessage(object subject)
    {
        setCustomMessageScreen(radioMessage[0], radioMessage[1], "dismiss", "", dismissRadioMessage);
    }

    public bool isShowingRadioMessage()
    {
        if (radioMessage.Length != 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The message is stored before the bar starts, because showRadioMessage reads it when the
    /// progress ends.
    /// </summary>
    public void displayRadioMessage(string message, bool isTrail, bool showProgressBar=true)
    {
        if (isTrail)
        {
            radioMessage = new string[]{"trail broadcast", message};
        }
        else
        {
            radioMessage = new string[]{"security broadcast", message};
        }

        if (showProgressBar)
        {
            startProgress(100, "receiving broadcast", "progress:", "completed", showRadioMessage);
        }
        else
        {
            showRadioMessage(null);
        }
    }

    private void broadcastSignalPressed(object subject)
    {
        if (currentMessage[0].Split('.').Length < 5)
        {
            setOkMessageScreen("code too short", backToMainZeppMenuPressed);
            zeppelinShip.resetMatrixButtons();
            landShip.playSound("beepSound", 1.0f, false, 0.3f);
            
            return;
        }

        zeppelinShip.setIsEmittingBroadcast();

        EmitBroadcastTask broadcastTask = new EmitBroadcastTask();

        broadcastTask.buttons = zeppelinShip.getMatrixButtons();
        broadcastTask.zeppShip = zeppelinShip;
        broadcastTask.ship = Ship.getInstance();
        broadcastTask.code = currentMessage[0];

        GameManager.getInstance().addTask(broadcastTask);

        currentMessage = new string[]{};

        refresh();
    }

    /// <summary>
    /// Drops the pending code and returns to the zeppelin menu with the matrix reset.
    /// </summary>
    private void broadcastSignalCancelPressed(object subject)
    {
        currentMessage = new string[]{};

        displayZeppelinMenu();

        zeppelinShip.resetMatrixButtons();

        landShip.playSound("beepSound", 1.0f, false, 0.3f);
    }

    /// <summary>
    /// One stored string means a code is waiting for confirmation; anything else means the
    /// broadcast was sent and only the status is shown.
    /// </summary>
    private void drawMatrixCode()
    {
        if (currentMessage.Length == 1)
        {
            drawLine(0, "broadcast");

            int offset = 2;

            drawText(offset, "signal");
            offset++;

            computer.skipTranslation(renderBufferId);
            drawText(offset, currentMessage[0]);

            offset += 2;

            drawMenuItem(offset, "ok", broadcastSignalPressed);
            offset++;
            drawMenuItem(offset, computer.translateString(Computer.zeppMenuBuffer, "cancel"), broadcastSignalCancelPressed);
        }
        else
        {
            drawLine(8, "");

            drawText(9, "broadcasting...");
            drawLine(10, "");
        }
    }

    /// <summary>
    /// Stores the code and draws immediately.
    /// </summary>
    public void displayMatrixCode(string code)
    {
        currentMessage = new string[]{code};

        setScreenDrawCallback(drawMatrixCode);
        showBuffer();
    }
}
