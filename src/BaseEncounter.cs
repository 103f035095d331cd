/*
 * Runs one radar contact: updatePos drifts it around the player, while a menu tree read from the
 * game text JSON drives a conversation shown through sysMenu and computer. jumpToMenu walks a
 * dotted path into that tree, prints its "log" text, turns plain child keys into menu entries,
 * follows "@" condition keys and "pointer" redirects, then runs the "exec" lines; execCommand maps
 * each command string onto a public method of the concrete class by reflection. A buy/sell mode
 * replaces the tree view with trade lists priced from two dictionaries keyed by resource name, and
 * currentResource carries the chosen item from the confirm screen to the commit callback.
 * shipModelName must name a scene object before init or disable runs, since GameObject.Find
 * returns null otherwise and .transform then throws.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseEncounter{
    /// <summary>
    /// entityType starts at entityUnknown (0) and only takes secretType's value when
    /// revealEntityType is called.
    /// </summary>
    public static int entityUnknown = 0;
    public static int entityFriend = 1;
    public static int entityEnemy = 2;

    public  string signalId = "";

    public  int  descriptionId;
    public  Vector3 radarPos;
    public  float discoverDist = 0.4f;
    public  SystemMenu sysMenu;

    protected int   entityType;
    protected bool connected;
    protected string name = "";
    protected string nauticlass = "";
    protected int secretType;
    /// <summary>
    /// Starts far out so the contact counts as distant until the first updatePos computes a real
    /// planar distance.
    /// </summary>
    protected float distToPlayer = 999999;
    protected float speed = 0.1f;
    protected float connectDist = 0.2f;
    protected float minDist = 0.1f;
    protected ZeppelinShip zeppelinShip;
    protected bool doneInteracting;
    protected string currentMenuPath;
    protected bool waintingLog;
    protected List<Resource> resources = new List<Resource>();
    protected List<Resource> buyingResources = new List<Resource>();
    /// <summary>
    /// Prices are named from the encounter's side: buyingPrices is what it pays the player for
    /// items matching buyingResources, sellingPrices is what it charges for items in resources.
    /// </summary>
    protected Dictionary<string,int> buyingPrices = new Dictionary<string,int>();
    protected Dictionary<string, int> sellingPrices = new Dictionary<string, int>();
    /// <summary>
    /// Selects which drawMenu branch runs, compared against treeMenu, buyMenu, sellMenu and
    /// customMenu.
    /// </summary>
    protected int currentMenu;
    protected List<string> menuEntries = new List<string>();
    protected string petsciiFlag;
    protected string shipModelName = "";
 
    protected string rootMenu = "";

    private Computer computer;
    private Vector3 deltaVec;
    private Vector3 targetPos;
    private int dirChangeTimer;
    private JSONNode menuTree;
    /// <summary>
    /// Item picked on a buy or sell screen, held until the matching commit callback uses it and
    /// sets it back to null.
    /// </summary>
    private Resource currentResource;

    public static int treeMenu = 0;
    public static int buyMenu = 1;
    public static int sellMenu = 2;
    public static int customMenu = 3;

    public BaseEncounter(){
        sysMenu = SystemMenu.getInstance();
        computer = Computer.getInstance();
        zeppelinShip = ZeppelinShip.getInstance();
        menuTree = StoryScript.getInstance().getGameTextTree();
    }

    /// <summary>
    /// A subclass that leaves rootMenu empty starts at its class name plus ".menu1", so a class Foo
    /// starts at Foo.menu1 in the text tree.
    /// </summary>
    public virtual void init(){
        if (rootMenu == "")
            rootMenu = this.GetType().Name + ".menu1";

        currentMenuPath = rootMenu;
        
        Transform modelTransform = GameObject.Find(shipModelName).transform;
        Renderer renderer = modelTransform.GetComponent<Renderer>();

        renderer.enabled = true;
    }

    public void disable(){
        Transform modelTransform = GameObject.Find(shipModelName).transform;
        Renderer renderer = modelTransform.GetComponent<Renderer>();
        renderer.enabled = false;
    }

    public string getPetsciiFlat(){
        return petsciiFlag;
    }

    public bool isDoneInteracting(){
        return doneInteracting;
    }

    public string getName(){
        return name;
    }

    public string getNauticlass(){
        return nauticlass;
    }

    public bool isConnected(){
        return connected;
    }

    public float getDistToPlayer(){
        return distToPlayer;
    }

    public float getConnectDist(){
        return connectDist;
    }

    public int getEntityType(){
        return entityType;
    }

    public virtual void updatePos(Vector3 playerPos){
        
        // When the countdown runs out, a new wander target is drawn inside a square centred on the
        // player whose half-width is the current planar distance, so the contact roams at about
        // its present range; the countdown restarts at 0 to 49 calls because the int Random.Range
        // excludes its upper bound.
        if (dirChangeTimer <= 0)
        {
            Vector3 distVecFull = radarPos - playerPos;
            distVecFull.z = 0;
            float maxDist = distVecFull.magnitude;
            targetPos = new Vector3(playerPos.x + UnityEngine.Random.Range(-maxDist, maxDist), playerPos.y + UnityEngine.Random.Range(-maxDist, maxDist), playerPos.z);
            dirChangeTimer = UnityEngine.Random.Range(0, 50);
        }

        // After interaction ends the speed drops to a tenth of the default and is never raised
        // again here.
        if (doneInteracting)
            speed = 0.01f;

        Vector3 vec = (targetPos - radarPos).normalized * speed;
        vec.z = 0;

        // This eased step only predicts the next position for distToPlayer; the actual movement
        // below uses deltaVec.
        Vector3 interVec = Vector3.Lerp(deltaVec, vec, 0.01f);
        interVec.z = 0;
        Vector3 newRadarPos = radarPos + interVec;
        Vector3 distVec = newRadarPos - playerPos;
        distVec.z = 0;
        distToPlayer = distVec.magnitude;

        // Reversing the desired velocity makes the contact steer away: always after interaction,
        // otherwise only when it would come nearer than minDist.
        if (doneInteracting){
            //send away from target
            vec = -vec;
        }
        else{
            //check if is to close to the player
            if (distToPlayer < minDist){
                //send away from target
                vec = -vec;
            }
        }

        // deltaVec works as a velocity that moves 1% of the way toward vec per call and then loses
        // 1% below, so with speed 0.1 from rest the first step is 0.001 units and the stored
        // velocity drops to 0.00099.
        deltaVec = Vector3.Lerp(deltaVec, vec, 0.01f);

        newRadarPos = radarPos + deltaVec;
        // Recomputing deltaVec from the applied offset leaves its x and y unchanged but forces z
        // to 0.
        deltaVec = newRadarPos - radarPos;
        deltaVec.z = 0;

        radarPos = newRadarPos;
        deltaVec *= 0.99f;

        dirChangeTimer--;
    }

    public void revealEntityType(){
        entityType = secretType;
    }

    private void menuTransitionDone(){
        sysMenu.setRefreshEnabled(true);
        sysMenu.refresh();
    }

    private void computerLogDone(){
        waintingLog = false;
        sysMenu.refresh();
    }

    private object execCommand(string command){
        // Escaped and real newline sequences are stripped first, because commands come straight
        // from JSON text lines.
        command = command.Replace("\\r\\n", "").Replace("\\n", "").Replace("\n", "");
        
        try{
            string cmd = command;
            string valParams = "";
            // The method name and its arguments are split by exactly ": "; with more than one such
            // separator there is no two-part split and the whole string is looked up as a method
            // name.
            string[] commandParts = command.Split(new string[] { ": " }, StringSplitOptions.None);
            if (commandParts.Length == 2){
                cmd = commandParts[0];
                valParams = commandParts[1];
            }

            // GetMethod(string) only finds public methods, so the text tree can call only public
            // members of this class or its subclass; an unknown name leaves methodInfo null and
            // Invoke throws into the catch.
            var methodInfo = this.GetType().GetMethod(cmd);
            if (valParams != ""){
                // Arguments are split on "|" and each takes the first type that parses, in the
                // order bool, int, float, string: "foo: 3|true|0.5|abc" invokes foo with int 3,
                // bool true, float 0.5 and string "abc".
                string[] paramStrings = valParams.Split(new char[] { '|' });
                object[] paramsArr = new object[paramStrings.Length];
                for (int i = 0; i < paramStrings.Length; i++){
                    string value = paramStrings[i];
                    bool boolValue = false;
                    int intValue = 0;
                    float floatValue = 0;

                    if (bool.TryParse(value, out boolValue))
                        paramsArr[i] = boolValue;
                    else if (int.TryParse(value, out intValue))
                        paramsArr[i] = intValue;
                    else if (float.TryParse(value, out floatValue))
                        paramsArr[i] = floatValue;
                    else
                        paramsArr[i] = value;
                }

                return methodInfo.Invoke(this, paramsArr);
            }

            return methodInfo.Invoke(this, null);
        }
        catch{
            // Any failure, including wrong argument counts or types, is logged and yields null.
            Debug.Log("BaseEncounter failed to exec command: " + currentMenuPath + ". exec \"" + command + "\"");
        }

        return null;
    }

    private string replaceInteractiveValues(string log){
        string replacedLog = log;
        // Each "@" starts a token whose command name ends at the first space, dot, comma or colon,
        // so "cargo: @foo, done" calls foo() and replaces "@foo" with its result; the method must
        // return a string, and a null result deletes the token because string.Replace with null
        // removes the match.
        string[] atParts = log.Split(new char[] { '@' });
        for (int i = 1; i < atParts.Length; i++){
            string[] spaceParts = atParts[i].Split(new char[] { ' ' });//command or start of command
            string[] dotParts = spaceParts[0].Split(new char[] { '.' }); //command
            string[] commaParts = dotParts[0].Split(new char[] { ',' }); //command
            string[] colonParts = commaParts[0].Split(new char[] { ':' }); //command

            string command = colonParts[0];
            string execResult = (string)execCommand(command);
            replacedLog = replacedLog.Replace("@" + command, execResult);
        }
        return replacedLog;
    }

    public void jumpToMenu(string fullPath, bool skipLog = false){
        sysMenu.resetPage();
        menuEntries.Clear();
        currentMenuPath = fullPath;
        // The path is mirrored into GameManager.gameData so the conversation position is kept with
        // the zeppelin data.
        GameManager.gameData.zeppelinData.encounterCurrentMenu = fullPath;

        JSONNode node;
        try{
            // Each dot-separated segment indexes one level down from the tree root, e.g.
            // "Foo.menu1.ask" reads menuTree["Foo"]["menu1"]["ask"].
            string[] nodes = fullPath.Split(new char[] { '.' });
            node = menuTree;
            for (int i = 0; i < nodes.Length; i++){
                node = node[nodes[i]];
            }
        }
        catch{
            Debug.Log("BaseEncounter: error while trying jumpToMenu at " + fullPath);
            return;
        }

        string menuTitle = "- " + name + ": ";
        // The title is padded with dashes to the main buffer width minus 3: with width 40 and name
        // "Ark", "- Ark: " is 7 characters and gets 30 dashes.
        int menuTitleCharsLeft = computer.getBufferRenderWidth(Computer.mainBuffer) - menuTitle.Length - 3;
        for (int i = 0; i < menuTitleCharsLeft; i++){
            menuTitle += "-";
        }

        List<string> execs = new List<string>();
        string key = "";
        try{
            // Children are handled in JSON order, so a condition or pointer key only sees the log
            // and entries that come before it.
            var enu = node.GetEnumerator();
            for (int i = 0; i < node.Count; i++){
                enu.MoveNext();

                key = enu.Current.Key;
                // Quotes are stripped from the node's JSON text and escaped line breaks become
                // real ones.
                string value = enu.Current.Value.ToString().Replace("\"", "").Replace("\\r\\n", "\n").Replace("\\n", "\n");
                if (key == "log"){
                    if (skipLog){
                        waintingLog = false;
                        sysMenu.refresh();
                    }
                    else{
                        // While the log prints, waintingLog blocks drawMenu and refresh is
                        // disabled; the scroll task's callback turns refresh back on, and
                        // computerLogDone clears the flag when the computer reports the log
                        // finished.
                        waintingLog = true;
                        sysMenu.setRefreshEnabled(false);

                        ScrollScreenTask scrollTask = new ScrollScreenTask();
                        scrollTask.bufferId = Computer.zeppMenuBuffer;
                        scrollTask.forth = true;
                        scrollTask.speed = 2;
                        scrollTask.callback = menuTransitionDone;
                        GameManager.getInstance().addTask(scrollTask);

                        computer.skipTranslation(Computer.mainBuffer);
                        computer.sendLogInternal(menuTitle);

                        string log = computer.translateString(Computer.mainBuffer, value);
                        // The text is translated first and the "@" tokens are substituted
                        // afterwards.
                        value = replaceInteractiveValues(log);
                        string[] logLines = value.Split(new string[] { "\\r\\n", "\\r", "\\n", "\n" }, StringSplitOptions.None);
                        for (int j = 0; j < logLines.Length; j++){
                            computer.skipTranslation(Computer.mainBuffer);
                            computer.sendLogInternal(logLines[j]);
                        }

                        computer.logDoneCallback = computerLogDone;
                    }
                }
                else if (key == "exec"){
                    string[] execLines = value.Split(new string[] { "\\r\\n", "\\r", "\\n", "\n" }, StringSplitOptions.None);
                    foreach (string curLog in execLines){
                        // Only lines starting with "@" count; the text between the first and
                        // second "@" becomes a command, and all of them run after the loop, once
                        // log and entries are in place.
                        if (curLog.StartsWith("@")){
                            execs.Add(curLog.Split(new char[] { '@' })[1]);
                        }
                    }
                }
                else{
                    // A key such as "@cond" calls cond, which must return bool; on true the menu
                    // moves into that child (the path keeps the "@"), and the return skips the
                    // remaining keys and any exec lines gathered so far.
                    if (key.StartsWith("@")){
                        string valKey = key.Split(new char[] { '@' })[1];
                        bool res = (bool)execCommand(valKey);
                        if (res == true){
                            jumpToMenu(currentMenuPath + "." + key);
                            return;
                        }
                    }
                    else if (key == "pointer"){
                        // A pointer value is an absolute dotted path, not one relative to the
                        // current node.
                        jumpToMenu(value);
                        return;
                    }
                    else{
                        menuEntries.Add(key);
                    }
                }
            }
        }
        catch{
            // A failing key ends the loop but keeps the entries already added, and exec lines
            // already gathered still run below.
            Debug.Log("BaseEncounter: error while parsing gameText tree, invalid key " + key + " from path " + fullPath);
        }

        if (execs.Count > 0){
            for (int i = 0; i < execs.Count; i++){
                execCommand(execs[i]);
            }
        }
    }

    public bool hasEnoughSalt(int howMuch){
        return false;
    }

    public void jumpToStartMenu(){
        // Re-enters whatever node currentMenuPath names, replaying its log and exec lines.
        jumpToMenu(currentMenuPath);
    }

    private void menuSelected(System.Object menuEntryStrObj){
        string menuEntryStr = (string)menuEntryStrObj;
        // Entries are child keys, so choosing one descends one level below the current path.
        jumpToMenu(currentMenuPath + "." + menuEntryStr);
    }

    public void addRecord(int id){
        zeppelinShip.addRecord(id, nauticlass);
    }

    public virtual void unhook(){
        connected = false;
        zeppelinShip.disconnectEncounter();
        // doneInteracting makes updatePos slow the contact down and steer it away from the player.
        doneInteracting = true;
    }

    public void backToMainMenu(object arg){
        sysMenu.displayEncounterMenu();
    }

    private void commitSellResource(object arg){
        // The player sells currentResource: it leaves the ship and the ship gains the encounter's
        // buying price for it.
        sysMenu.startProgress(100, "transaction", "progress:", "thank you!", backToMainMenu);
        Ship ship = zeppelinShip.getShip();
        ship.playSound("transload1Sound");
        ship.discardResource(currentResource);
        ship.addSalt(getBuyingPrice(currentResource));
        currentResource = null;
    }

    protected virtual void shipAcquiredResource(Ship ship, Resource resource){
        ship.addResource(currentResource);
    }

    private void commitBuyResource(object arg){
        // The player buys currentResource: the ship receives it through the overridable
        // shipAcquiredResource and pays the encounter's selling price.
        sysMenu.startProgress(100, "item transaction", "progress:", "thank you!", backToMainMenu);
        Ship ship = zeppelinShip.getShip();
        ship.playSound("transload1Sound");
        shipAcquiredResource(ship, currentResource);
        ship.spendSalt(getSellingPrice(currentResource));
        currentResource = null;
    }

    private void buyResourceSelected(System.Object resourceIdObj){
        int resourceId = (int)resourceIdObj;
        // resourceIdObj is the index into resources that the buy list in drawMenu attaches to each
        // item.
        Resource resource = resources[resourceId];

        if (resource.unique){
            bool allow = false;

            //special case for port connection quest, give the player a chance to make amends if he lost the bowline.
            if (resource.name == "double bowline" && zeppelinShip.getShip().getWeaponCodeById(3) != null)
                allow = true;
            
            if (allow || zeppelinShip.getShip().findResourceByName(resource.name) != null)
            {
                sysMenu.setCustomMessageScreen("unique item", "this item can only be purchased once.", "back", "", backToMainMenu);
                return;
            }
        }

        int sellingPrice = getSellingPrice(resource);
        int storedSalt = zeppelinShip.getShip().getSalt();
        // A price equal to the stored salt is accepted, e.g. 50 Lbs with 50 stored; the storage
        // check runs before currentResource is set, so a full hold leaves the earlier selection in
        // place.
        if (sellingPrice <= storedSalt){
            if (zeppelinShip.getShip().numResourceSlotAvailable() <= 0){
                sysMenu.setCustomMessageScreen(computer.translateString(Computer.zeppMenuBuffer, "storage full"), computer.translateString(Computer.zeppMenuBuffer, "sell some items to free up storage space?"), computer.translateString(Computer.zeppMenuBuffer, "sell"), computer.translateString(Computer.zeppMenuBuffer, "back"), showSellMenuSelected, backToMainMenu);
                return;
            }

            currentResource = resource;
            sysMenu.setCustomMessageScreen("confirm", computer.translateString(Computer.zeppMenuBuffer, resource.name) + ":\n" + computer.translateString(Computer.zeppMenuBuffer, resource.description) + "\n" + computer.translateString(Computer.zeppMenuBuffer,"price:")+ sellingPrice + "Lbs\n" + computer.translateString(Computer.zeppMenuBuffer, "stored salt:") + storedSalt + "Lbs", "buy", "back", commitBuyResource, backToMainMenu);
        }
        else{
            sysMenu.setCustomMessageScreen("", computer.translateString(Computer.zeppMenuBuffer, "insufficient funds.") + "\n" + computer.translateString(Computer.zeppMenuBuffer, resource.name) + ":\n" + computer.translateString(Computer.zeppMenuBuffer, resource.description) + "\n" + computer.translateString(Computer.zeppMenuBuffer, "price:") + sellingPrice + "Lbs\n" + computer.translateString(Computer.zeppMenuBuffer, "stored salt:") + storedSalt + "Lbs", "back", "", backToMainMenu, null);
        }
    }

    private void showSellMenuSelected(object arg){
        sysMenu.displayEncounterMenu();
        showSellMenu();
    }

    private void sellResourceSelected(System.Object resourceIdObj){
        int resourceId = (int)resourceIdObj;
        // The index is a position in the ship's full resource list, as the sell list passes it, so
        // items hidden from that list do not shift it.
        currentResource = zeppelinShip.getShip().getResources()[resourceId];
        int sellingPrice = getBuyingPrice(currentResource);
        sysMenu.setCustomMessageScreen(currentResource.name, computer.translateString(Computer.zeppMenuBuffer, "do you want to sell this item?") + "\n" + computer.translateString(Computer.zeppMenuBuffer, "price:") + sellingPrice + "Lbs", "sell", "back", commitSellResource, backToMainMenu);
    }

    public void backToRootMenu(){
        currentMenu = BaseEncounter.treeMenu;
        // The root is re-entered without replaying its log.
        bool skipLog = true;
        jumpToMenu(rootMenu, skipLog);
    }

    protected void backToRootMenuPressed(System.Object arg){
        backToRootMenu();
    }

    public void drawMenu(int vCursor){
        // Nothing is drawn while a log is still being printed.
        if (waintingLog)
            return;

        if (currentMenu == BaseEncounter.treeMenu){
            sysMenu.drawLine(vCursor, "communication");
            vCursor += 1;
            for (int i = 0; i < menuEntries.Count; i++){
                string menuEntry = menuEntries[i];
                sysMenu.drawMenuItem(vCursor, menuEntry, menuSelected, menuEntry);
                vCursor += 1;
            }
        }
        else if (currentMenu == BaseEncounter.buyMenu){
            int storedSalt = zeppelinShip.getShip().getSalt();
            sysMenu.drawLine(vCursor, "buy");
            sysMenu.drawMenuItem(vCursor, "back", backToRootMenuPressed);
            sysMenu.drawLine(0, "");
            vCursor += 1;
            sysMenu.drawText(vCursor, computer.translateString(Computer.zeppMenuBuffer, "stored salt:") + storedSalt + "Lbs");
            vCursor += 1;
            for (int i = 0; i < resources.Count; i++){
                Resource item = resources[i];
                string resourceName = item.name;
                string priceStr = getSellingPrice(item).ToString();

                string itemStr = computer.translateString(Computer.zeppMenuBuffer, resourceName) + ": " + priceStr + "Lbs";
                sysMenu.drawMenuItem(vCursor, itemStr, buyResourceSelected, i);
                vCursor += 1;
            }
        }
        else if (currentMenu == BaseEncounter.sellMenu){
            sysMenu.drawLine(vCursor, "sell");
            sysMenu.drawMenuItem(0, "back", backToRootMenuPressed);
            sysMenu.drawLine(0, "");
            vCursor += 1;

            int numItems = 0;
            List<Resource> shipResources = zeppelinShip.getShip().getResources();
            for (int i = 0; i < shipResources.Count; i++){
                Resource item = shipResources[i];

                // Only ship items whose name appears in buyingResources are offered for sale.
                if (canBuyResource(item)){
                    string resourceName = item.name;
                    string priceStr = getBuyingPrice(item).ToString();

                    sysMenu.drawMenuItem(vCursor, computer.translateString(Computer.zeppMenuBuffer, resourceName)+ ": "+priceStr+"Lbs", sellResourceSelected, i);
                    vCursor += 1;
                    numItems++;
                }
            }

            // With no sellable items an "empty" text is drawn one line lower.
            if (numItems == 0){
                vCursor += 1;
                int vLinesOut;
                sysMenu.drawLongText(vCursor, "empty", out vLinesOut);
            }
        }
        else if (currentMenu == BaseEncounter.customMenu){
            drawCustomMenu(vCursor);
        }
    }

    protected virtual void drawCustomMenu(int vCursor){

    }

    private bool canBuyResource(Resource resource){
        for (int i = 0; i < buyingResources.Count; i++){
            Resource item = buyingResources[i];
            // Matching is by name alone, so any resource sharing a name with a bought item
            // qualifies.
            if (resource.name == item.name)
                return true;
        }
        return false;
    }

    public void showTreeMenu(){
        currentMenu = BaseEncounter.treeMenu;
        sysMenu.refresh();
    }

    public void showSellMenu(){
        currentMenu = BaseEncounter.sellMenu;
        sysMenu.refresh();
    }

    public void showBuyMenu(){
        currentMenu = BaseEncounter.buyMenu;
        sysMenu.refresh();
    }

    protected void addSellingResource(Resource resource, int price){
        // Adding the same name twice appends a second list entry but keeps only the last price.
        resources.Add(resource);
        sellingPrices[resource.name] = price;
    }

    protected void addBuyingResource(Resource resource, int price){
        buyingResources.Add(resource);
        buyingPrices[resource.name] = price;
    }

    protected int getSellingPrice(Resource resource){
        // Both price lookups throw KeyNotFoundException for a name never registered with the
        // matching add method.
        return sellingPrices[resource.name];
    }

    protected int getBuyingPrice(Resource resource){
        return buyingPrices[resource.name];
    }
}
