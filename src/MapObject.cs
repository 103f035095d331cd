/*
 * Holds shared map-object data and the turn cycle: icon renderer, resources, integrity, state,
 * discovery and save data. A turn starts when startTurn sets tick to 0. FixedUpdate then calls the
 * overridable updateTick once per physics step for ticks 0 to totalTicks, and tells GameSimulator
 * once that the turn is over. Subclasses hook in through virtual methods such as start,
 * updateTick, takeDamage, playerTurnOver and initFromData. getData and initFromData convert the
 * object to and from MapObjData.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapObject : MonoBehaviour {
	/// <summary>
	/// The state values are ordered, so subclasses compare them with &lt; as well as ==.
	/// </summary>
	public static int stateSleeping = 0;
	public static int stateScouting = 1;
	public static int stateAlerted = 2;
	public static int stateAttacking = 3;
	/// <summary>
	/// obtainConnectionClearance returns one of these values, and the base class refuses.
	/// </summary>
	public static int connectionRefused = 0;
	public static int connectionOpen = 1;
	public static int connectionMonitored = 2;

	
	private GameObject mapCamera;
    
	protected Renderer render;
    protected List<Resource> resources = new List<Resource>();
    protected string description = "";
    protected int totalTicks = 100;
    protected int state = stateSleeping;
    protected bool visibleInRadar;
    protected SystemMenu sysMenu;
    protected string displayName = "";
    protected string petsciiFlag = "";
    protected bool discovered;
    protected int tick;
    protected float integrity = 100f;
    protected bool nethookCompatible;
    protected bool executesTurn;
    protected bool trackingPlayer;
    protected bool canBeAttacked;
    protected bool isConnected;
    protected bool makeCrystal;
    protected bool movingObject;
    protected bool transloadAllEnabled = true;
    protected bool storable = true;
    protected Color depleatedColor = Color.green;
    protected Color noIntegrityColor = new Color(130F/255F,179F/255F,214F/255F);

    private GameSimulator gameSim;
    private bool wasAddedToFinder;
    /// <summary>
    /// At most 18 resources per object.
    /// </summary>
    private int maxResouces = 18;
    private string iconTextureName = "";
    
    [HideInInspector]
    public string mapObjName = "";

    [HideInInspector]
    public float distance;

	private void Awake () {
		gameSim = GameSimulator.getInstance();
		sysMenu = SystemMenu.getInstance();
		mapCamera = GameObject.Find("mapCamera");
		render = GetComponent<Renderer>();
		// Starting with tick past totalTicks leaves no turn in progress until startTurn sets tick to
		// 0.
		tick = totalTicks + 1;
	}

    public void init() {
        // start runs first, and then the description is read from mapObjName + ".desc", so
        // mapObjName must be set before init.
        start();
        initBaseStates();
    }

    private void initBaseStates() {
        description = readText(mapObjName + ".desc");
    }

    public bool isMovingObject() {
        return movingObject;
    }

    public void addedToFinder() {
        wasAddedToFinder = true;
    }

    public bool canBeStored() {
        return storable;
    }

    public void setIcon(string mapObjTextureName) {
        iconTextureName = mapObjTextureName;
        Texture2D texture = Resources.Load<Texture2D>("mapObjTextures/" + mapObjTextureName);
        render.material.SetTexture("_MainTex", texture);
    }

    public bool canReceiveAttacks() {
        return canBeAttacked;
    }

    public float getIntegrity() {
        return integrity;
    }

    public void blink() {
        MapObjBlinkTask task = new MapObjBlinkTask();
        task.mapObj = this;
        GameManager.getInstance().addTask(task);
    }

    public virtual void takeDamage(float damage) {
        // Integrity at or below zero is clamped to exactly 0, the value subclasses test for death.
        // For example, integrity 60 hit for 75 becomes 0, tracking stops and the icon turns
        // noIntegrityColor.
        integrity -= damage;
        if (integrity <= 0f) {
            integrity = 0f;
            trackingPlayer = false;
            setNoIntegrityIconColor();
        }
    }

    public bool isTrackingPlayer() {
        return trackingPlayer;
    }

    public bool turnsEnabled() {
        return executesTurn;
    }
    
    public virtual int obtainConnectionClearance(LandShip ship, bool query) {
        return connectionRefused;
    }

    public bool isNethookCompatible() {
        return nethookCompatible;
    }

    public string readText(string entry, int element = -1) {
        return StoryScript.getInstance().readText(entry, element);
    }

    protected virtual void start() {
	}

	protected virtual void updateTick() {
	}

	protected virtual void FixedUpdate () {
        if (render.enabled) {
            // While rendered, the icon copies the map camera's rotation on every physics step,
            // even when the object takes no turns.
            transform.rotation = mapCamera.transform.rotation;
        }

        // Objects without turns never run ticks and never decrease the turn counter.
        if (!executesTurn) {return;}
        
        if (tick > totalTicks){
			return;
		} 
        
        // updateTick sees ticks 0 to totalTicks: with 100 that is 101 calls. The counter is
        // decreased on the last call, and tick then becomes 101, so the turn stops.
        updateTick();
		
		if (tick == totalTicks) {
			gameSim.decreaseTurnCounter();
		}
		tick += 1;
	}

    public virtual void playerTurnOver() {  
    }

    public bool isTurnInProgress() {
        // This is true only for ticks 1 to totalTicks-1. It is false before the first update and
        // on the final tick.
        if (tick > 0 && tick < totalTicks) {
            return true;
        }
        return false;
    }

    protected void endTurn() {
        // The turn counter is decreased here directly, and tick ends past totalTicks, so FixedUpdate
        // runs no more of this turn.
        tick = totalTicks + 1;
	    gameSim.decreaseTurnCounter();
    }

    public void startTurn() {
        // A connected object does not start a turn, and tick keeps its previous value.
        if (isConnected) {return;}
        tick = 0;
	}

    public virtual void drawOnRadar() {
    }

    public void setMonitorVisibility(bool state) {
        render.enabled = state;
    }

    public virtual void setIsVisibleInRadar(bool state) {
        visibleInRadar = state;
    }

    public bool isVisibleInRadar() {
        return visibleInRadar;
    }

    public Vector3 getGpsPosition() {
        // The z coordinate is dropped.
        return new Vector3(transform.position.x, transform.position.y, 0f);
    }

    public void setNoIntegrityIconColor() {
        render.material.color = noIntegrityColor;
    }

    public void setResourcesDepleatedIconColor() {
        render.material.color = depleatedColor;
    }

    public Color getColor() {
        return render.material.color;
    }

    public void setColor(Color color) {
        render.material.color = color;
    }

    public int getNumResources() {
        return resources.Count;
    }

    public List<Resource> getResources() {
        return resources;
    }

    public void clearAllResources() {
        resources.Clear();
    }

    private void backToMainMenu(object subject) {
        sysMenu.displayJammerMenu();
    }
    
    private void mapResourceSelected(object resource) {
        Computer playerComputer = Computer.getInstance();
        Resource res = (Resource)resource;
        // A map resource opens an info screen with its translated description and an auto-download
        // note. "back" returns to the jammer menu.
        sysMenu.setCustomMessageScreen(res.name, playerComputer.translateString(Computer.landMenuBuffer, res.description) + "\n\n" + playerComputer.translateString(Computer.landMenuBuffer, "data auto-downloaded"), "back", "", backToMainMenu);
    }

    public void resourceSelected(object resource) {
        sysMenu.showGetResourceMenu((Resource)resource);
    }

    public virtual void drawJammerMenu(int vCursor) {
    }

    private void takeAllResourceSelected(object subject) {
        sysMenu.transloadAllResourcesFrom(this);
    }

    public void drawResourcesMenu(ref int vCursor) {
        sysMenu.drawLine(0, "resources");
        // An empty list shows "empty". Otherwise an "acquire all" entry appears when
        // transloadAllEnabled is set.
        if (resources.Count == 0) {
            sysMenu.drawText(0, "empty");
        } else if (transloadAllEnabled) {
            sysMenu.drawMenuItem(0, "acquire all", takeAllResourceSelected, null);
            sysMenu.drawLine(0, "");
        } 
        // Each resource is drawn at vCursor, and the ref counter advances once per resource so the
        // caller keeps drawing below the list.
        for (int i=0; i < resources.Count; i++) {
            Resource resource = resources[i];
            if (resource.name == "map") {
                sysMenu.drawMenuItem(vCursor, resource.name, mapResourceSelected, resource);
            } else {
                sysMenu.drawMenuItem(vCursor, resource.name, resourceSelected, resource);
            }
            vCursor += 1;
        }
    }

    public string getDescription() {
        return description;
    }

    public bool isDiscovered() {
        return discovered;
    }

    public void setDiscovered(bool state = true) {
        discovered = state;
    }

    public void addResource(Resource resource) {
        bool canAdd = false;
        // A resource is added only below the 18-resource cap, when it is non-null and, if it is
        // unique, when no resource of the same name is present. Other requests are dropped without
        // notice, and non-unique duplicates are allowed.
        if (resources.Count < maxResouces) {
            if (resource != null) {
                if (resource.unique) {
                    if (Resource.findResourceByName(resource.name, resources) == -1) {
                        canAdd = true;
                    }
                } else {
                    canAdd = true;
                }
            }
        }
        if (canAdd) {
            resources.Add(resource);
        }
    }

    public void removeResource(Resource resource) {
        resources.Remove(resource);
    }

    public int getState() {
        return state;
    }

    public void setSize(float size) {
        // The z scale is fixed at 2.
        transform.localScale = new Vector3(size, size, 2);
    }

    public void resetRot() {
        transform.localEulerAngles = new Vector3(0f, 0f, 0f);
    }

    public string getDisplayName() {
        return displayName;
    }

    public void setDisplayName(string displayName) {
        this.displayName = displayName;
    }

    public void setPetsciiFlag(string filename) {
        this.petsciiFlag = filename;
    }

    public string getPetsciiFlag() {
        return this.petsciiFlag;
    }

    public void setConnected(bool state) {
        this.isConnected = state;
    }

    public virtual void connected() {
    }

    public virtual void disconnected() {
    }

    public bool shouldMakeCrystal() {
        return makeCrystal;
    }

    public void setShouldMakeCrystal() {
        makeCrystal = true;
        // The crystal is added only if none exists by name, and it is still subject to the cap in
        // addResource.
        if (Resource.findResourceByName("crystal", resources) == -1) {
            addResource(ResourcesCatalogue.newCrystalResource());
        }
    }

    protected virtual void setData(MapObjData data) {
        data.mapObjName = mapObjName;
        data.displayName = displayName;
        data.pos = new Vector3Data(transform.position);
        data.discovered = discovered;
        // Assigning the List reference makes the data share this object's resource list instead of
        // holding a copy.
        data.resources = resources;
        data.iconColor = (Vector3Data)this.render.material.color;
        data.integrity = integrity;
        data.iconTexture = this.iconTextureName;
        
        data.wasAddedToFinder = wasAddedToFinder;
        data.shouldRegenerateCrystal = makeCrystal;
    }

    public MapObjData getData() {
        MapObjData data = new MapObjData();
        setData(data);

        return data;
    }

    public virtual void initFromData(MapObjData data) {
        this.discovered = data.discovered;
        // The loaded list object replaces the current resource list.
        this.resources = data.resources;
        this.render.material.color = (Color)data.iconColor;
        this.integrity = data.integrity;
        this.makeCrystal = data.shouldRegenerateCrystal;
        // An empty texture name keeps the current icon texture.
        if (data.iconTexture != "") {
            setIcon(data.iconTexture);
        }
        if (data.wasAddedToFinder) {
            // The object is re-registered as a finder target with false as the second argument.
            LandShip.getInstance().addFinderTarget(this, false);
        }
        initBaseStates();
    }
}
