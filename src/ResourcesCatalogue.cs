/*
 * Builds the game's item and weapon-code templates: each factory method returns a new Resource or
 * WeaponCode with its fields filled in, so a caller can change the object it gets without
 * affecting other copies. instanciateRandomResource draws one of six common consumables for loot.
 * When items are stored through Ship.addResource, their name and unique flag decide whether a
 * second copy is refused, and their weight is added to the storage load. Weapon codes go to
 * Ship.addWeaponCode, which skips an id that is already stored and generates the matrix code.
 */
using UnityEngine;
using System;

public class ResourcesCatalogue {
    //|records ids must align with intro.txt records index
    public static int recordFirstCrystal = 0;
    public static int recordAltar = 1;
    public static int recordLighthouse = 2;
    public static int recordArsenal = 3;
    public static int recordSkyPirates = 4;

    /// <summary>
    /// Picks one of the common consumables with equal odds. The int overload of Random.Range
    /// excludes its upper bound, so randomPick is always 0 to 5, one chance in six each.
    /// </summary>
    public static Resource instanciateRandomResource() {
        int randomPick = UnityEngine.Random.Range(0, 6);
        if(randomPick == 0)
             return newFuelResource();
        if(randomPick == 1)
             return newBatteryResource();
        if(randomPick == 2)
             return newScrapMetalResource();
        if(randomPick == 3)
             return newRepairKitResource();
        // For example, a roll of 4 yields an encrypted item, which Ship.addResource will drop if
        // the player already stores one.
        if(randomPick == 4)
             return newEncryptedResource();
        if(randomPick == 5)
             return newDecryptResource();
        return null; 
    }
    /// <summary>
    /// Secret freeze code with id 7. Because its id is not 1, Ship.addWeaponCode replaces its code
    /// array with a generated one, and it ignores the code entirely if id 7 is already stored.
    /// </summary>
    public static WeaponCode newSecretWeaponCode1() {
        WeaponCode code = new WeaponCode();
        code.id = 7;
        code.secret = true;
        code.maxDist = 5;
        code.firePower = 100f;
        code.precision = 0.1f;
        code.type = WeaponCode.FreezeType;
        return code;
    }
    /// <summary>
    /// Equipable, not discardable and unique, so Ship.addResource drops a second one while one with
    /// the same name is stored. equipMethod is only kept as text here; nothing in this class checks
    /// that it names anything.
    /// </summary>
    public static Resource newWeaponAccumulatorResource() {
        Resource r = new Resource();
        r.name = "knots accumulator";
        r.canBeDiscarded = false;
        r.weight = 10;
        r.power = 0.33333334f;
        r.equipable = true;
        r.description = "use motion to accumulate energy into the knot-matrix circuits";
        r.equipMethod = "equipWeaponAccumulator";
        r.unique = true;
        return r;
    }
    /// <summary>
    /// Fields not set here, such as canBeDiscarded, keep whatever the Resource type itself defines.
    /// </summary>
    public static Resource newScrapMetalResource() {
        Resource r = new Resource();
        r.name = "scrap metal";
        r.canBeUsed = false;
        r.weight = 10;
        r.description = "scrap of metal from some dismantled machine";
        return r;
    }
    /// <summary>
    /// Weight 0, so holding it adds nothing to Ship.updateStorageWeight's total, and unique keeps a
    /// single copy in storage.
    /// </summary>
    public static Resource newTowResource() {
        Resource r = new Resource();
        r.name = "towing service";
        r.weight = 0;
        r.canBeUsed = false;
        r.description = "Be the good citizen even after your demise! Wherever you might trash your Nauticrawl, Jalalh will tow it back on Capital Isle for retrieval.";
        r.unique = true;
        return r;
    }
    /// <summary>
    /// Cannot be used or discarded and weighs nothing, so once stored it stays there without adding
    /// to the load.
    /// </summary>
    public static Resource newMapResource() {
        Resource r = new Resource();
        r.name = "map";
        r.canBeDiscarded = false;
        r.canBeUsed = false;
        r.weight = 0;
        r.description = "coordinates of the known islands across the magmatic seas. This item is only active during zeppelin skysails";
        r.unique = true;
        return r;
    }
    /// <summary>
    /// Unique and not discardable, so storage holds at most one item with this name and it cannot
    /// be thrown away. useMethod holds the name of its use action as text.
    /// </summary>
    public static Resource newCrystalResource() {
        Resource r = new Resource();
        r.name = "crystal";
        r.canBeDiscarded = false;
        r.weight = 50;
        r.description = "required to propel the zeppelin module";
        r.useMethod = "mountCrystal";
        r.unique = true;
        return r;
    }
    /// <summary>
    /// Not unique, so repair kits stack as separate entries. Each one adds 20 to the storage weight
    /// and takes one of Ship's resource slots.
    /// </summary>
    public static Resource newRepairKitResource() {
        Resource r = new Resource();
        r.name = "repair kit";
        r.weight = 20;
        r.description = "a device to fix faulty parts";
        r.useMethod = "displayRepairMenu";
        return r;
    }
    /// <summary>
    /// Fuel and battery are also not unique. For example, a fuel refill plus a battery adds 50 + 80
    /// = 130 to the weight that Ship.updateStorageWeight computes.
    /// </summary>
    public static Resource newFuelResource() {
        Resource r = new Resource();
        r.name = "fuel refill";
        r.weight = 50;
        r.description = "refill active fuel tank";
        r.useMethod = "refillFuel";
        return r;
    }
    public static Resource newBatteryResource() {
        Resource r = new Resource();
        r.name = "battery";
        r.weight = 80;
        r.description = "regenerate battery ions";
        r.useMethod = "rechargeBattery";
        return r;
    }
    /// <summary>
    /// Not marked unique, so several gate keys can sit in storage, and none of them can be used or
    /// discarded.
    /// </summary>
    public static Resource newGateKeyResource() {
        Resource r = new Resource();
        r.name = "gate key";
        r.weight = 10;
        r.canBeUsed = false;
        r.canBeDiscarded = false;
        r.description = "grants access to a locked gate";
        return r;
    }
    /// <summary>
    /// The caller chooses the weight. For example, newSaltResource(40) adds 40 to the storage total
    /// once stored, and each call creates a separate non-unique entry.
    /// </summary>
    public static Resource newSaltResource(int weight) {
        Resource r = new Resource();
        r.name = "salt";
        r.weight = weight;
        r.canBeUsed = false;
        r.canBeDiscarded = false;
        r.description = "precious mineral mined from the forbidden surface";
        return r;
    }
    /// <summary>
    /// power 1.0 and the equipHeraldryLevel1 text are kept for the equip step. Weight 0 and unique
    /// keep the item free of load and single in storage.
    /// </summary>
    public static Resource newHeraldry1Resource() {
        Resource r = new Resource();
        r.name = "heraldry scrambler";
        r.weight = 0;
        r.canBeUsed = false;
        r.canBeDiscarded = false;
        r.equipable = true;
        r.power = 1.0f;
        r.equipMethod = "equipHeraldryLevel1";
        r.description = "scramble the pilot's coat of arms to allow connections to turrets or any kind of terminal. Not a complete coat of arms, you will be scanned once connected, but does the job. Or so said the heraldsmith who fabricated it.";
        r.unique = true;
        return r;
    }
    /// <summary>
    /// Marked not equipable, with power 0 and no use or equip method, so it only sits in storage
    /// with its description.
    /// </summary>
    public static Resource newWeaponLevel2Resource() {
        Resource r = new Resource();
        r.name = "double bowline";
        r.weight = 0;
        r.canBeUsed = false;
        r.canBeDiscarded = false;
        r.equipable = false;
        r.power = 0f;
        r.description = "weapon, heavy point and shoot on long range";
        r.unique = true;
        return r;
    }
    
