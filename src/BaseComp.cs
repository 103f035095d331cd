/*
 * Base MonoBehaviour for interactive components. On Awake it registers with GameManager. It turns
 * Unity mouse events into the virtual compMouse* hooks and switches between point, grab and
 * grabbing cursors. While the game is in menu mode, components without menuMode set ignore the
 * pointer through invalidContext. Touch input goes through static helpers that remember the
 * hovered component and forward grab and release to it. executeAction calls a public method by
 * name through reflection.
 */
using System;
using System.Reflection;
using UnityEngine;


public class BaseComp : MonoBehaviour {

    public static bool isHoveringSomething = false;
    /// <summary>
    /// A weak reference, so remembering the hovered component does not keep a destroyed one alive.
    /// The getter returns null once it is gone.
    /// </summary>
    protected static WeakReference hoveredComponentRef = new WeakReference(null);

    public bool menuMode;

    protected LandShip ship;
    protected GameManager game;
    protected bool invalidContext;
    protected bool inside;

    protected Signal signal = new Signal();


    /// <summary>
    /// Touch input marks a component as hovered. iosHoveredGrabbed and iosHoveredLeft then route to
    /// its compMouseDown and compMouseUp.
    /// </summary>
    public static void iosHoveredComp(BaseComp comp) {
        isHoveringSomething = true;
        hoveredComponentRef.Target = comp;
    }


    public static void clearHOveredComp() {
        isHoveringSomething = false;
        hoveredComponentRef.Target = null;
    }

    public static BaseComp getHOveredComp() {
        if (hoveredComponentRef.Target == null) {
            return null;
        }
        return (BaseComp)hoveredComponentRef.Target;
    }

    public static void iosHoveredGrabbed() {
        if (getHOveredComp() != null) {
            getHOveredComp().iosOnGrabbed();
        }
    }

    public static void iosHoveredLeft() {
        if (getHOveredComp() != null) {
            getHOveredComp().iosOnLeft();
        }
    }

    /// <summary>
    /// Subclasses overriding Awake must call this one, or ship and game stay null and the mouse
    /// handlers fail.
    /// </summary>
    public virtual void Awake() {
        ship = LandShip.getInstance();
        game = GameManager.getInstance();
        game.registerComponent(this);
    }


    public Signal getSignal() {
        return signal;
    }

    public virtual void reset() {
        inside = false;
        invalidContext = false;
    }

    public virtual void compMouseEnter() {

    }

    public virtual void compMouseExit() {

    }

    public virtual void compMouseDown() {
    }

    public virtual void compMouseUp() {
    }

    public virtual void compMouseDrag() {
    }

    public void iosOnDrag() {
        compMouseDrag();
    }

    public void iosOnGrabbed() {
        compMouseDown();
    }

    public void iosOnLeft() {
        compMouseUp();
    }

    void OnMouseDrag() {
        if(invalidContext) {
            return;
        }
        compMouseDrag();
    }


    /// <summary>
    /// An enter rejected for menu mode, or arriving while a flag is still left by down/up, is
    /// swallowed. The enter also clears the flag, so the next enter goes through.
    /// </summary>
    void OnMouseEnter() {

        if (game.isMenuMode() && !menuMode) {
            invalidContext = true;
        }

        if (invalidContext) {
            invalidContext = false;
            return;
        }

        invalidContext = false;
        inside = true;
        Cursor.SetCursor(game.cursorGrabTexture, new Vector2(0, 0), CursorMode.Auto);
        compMouseEnter();
    }

    void OnMouseExit() {
        inside = false;
        Cursor.SetCursor(game.cursorPointTexture, new Vector2(0, 0), CursorMode.Auto);
        compMouseExit();


    }

    void OnMouseDown() {

        // A rejected press leaves invalidContext set until the next enter or reset, so drags and
        // releases are ignored meanwhile.
        if (game.isMenuMode() && !menuMode) {
            invalidContext = true;
        }

        if (invalidContext) {
            return;
        }

        if (inside) {
            Cursor.SetCursor(game.cursorGrabbingTexture, new Vector2(0, 0), CursorMode.Auto);
        }

        compMouseDown();
    }

    void OnMouseUp() {

        if (game.isMenuMode() && !menuMode) {
            invalidContext = true;
        }

        if(invalidContext) {
            return;
        }

        // After release, the cursor shows grab if the pointer is still over the component and
        // point otherwise.
        if (inside) {
            Cursor.SetCursor(game.cursorGrabTexture, new Vector2(0, 0), CursorMode.Auto);
        } else {
            Cursor.SetCursor(game.cursorPointTexture, new Vector2(0, 0), CursorMode.Auto);
        }

        compMouseUp();
    }


    protected void playSound(string name, float volume = 1.0f) {
        ship.playSound(name, volume);
    }

    protected object executeAction(string name, params object[] args) {

        // name must have three dot-separated parts: GameObject name, component type name and
        // public method name, as in "obj.Comp.doIt". With fewer parts the indexing below throws.
        // If the object, component or method cannot be found, it logs and returns null.
        string[] nameSplit = name.Split('.');

        GameObject obj = GameObject.Find(nameSplit[0]);

        if (obj == null) {
            Debug.Log(gameObject.name + " basecomp.executeAction failed to find obj " + nameSplit[0]); 
            return null;
        }

        Component comp = obj.GetComponent(nameSplit[1]);

        if (comp == null) {
            Debug.Log(gameObject.name + " basecomp.executeAction failed to find comp " + nameSplit[1]);
            return null;
        }

        Type type = comp.GetType();

        // GetMethod finds only public methods and throws if the name is overloaded. args must
        // match the method's parameters for Invoke to succeed.
        MethodInfo method = type.GetMethod(nameSplit[2]);

        if (method == null) {
            Debug.Log(gameObject.name + " basecomp.executeAction failed to find method " + nameSplit[2]);
            return null;
        }

        return method.Invoke(comp, args);

    }

    protected object executeAction(string name) {
        return executeAction(name, new object[0]);
    }
}
