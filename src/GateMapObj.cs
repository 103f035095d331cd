using UnityEngine;

public class GateMapObj : BaseAccessPointMapObj {
  protected override void start() 
  {
      base.start();
      // Random.Range with int arguments excludes the upper bound, so the gate holds 2 or 3 fuel
      // resources plus one battery.
      var funit = Random.Range(2,4);
      for (var j = 0; j<funit; j++)
      {
          this.addResource(ResourcesCatalogue.newFuelResource()); 
      }
      this.addResource(ResourcesCatalogue.newBatteryResource()); 

      // Also called by initFromData, so a gate rebuilt from saved data gets the same log and
      // attack flags.
      this.initStates();
  }

  private void initStates() {
      this.shouldDisplayLog = true;
      this.canBeAttacked = false;
  }

  /// <summary>
  /// True unless setRequiresKey or saved data changes it; it decides whether the menu offers "plug
  /// key" or "open gate".
  /// </summary>
  private bool requiresKey = true;

  public void setRequiresKey(bool state) {
      this.requiresKey = state;
  }

  /// <summary>
  /// Ignores the ship and query flag and reports the connection as open in every case.
  /// </summary>
  public override int obtainConnectionClearance(LandShip ship, bool query) {
      return MapObject.connectionOpen;
  }

    private int gateId;
    private bool isOpen;



    /// <summary>
    /// Passed to startProgress as the callback for when the progress bar finishes; only then is the
    /// simulator asked to open the gate at this object's position.
    /// </summary>
    public void keyUsed(System.Object subject) {
        this.sysMenu.displayJammerMenu();
        GameSimulator.getInstance().openGate(this.gateId,this.transform.position);
    }

    private void openGateSelected(System.Object subject) {
        GameManager.gameData.wasGateEverOpened = true;
        this.isOpen = true;
        this.sysMenu.startProgress(100,"command issued","progress:","gate is open",keyUsed);
        LandShip.getInstance().playSound("gateSound",1.0f);
        Computer.getInstance().sendLogInternal("access granted, gate open");
    }

    /// <summary>
    /// Uses the first resource named "gate key" and discards it before starting progress; with no
    /// key the gate stays closed.
    /// </summary>
    public void plugKeySelected(System.Object subject) {
        var ship = LandShip.getInstance();
        var res = ship.findResourceByName("gate key");
        if (res == null) {
            sysMenu.setOkMessageScreen("no key found",sysMenu.returnToJammerMenu);
        }
        else {
            ship.discardResource(res);
            this.sysMenu.startProgress(100,"key used","progress:","gate is open",this.keyUsed);
            LandShip.getInstance().playSound("gateSound",1.0f);
            Computer.getInstance().sendLogInternal("access granted");
            this.isOpen = true;        
        }
    }

    public override void drawJammerMenu(int vCursor) {
        base.drawJammerMenu(vCursor);
        if (currentMenu == 0) {
            // At most one of these two items is drawn: requiresKey picks which one while the gate
            // is closed.
            if (this.isOpen == false && this.requiresKey) {
                this.sysMenu.drawMenuItem(vCursor,"plug key",plugKeySelected);
                vCursor++;
            }
            if (this.isOpen == false && this.requiresKey == false) {
                this.sysMenu.drawMenuItem(vCursor,"open gate",openGateSelected);
                vCursor++;
            }
            if (this.isOpen == true) {
                this.sysMenu.drawText(vCursor,"gate is open");
            }
        }
    }



    public int getGateId() {
        return this.gateId;
    }

    public void setGateId(int id) {
        this.gateId = id;
    }

    protected override void setData(MapObjData data)
    {
        base.setData(data);
        data.gateId = this.gateId;
        data.isOpen = this.isOpen;
        data.requiresKey = this.requiresKey;
    }

    /// <summary>
    /// Restores the fields saved by setData; an open gate is reopened in the simulator, since
    /// keyUsed will not run again after a load.
    /// </summary>
    public override void initFromData(MapObjData data)
    {
        base.initFromData(data);
        	this.initStates();
        this.gateId = data.gateId;
        this.isOpen = data.isOpen;
        this.requiresKey = data.requiresKey;
        if (this.isOpen) {
            GameSimulator.getInstance().openGate(this.gateId,this.transform.position);
        }

    }

}