    /// <summary>
    /// Both simple-shoot codes differ only in id, range, fire power and precision: 0.7 / 50 / 0.7
    /// here against 1 / 70 / 0.8 in newWeaponCode2.
    /// </summary>
    public static WeaponCode newWeaponCode1() {
        WeaponCode code = new WeaponCode();
        code.id = 2;
        code.maxDist = 0.7f;
        code.firePower = 50f;
        code.precision = 0.7f;
        code.type = WeaponCode.SimpleShootType;
        return code;
    }
    public static WeaponCode newWeaponCode2() {
        WeaponCode code = new WeaponCode();
        code.id = 3;
        code.maxDist = 1f;
        code.firePower = 70f;
        code.precision = 0.8f;
        code.type = WeaponCode.SimpleShootType;
        return code;
    }
    /// <summary>
    /// This boost and each of the six equip items that follow share the same profile: discardable,
    /// weight 10, power 2.0, equipable and unique. They differ only in name, description and
    /// equipMethod text.
    /// </summary>
    public static Resource newEngineBoostResource() {
        Resource r = new Resource();
        r.name = "fuel burn boost";
        r.canBeDiscarded = true;
        r.weight = 10;
        r.power = 2.0f;
        r.equipable = true;
        r.description = "reduce fuel consumption";
        r.equipMethod = "equipEngineBoost";
        r.unique = true;
        return r;
    }
    public static Resource newHeatBoostResource() {
        Resource r = new Resource();
        r.name = "cooler boost";
        r.canBeDiscarded = true;
        r.weight = 10;
        r.power = 2.0f;
        r.equipable = true;
        r.description = "engine will produce less heat";
        r.equipMethod = "equipHeatBoost";
        r.unique = true;
        return r;
    }
    public static Resource newFuelAutoRefillResource() {
        Resource r = new Resource();
        r.name = "fuel auto-refill";
        r.canBeDiscarded = true;
        r.weight = 10;
        r.power = 2.0f;
        r.equipable = true;
        r.description = "if there is fuel in storage, prevent the engine from shutting down on fuel over and auto-refill the active tank";
        r.equipMethod = "equipFuelAutoRefill";
        r.unique = true;
        return r;
    }
    public static Resource newBatteryAutoChargeResource() {
        Resource r = new Resource();
        r.name = "battery auto-charge";
        r.canBeDiscarded = true;
        r.weight = 10;
        r.power = 2.0f;
        r.equipable = true;
        r.description = "if there is a battery in storage, prevent power from shutting down on battery over and auto-charge the ions";
        r.equipMethod = "equipBatteryAutoRefill";
        r.unique = true;
        return r;
    }
    public static Resource newCloakBoostResource() {
        Resource r = new Resource();
        r.name = "cloak boost";
        r.canBeDiscarded = true;
        r.weight = 10;
        r.power = 2.0f;
        r.equipable = true;
        r.description = "reduce battery consumption, increase cloak field power and stability";
        r.equipMethod = "equipStealthBoost";
        r.unique = true;
        return r;
    }
    public static Resource newHullDeflectorResource() {
        Resource r = new Resource();
        r.name = "hull deflector";
        r.canBeDiscarded = true;
        r.weight = 10;
        r.power = 2.0f;
        r.equipable = true;
        r.description = "deflect attacks more efficiently and increase overall hull robustness";
        r.equipMethod = "equipHullBoost";
        r.unique = true;
        return r;
    }
    public static Resource newEnergyFlowUnlockerResource() {
        Resource r = new Resource();
        r.name = "energy flow unlock";
        r.canBeDiscarded = true;
        r.weight = 10;
        r.power = 2.0f;
        r.equipable = true;
        r.description = "energy flow panel becomes permanently unlocked";
        r.equipMethod = "equipPanelUnlocker";
        r.unique = true;
        return r;
    }
    /// <summary>
    /// Decrypters are not unique and stack, while encrypted items are unique. So Ship.addResource
    /// accepts every decrypter but refuses a second encrypted item while one with that name is
    /// stored.
    /// </summary>
    public static Resource newDecryptResource() {
        Resource r = new Resource();
        r.name = "decrypter";
        r.canBeDiscarded = true;
        r.weight = 1;
        r.equipable = false;
        r.canBeUsed = true;
        r.description = "decrypt one encrypted item in storage";
        r.useMethod = "decryptResource";
        r.unique = false;
        return r;
    }
    public static Resource newEncryptedResource() {
        Resource r = new Resource();
        r.name = "encrypted item";
        r.canBeDiscarded = true;
        r.weight = 1;
        r.equipable = false;
        r.canBeUsed = true;
        r.description = "this item is encrypted, using it without a decrypter might have side effects on this nauticrawl";
        r.useMethod = "useEncryptedResource";
        r.unique = true;
        return r;
    }
}
