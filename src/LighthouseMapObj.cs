/*
 * Lighthouse access point stocked with a crystal and salt (1000) that grants any ship an open
 * connection.
 */
using UnityEngine;

public class LighthouseMapObj : BaseAccessPointMapObj {
    protected override void start () { 
		base.start();
        addResource(ResourcesCatalogue.newCrystalResource());
        addResource(ResourcesCatalogue.newSaltResource(1000));

        initStates();
    }

    private void initStates() {
        shouldDisplayLog = true;

    }

    public override int obtainConnectionClearance(LandShip ship, bool query){
        return connectionOpen;
    }
    
    public override void initFromData(MapObjData data) {
        base.initFromData(data);   
        // initStates runs after start and after loading, so logging stays on either way.
        initStates(); 
    }
}
