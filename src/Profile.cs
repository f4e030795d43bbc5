/*
 * Turns SimpleJSON profile data into in-memory player state: units, unlocks, teams, unit quest
 * progress and bonded lists in OUnit, plus dungeon progress, rewards, daily bonus, offers, gifts
 * and events. OUnit is built once from the profile node and later refreshed field by field through
 * its Update methods, each of which replaces its collection rather than merging into it. OUnit
 * also turns team slots and favorite flags back into JSON. Many members read singletons
 * (GameManager.instance.UserObj, UnitPanel.instance, Navigation.instance), so those must exist
 * before the members are called. Dungeon accepts two key spellings for the same data and builds
 * its hard-mode copy by recursion.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System ;
using SimpleJSON;

/// <summary>
/// Holds the player's owned units and the data that depends on them. Dictionary keys are the JSON
/// object keys, or array positions ("0", "1", ...) when the server sends an array, and the
/// Unit(...) lookups by storage ID only match when the keys are storage IDs.
/// </summary>
public class OUnit { 
	public int SlotMax;
	public Dictionary<string,Unit> Units;
	public Dictionary<string,UnitUnlock> Unlocks;
	public Dictionary<string,Team> Teams;
	public Dictionary<string,UnitQuestProgress> Quests;
	public List<int> BondedUnit;
	public List<int> BondedWeapon;
	/// <summary>
	/// Each section is read into a fresh collection. Dictionary.Add cannot meet duplicates here,
	/// because object keys are unique and array positions are distinct.
	/// </summary>
	public OUnit(JSONNode data){
		SlotMax = data["i_slot_max"].AsInt;
		Units = new Dictionary<string,Unit>();
		
		// The object form keeps the server's keys. The array branch below is only taken when
		// o_unit is not an object.
		if(data["o_unit"].AsObject != null){//Warning: maybe hash
			foreach(string key in data["o_unit"].AsObject.Keys){
				Units.Add(key,new Unit(data["o_unit"][key]));
			}
		}
		else{//array
            for(int i=0;i<data["o_unit"].AsArray.Count;i++){
				Units.Add(i.ToString(),new Unit(data["o_unit"][i]));
			}		
		}
		
		Unlocks = new Dictionary<string,UnitUnlock>();
		if(data["o_unlock"].AsObject != null){//Warning: maybe hash
			foreach(string key in data["o_unlock"].AsObject.Keys){
				Unlocks.Add(key,new UnitUnlock(data["o_unlock"][key]));
			}
		}
		
		Teams = new Dictionary<string,Team>();
		if(data["o_team"].AsObject != null){//Warning: maybe hash
			foreach(string key in data["o_team"].AsObject.Keys){
				// active_team_id sits beside the team entries inside o_team, so it is skipped.
				// Every other entry keeps its team under "team_data".
				if( key == "active_team_id"){continue;}
				Teams.Add(key,new Team(data["o_team"][key]["team_data"]));
			}
		}
		
		Quests = new Dictionary<string,UnitQuestProgress>();
		if(data["o_quest"].AsObject != null){//Warning: maybe hash
			foreach(string key in data["o_quest"].AsObject.Keys){
				Quests.Add(key,new UnitQuestProgress(data["o_quest"][key]));
			}
		}
		
		// a_bonded_family wraps two parallel id lists, "unit" and "weapon". The Update methods
		// below take the bare arrays instead.
		BondedUnit = new List<int>();
        foreach (var item in data["a_bonded_family"]["unit"].AsArray)
        {
            BondedUnit.Add(item.AsInt);
        }

		BondedWeapon = new List<int>();
        foreach (var item in data["a_bonded_family"]["weapon"].AsArray)
        {
            BondedWeapon.Add(item.AsInt);
        }

	}
	/// <summary>
	/// Builds the same shape that the constructor reads from o_team: the user's active_team_id,
	/// plus one object per team key with team_id, character_position and team_unit_storage_id. The
	/// slot array keeps one entry per slot, with empty slots written through the string "null", so
	/// positions stay aligned with TeamUnitStorageID.
	/// </summary>
	public JSONClass PostTeamData { get { 
			JSONClass rValue = new JSONClass(){{"active_team_id",new JSONData(GameManager.instance.UserObj.ActiveTeamID)}};
			foreach(var item in Teams.Keys){
				Team buffer = Teams[item];
				JSONClass obj = new JSONClass();
				
				obj.Add("team_id",new JSONData(buffer.TeamID));
				obj.Add("character_position",new JSONData(buffer.CharacterPosition));
				JSONArray array = new JSONArray();
				for(int i=0;i<buffer.TeamUnitStorageID.Count;i++){
					if(buffer.TeamUnitStorageID[i] != null){
						array.Add(new JSONData(buffer.TeamUnitStorageID[i].Value));
					}else{
						array.Add("null");
					}
				}
				obj.Add("team_unit_storage_id",array);
				rValue.Add(item,obj);
			}
			return rValue;
		}
	}
	/// <summary>
	/// Produces one boolean per unit, under the same key the unit has in Units.
	/// </summary>
	public JSONClass PostFavorite { get { 
			JSONClass rValue = new JSONClass();
			foreach(string key in Units.Keys){
				rValue.Add(key,new JSONData(Units[key].IsFavorite));
			}
			return rValue;
		}
	}
	/// <summary>
	/// Only a strict excess counts. With MaxCost 50, teams costing 40 and 50 give false, and a team
	/// costing 51 gives true.
	/// </summary>
	public bool HasOverCostTeam { get { 
		int MaxCost = GameManager.instance.UserObj.MaxCost;
		foreach(var team in Teams.Values){
			if(team.Cost > MaxCost) return true;
		}
		return false;
	}}
	
	/// <summary>
	/// Returns the storage ID of the first unit with the given master ID, in the dictionary's
	/// enumeration order, or null when no unit has it. When several copies exist, which one is
	/// returned depends on that order.
	/// </summary>
	public int? Find(int ID){
		foreach(var Key in Units.Keys){
			if(Units[Key].ID == ID){
				return Units[Key].StorageID;
			}
		}
		return null;
	}
	/// <summary>
	/// Maps an equipment storage ID to the master ID (not the storage ID) of the unit wearing it. A
	/// value of -1 means an empty slot. Each item must be worn by at most one unit, because a
	/// repeated storage ID makes Add throw.
	/// </summary>
	public Dictionary<int,int> EquipedItem { get{ 
			Dictionary<int,int> rValue = new Dictionary<int, int>();
			foreach(Unit item in Units.Values){
				if(item.WeaponStorageID > -1){ //weapon always -1 if unequiped
					rValue.Add(item.WeaponStorageID,item.ID);
				}
				if(item.ArmorStorageID  > -1){ //armor always -1 if unequiped
					rValue.Add(item.ArmorStorageID,item.ID);
				}
			}
			return rValue;
		}
	}
	public Unit Unit(int StorageID){
		return this.Unit(StorageID.ToString());
	}
	/// <summary>
	/// A missing unit throws. Team returns null for a missing team and Unlock returns a
	/// placeholder, so each lookup needs its own kind of handling at the call site.
	/// </summary>
	public Unit Unit(string StorageID){
		if(Units.ContainsKey(StorageID)) return Units[StorageID];
		throw new UnityException ("cannot find unit StorageID: " + StorageID);
	}
	/// <summary>
	/// Clears the given storage ID from whichever units wear it in the matching slot. Item types
	/// other than WEAPON and ARMOR change nothing. Units itself is not modified, so enumerating its
	/// keys while doing this is allowed.
	/// </summary>
	public void UnEquipFromUnits(GlobalEnum.ItemType Type,int StorageID){
		foreach(var Key in Units.Keys){
			switch(Type){
			case GlobalEnum.ItemType.WEAPON :
				if (Units[Key].WeaponStorageID == StorageID)
					Units[Key].UnEquip(Type);
				break;
			case GlobalEnum.ItemType.ARMOR :
				if (Units[Key].ArmorStorageID == StorageID)
					Units[Key].UnEquip(Type);
				break;
			}
		}
	}
	public Team CurrentTeam { get {	return this.Team(GameManager.instance.UserObj.ActiveTeamID); } }
	/// <summary>
	/// An id of 0 is redirected to the entry keyed "1". For any other id, a missing key raises
	/// KeyNotFoundException, which is caught: the message goes to Utils.SendErrorToServer and null
	/// is returned, so callers such as CurrentTeam can get null.
	/// </summary>
	public Team Team(int id){
		if(id == 0){
			return Teams["1"];
		}
		try{
			return Teams[id.ToString()];
		}
		catch{
			Utils.SendErrorToServer("TeamID: " + id.ToString() + " is not found in Teams, Teams.Count: " + Teams.Count,null,null,string.Empty,null,string.Empty);
			return null;
		}
	}
	public UnitUnlock Unlock(int id){
		return Unlock(id.ToString());
	}
	/// <summary>
	/// An unknown id gets a new placeholder with all three flags false, and that placeholder is not
	/// stored in Unlocks. int.Parse throws on a non-numeric id.
	/// </summary>
	public UnitUnlock Unlock(string id){
		if(Unlocks.ContainsKey(id))
			return Unlocks[id];
		return new UnitUnlock(int.Parse(id),false,false,false); //not found holder
	}
	public UnitQuestProgress QuestProgress(int id){
		return QuestProgress(id.ToString());
	}
	public UnitQuestProgress QuestProgress(string id){
		if(Quests.ContainsKey(id))
			return Quests[id];
		throw new UnityException("Cannot find Quest Progress Unit ID:" + id);
	}
	/// <summary>
	/// The result has one element per team slot, and empty slots stay null. The local array hides
	/// the Units field, which is why the lookup uses this.Units. A missing team or a slot pointing
	/// at a missing unit throws KeyNotFoundException.
	/// </summary>
	public Unit[] getTeamUnits(int TeamID){
		Team TeamBuffer = Teams[TeamID.ToString()];
		Unit[] Units = new Unit[TeamBuffer.TeamUnitStorageID.Count];
		for(int i=0;i<TeamBuffer.TeamUnitStorageID.Count;i++){
			if(TeamBuffer.TeamUnitStorageID[i] == null){
				Units[i] = null;
				continue;
			}
			Units[i] = this.Units[TeamBuffer.TeamUnitStorageID[i].ToString()];
		}
		return Units;
	}
	/// <summary>
	/// Expects the bare "unit" array, not the a_bonded_family wrapper, and replaces the list
	/// instead of appending to it.
	/// </summary>
	public void UpdateBondedUnit(JSONNode data){
		BondedUnit = new List<int>();
        foreach (var item in data.AsArray)
        {
            BondedUnit.Add(item.AsInt);
        }
	}
	public void UpdateBonedWeapon(JSONNode data){
		BondedWeapon = new List<int>();
        foreach (var item in data.AsArray)
        {
            BondedWeapon.Add(item.AsInt);
        }
	}
	/// <summary>
	/// Checks for an array first, the reverse of the constructor's order. Input that is neither an
	/// array nor an object leaves Units empty. Code still holding the old dictionary keeps stale
	/// data.
	/// </summary>
	public void UpdateUnits(JSONNode data){
		Units = new Dictionary<string,Unit>();
		if(data.AsArray != null){//array
            for(int i=0;i<data.AsArray.Count;i++){
				Units.Add(i.ToString(),new Unit(data[i]));
			}		
		}else if(data.AsObject != null){//Warning: maybe hash
			foreach(string key in data.AsObject.Keys){
				Units.Add(key,new Unit(data[key]));
			}
		}
	}
	public void UpdateUnlocks(JSONNode data){
		Unlocks = new Dictionary<string,UnitUnlock>();
		if(data.AsArray != null){//array
            for(int i=0;i<data.AsArray.Count;i++){
				Unlocks.Add(i.ToString(),new UnitUnlock(data[i]));
			}		
		}else if(data.AsObject != null){//Warning: maybe hash
			foreach(string key in data.AsObject.Keys){
				Unlocks.Add(key,new UnitUnlock(data[key]));
			}
		}
	}
	/// <summary>
	/// Only the object form is accepted here, so an array payload leaves Teams empty.
	/// </summary>
	public void UpdateTeams(JSONNode data){
		Teams = new Dictionary<string,Team>();
		if(data.AsObject != null){//Warning: maybe hash
			foreach(string key in data.AsObject.Keys){
				if( key == "active_team_id"){continue;}
				Teams.Add(key,new Team(data[key]["team_data"]));
			}
		}
	}
	public void UpdateQuests(JSONNode data){
		Quests = new Dictionary<string,UnitQuestProgress>();
		if(data.AsArray != null){//array
            for(int i=0;i<data.AsArray.Count;i++){
				Quests.Add(i.ToString(),new UnitQuestProgress(data[i]));
			}		
		}else if(data.AsObject != null){//Warning: maybe hash
			foreach(string key in data.AsObject.Keys){
				Quests.Add(key,new UnitQuestProgress(data[key]));
			}
		}
	}
	/// <summary>
	/// Lists units of the given rarity that are free to pick. It skips favorites, master IDs
	/// already in UnitPanel.instance.Checker, the unit currently selected in the panel, and any
	/// unit placed in a team.
	/// </summary>
	public List<Unit> FilterRarity(int star){
		List<Unit> rValue = new List<Unit>();
		// UnitsMounted rebuilds its list on every read, so it is read once here, before the loop.
		List<int> UnitMounted = UnitsMounted;
		foreach(var Key in Units.Keys){
			if(Units[Key].IsFavorite){
				continue;
			}
			if(UnitPanel.instance.Checker.Contains(Units[Key].ID)){
				continue;
			}
			if(Units[Key].Rarity != star){
				continue;
			}
			if(Units[Key].StorageID == UnitPanel.instance.UnitSelecting){
				continue;	
			}
			if(UnitMounted.Contains(Units[Key].StorageID)){
				continue;
			}
			rValue.Add(Units[Key]);
		}
		return rValue;
	}
	public List<Unit> Sorted { get {
			return SortBy(GameManager.instance.SortBy);
		}
	}
	/// <summary>
	/// Copies the units into a new list and sorts it. Most keys sort descending (larger Acquired,
	/// Level, stats, Rarity and Cost first), while ELEMENT and ID sort ascending. Ties are broken
	/// by ascending ID. Example for LEVEL: units (ID 5, Lv 30), (ID 2, Lv 30) and (ID 9, Lv 40)
	/// come out in the order 9, 2, 5.
	/// </summary>
	public List<Unit> SortBy(GlobalEnum.UnitSort Type){
		List<Unit> rValue = new List<Unit>();
		foreach(var item in Units.Keys){
			rValue.Add(Units[item]);
		}
		rValue.Sort(delegate(Unit l, Unit r) { 
			switch(Type){
			case GlobalEnum.UnitSort.ACQUIRED :					
				if(l.Acquired == r.Acquired){
                    if (l.ID < r.ID) return -1;
                    return 1;
				}
				if(l.Acquired > r.Acquired) return -1;
				return 1;
			case GlobalEnum.UnitSort.ELEMENT :
                if (l.Element == r.Element)
                {
                    if (l.ID < r.ID) return -1;
                    {
                        return 1;
                    }
                }
                else if (l.Element < r.Element) return -1;
                return 1;
			case GlobalEnum.UnitSort.LEVEL :
                if (l.Level == r.Level)
                {
                    if (l.ID < r.ID) return -1;
                    {
                        return 1;
                    }
                }
                else
                {
                    if (l.Level > r.Level) return -1;
                    return 1;
                }
			case GlobalEnum.UnitSort.ID :
                if (l.ID < r.ID) return -1;
                return 1;
			case GlobalEnum.UnitSort.ATK :
				if(l.ATK == r.ATK){
                    if (l.ID < r.ID) return -1;
                    return 1;
				}  
                else
                {
                    if (l.ATK > r.ATK) return -1;
                    return 1;
                }
			case GlobalEnum.UnitSort.DEF :	
                if(l.DEF == r.DEF){
                    if (l.ID < r.ID) return -1;
                    return 1;
                }  
                else
                {
                    if (l.DEF > r.DEF) return -1;
                    return 1;
                }
			case GlobalEnum.UnitSort.REC :	
				if(l.REC == r.REC){
                    if (l.ID < r.ID) return -1;
                    return 1;
				} 
                else
                {
                    if (l.REC > r.REC) return -1;
                    return 1;
                }            
			case GlobalEnum.UnitSort.HP :
				if(l.HP == r.HP){
                    if (l.ID < r.ID) return -1;
                    return 1;
				} 
                else
                {
                    if (l.HP > r.HP) return -1;
                    return 1;
                }              
			case GlobalEnum.UnitSort.RARE :	
                if(l.Rarity == r.Rarity){
                    if (l.ID < r.ID) return -1;
                    return 1;
                }  
                else
                {
                    if (l.Rarity > r.Rarity) return -1;
                    return 1;
                }             
			case GlobalEnum.UnitSort.COST:	
				if(l.Cost == r.Cost){
                    if (l.ID < r.ID) return -1;
                    return 1;	
				}
                else
                {
                    if (l.Cost > r.Cost) return -1;
                    return 1;
                }           
			}
            // Reached for any sort type not listed above; every comparison then returns 1.
            return 1;
        });
		return rValue;
	}
	
	
	public string LabelCostOfTeam(int TeamID){
		return Teams[TeamID.ToString()].Cost.ToString();
	}
	/// <summary>
	/// On the Quest page the box counts as over capacity only past SlotMax. Elsewhere, reaching
	/// SlotMax is already enough. With SlotMax 100 and 100 units, the Quest page gives false and
	/// every other page gives true. A null Navigation.instance takes the non-quest branch.
	/// </summary>
	public bool OverCap { get {
		if(Navigation.instance != null && Navigation.instance.Current == Navigation.GamePage.Quest){
			if(Units.Count > SlotMax){
				return true;
			}
			return false;
		}else{
			if(Units.Count < SlotMax){
				return false;
			}
			return true;
		}
		
	}}
	
    /// <summary>
    /// Formats the count as "owned/max", for example "87/100".
    /// </summary>
    public string LabelUnitSlot {
        get
        {
            string rValue = Units.Count.ToString();
			rValue += "/" + SlotMax.ToString();
			return rValue;
        }
    }
    public int CostOfTeam(int TeamID)
    {
        return Teams[TeamID.ToString()].Cost;
    }
	/// <summary>
	/// Writes one slot locally. The team must exist and position must be inside its slot list,
	/// otherwise this throws. Nothing is sent to the server here, and PostTeamData is what
	/// serializes the change.
	/// </summary>
	public void TeamEdit(int team,int position,int? storage_id){
		if(storage_id.HasValue){
			Teams[team.ToString()].TeamUnitStorageID[position] = storage_id.Value;
		}else{
			Teams[team.ToString()].TeamUnitStorageID[position] = null;
		}
	}
	/// <summary>
	/// Counts every owned copy of a master ID, favorites included.
	/// </summary>
	public int CountID(int ID){
		int Count = 0;
		foreach(var Key in Units.Keys){
			if(Units[Key].ID == ID)Count++;
		}
		return Count;
	}
	/// <summary>
	/// Unlike CountID, this skips favorites and any copy whose storage ID is in Exclude. Exclude
	/// must not be null.
	/// </summary>
	public int CountExclude(int ID,List<int> Exclude){
		int Count = 0;
		foreach(var Key in Units.Keys){
			if(Units[Key].IsFavorite){
				continue;
			}
			if(Units[Key].ID == ID){
				if(Exclude.Contains(Units[Key].StorageID)){
					continue;
				}
				Count++;
			}
		}
		return Count;
	}
	/// <summary>
	/// Collects the storage IDs placed in any team, each one only once, so a unit placed in two
	/// teams appears a single time.
	/// </summary>
	public List<int> UnitsMounted { get { 
			List<int> rValue = new List<int>();
			foreach(var Key in Teams.Keys){
				for(int i=0;i<Teams[Key].TeamUnitStorageID.Count;i++){
					if(Teams[Key].TeamUnitStorageID[i] != null){
						if(!rValue.Contains(Teams[Key].TeamUnitStorageID[i].Value)){
							rValue.Add(Teams[Key].TeamUnitStorageID[i].Value);
						}
					}
				}
			}
			return rValue;
		}
	}
	/// <summary>
	/// Lists the storage IDs of equipment in use: the character's weapon, armor and pet, then each
	/// unit's weapon and armor (where -1 means none). Unlike EquipedItem, repeats are kept.
	/// </summary>
	public List<int> EquipedList { get {
		List<int> rConvert = new List<int>();
		#region Character Equipment
		if(GameManager.instance.UserObj.Character.WeaponStorageID != null)
		{
			rConvert.Add(GameManager.instance.UserObj.Character.WeaponStorageID.Value);
		}
		if(GameManager.instance.UserObj.Character.ArmorStorageID != null)
		{
			rConvert.Add(GameManager.instance.UserObj.Character.ArmorStorageID.Value);
		}
		if(GameManager.instance.UserObj.Character.PetStorageID != null)
		{
			rConvert.Add(GameManager.instance.UserObj.Character.PetStorageID.Value);
		}
		#endregion
		foreach(var Key in Units.Keys){
			if(Units[Key].WeaponStorageID > -1){ //weapon always -1 if unequiped
				rConvert.Add(Units[Key].WeaponStorageID);
			}
			if(Units[Key].ArmorStorageID  > -1){ //armor always -1 if unequiped
				rConvert.Add(Units[Key].ArmorStorageID);
			}
		}
		return rConvert;
	}}
	
	public bool mountedToTeam(int StorageID){
		foreach(var Key in Teams.Keys){
			if(Teams[Key].isTeamMember(StorageID)) return true;
		}
		return false;
	}
	/// <summary>
	/// Counts the unlock entries whose ShowDoQuest flag is set.
	/// </summary>
	public int CountUnitQuest(){
		int Count = 0;
		foreach(var Key in Unlocks.Keys){
			if(Unlocks[Key].ShowDoQuest) Count++;
		}
		return Count;
	}
	
	/// <summary>
	/// Hides both objects first, then shows at most one of them. Nothing is shown unless the unit's
	/// master data has quests, a progress record exists, and Current is below Max. When ShowDoQuest
	/// is set, the button is shown. Otherwise obj is shown, and its second child's label gets the
	/// level requirement of quest number Current, in red.
	/// </summary>
	public void setQuestRequire(GameObject obj,GameObject button,int UnitID){
		Utils.Hide(new GameObject[]{obj,button});
		if(GameManager.instance.UnitData.get(UnitID).Quest.Length > 0 && Quests.ContainsKey(UnitID.ToString()) && Quests[UnitID.ToString()].Current < Quests[UnitID.ToString()].Max){
			// Reads the unlock through GameManager.instance.UserObj.OUnit rather than this
			// instance, and throws if that unit has no unlock entry.
			if(GameManager.instance.UserObj.OUnit.Unlocks[UnitID.ToString()].ShowDoQuest){
				if(button != null) Utils.Show(button.gameObject);	
			}else{
				Utils.Show(obj);
                var go = obj.transform.GetChild(1).GetComponent<UILabel>();
                go.text = Localization.Get("lv") + GameManager.instance.UnitData.ByID[UnitID.ToString()].Quest[Quests[UnitID.ToString()].Current].RequireLevel.ToString();
                go.color = Color.red;
			}
		}
	}
	
}
/// <summary>
/// Reads dungeon progress in a single key spelling. Drop always has four lists, filled from drop_0
/// through drop_3.
/// </summary>
public class DungeonMode { 
	public BetterList<int> GroupUnlocked;
	public BetterList<int> Unlocked;
	public BetterList<int> Completed;
	public BetterList<int> BonusPicked;
	public BetterList<int>[] Drop;
	public DungeonMode(JSONNode data){
		GroupUnlocked = new BetterList<int>();
		for(int i=0;i<data["group_unlock"].AsArray.Count;i++){
			GroupUnlocked.Add(data["group_unlock"][i].AsInt);
		}
		Unlocked = new BetterList<int>();
		for(int i=0;i<data["unlock"].AsArray.Count;i++){
			Unlocked.Add(data["unlock"][i].AsInt);
		}
		Completed = new BetterList<int>();
		for(int i=0;i<data["complete"].AsArray.Count;i++){
			Completed.Add(data["complete"][i].AsInt);
		}
		BonusPicked = new BetterList<int>();
		for(int i=0;i<data["bonus_pick"].AsArray.Count;i++){
			BonusPicked.Add(data["bonus_pick"][i].AsInt);
		}
		Drop = new BetterList<int>[4];
		for(int i=0;i<Drop.Length;i++){
			Drop[i] = new BetterList<int>();
			for(int d=0;d<data["drop_" + i.ToString()].AsArray.Count;d++){
				Drop[i].Add(data["drop_" + i.ToString()][d].AsInt);
			}
		}
	}
}
/// <summary>
/// Player dungeon progress. Each list accepts either an "a_"-prefixed key or a bare key, and the
/// prefixed one wins when both are present. If neither spelling exists, the list stays empty, while
/// Drop entries stay null and GroupUnlocked stays null.
/// </summary>
public class Dungeon {
	public BetterList<int> Unlocks;
	public BetterList<int> Completes;
	public BetterList<int> BonusPicked;
	public BetterList<int>[] Drop;
	public int MaxDungeonID;
	public int MaxDungeonGroupID;
	
	public Dungeon HardMode;

	public BetterList<int> GroupUnlocked = null;

	public Dungeon(JSONNode data){
		Unlocks = new BetterList<int>();
		// A missing key compares equal to null in SimpleJSON, and that is what lets these checks
		// choose whichever spelling is present.
		if(data["a_unlocked"] != null){
			for(int i=0;i<data["a_unlocked"].AsArray.Count;i++){
				Unlocks.Add(data["a_unlocked"][i].AsInt);
			}
		}else if(data["unlock"] != null){
			for(int i=0;i<data["unlock"].AsArray.Count;i++){
				Unlocks.Add(data["unlock"][i].AsInt);
			}
		}
		Completes = new BetterList<int>();
		if(data["a_completed"] != null){
			for(int i=0;i<data["a_completed"].AsArray.Count;i++){
				Completes.Add(data["a_completed"][i].AsInt);
			}
		}else if(data["complete"] != null){
			for(int i=0;i<data["complete"].AsArray.Count;i++){
				Completes.Add(data["complete"][i].AsInt);
			}
		}
		Drop = new BetterList<int>[4];
		// In the a_drop form, each of the four entries is itself an array of ints.
		if(data["a_drop"] != null){
			for(int i=0;i<Drop.Length;i++){
				Drop[i] = new BetterList<int>();
				for(int d=0;d<data["a_drop"][i].AsArray.Count;d++){
					Drop[i].Add(data["a_drop"][i][d].AsInt);
				}
			}
		}else if(data["drop_0"] != null){
			for(int i=0;i<Drop.Length;i++){
				Drop[i] = new BetterList<int>();
				for(int d=0;d<data["drop_" + i.ToString()].AsArray.Count;d++){
					Drop[i].Add(data["drop_" + i.ToString()][d].AsInt);
				}
			}
		}
		BonusPicked = new BetterList<int>();
		if(data["a_bonus_picked"] != null){
			for(int i=0;i<data["a_bonus_picked"].AsArray.Count;i++){
				BonusPicked.Add(data["a_bonus_picked"][i].AsInt);
			}
		}else if(data["bonus_pick"] != null){
			for(int i=0;i<data["bonus_pick"].AsArray.Count;i++){
				BonusPicked.Add(data["bonus_pick"][i].AsInt);
			}
		}
		
		if (data["group_unlock"] != null)
		{
			GroupUnlocked = new BetterList<int>();
			for (int i = 0; i < data["group_unlock"].AsArray.Count; i++)
			{
				GroupUnlocked.Add(data["group_unlock"][i].AsInt);
			}
		}
		
		MaxDungeonID = data["max_dungeon_id"].AsInt;
		MaxDungeonGroupID = data["max_dungeon_group_id"].AsInt;
		//Hard Data
		if(data.AsObject.Keys.Contains("mode") && data["mode"].AsObject.Keys.Contains("hard") && data["mode"]["hard"].Count > 0){
			HardMode = new Dungeon(data["mode"]["hard"]);
		}else{
			HardMode = null;
		}
	}
	public void UpdateUnlocks(JSONNode data){
		Unlocks = new BetterList<int>();
		for(int i=0;i<data.AsArray.Count;i++){
			Unlocks.Add(data[i].AsInt);
		}
	}
	public void UpdateComplete(JSONNode data){
		Completes = new BetterList<int>();
		for(int i=0;i<data.AsArray.Count;i++){
			Completes.Add(data[i].AsInt);
		}
	}
	public void UpdateBonusPick(JSONNode data){
		BonusPicked = new BetterList<int>();
		for(int i=0;i<data.AsArray.Count;i++){
			BonusPicked.Add(data[i].AsInt);
		}
	}
	/// <summary>
	/// Unlike the constructor, the array length comes from the data rather than being fixed at
	/// four. An entry may be an array or an object, and for an object only its values are kept, not
	/// its keys.
	/// </summary>
	public void UpdateDrop(JSONNode data){
		Drop = new BetterList<int>[data.AsArray.Count];
		for(int i=0;i<data.AsArray.Count;i++){
			Drop[i] = new BetterList<int>();
			if(data[i].AsArray != null){
				foreach(var item in data[i].AsArray){
					Drop[i].Add(item.AsInt);
				}
			}else if(data[i].AsObject != null){
				foreach(string key in data[i].AsObject.Keys){
					Drop[i].Add(data[i][key].AsInt);
				}
				
			}
		}
	}
	public Dungeon get(){
		return get(false);
	}
	/// <summary>
	/// Ignores the instance it is called on and returns the user's dungeon from GameManager: the
	/// hard-mode copy when the quest mode is HARD and normal mode is not forced. That copy can be
	/// null.
	/// </summary>
	public Dungeon get(bool isForceNormal){
		if(!isForceNormal && GameManager.instance.QuestMode == GlobalEnum.QuestMode.HARD){
			return GameManager.instance.UserObj.Dungeon.HardMode;
		}else{
			return GameManager.instance.UserObj.Dungeon;
		}
	}
	public bool isUnlock(int id){return Unlocks.Contains (id);}
	public bool isComplete(int id){ return Completes.Contains(id);}
}
/// <summary>
/// ID is assigned from AsInt, so it is never null after construction.
/// </summary>
public class Reward {
	public GlobalEnum.RewardType Type;
	public int? ID;
	public int Count;
	public Reward(JSONNode data){
		Type = GlobalEnum.RewardTypeExtensions.Parse(data["type"].AsString);
		ID = data["id"].AsInt;
		Count = data["count"].AsInt;
				
	}
	/// <summary>
	/// Fills the label and exactly one picture widget, clearing the other, so a reused widget does
	/// not keep an old icon.
	/// </summary>
	public void SetInfo(UILabel lbl,UISprite sprite,UI2DSprite s2d){
		switch(Type){
		case GlobalEnum.RewardType.MONEY	:
		case GlobalEnum.RewardType.STARDUST 	:
		case GlobalEnum.RewardType.POINT	:
		case GlobalEnum.RewardType.HONOR_POINT:
		case GlobalEnum.RewardType.PEARL:
		case GlobalEnum.RewardType.ARENA_GEM:
			
			sprite.spriteName = GlobalEnum.RewardTypeExtensions.SpriteName(Type);
			// "n0" adds group separators, and the Arabic thousands separator is swapped for a
			// comma. A count of 12345 becomes "12,345" followed by the type's postfix.
			lbl.text = Count.ToString("n0").Replace("٬",",") + GlobalEnum.RewardTypeExtensions.PostFix(Type);
			s2d.sprite2D = null;
			break;
		case GlobalEnum.RewardType.UNIT :
			UnitData rUnit = GameManager.instance.UnitData.get(ID.Value);
			s2d.sprite2D = IconManager.instance.Get(rUnit.CodeName,"unit");
			lbl.text = rUnit.Name;
			sprite.spriteName = string.Empty;
			break;
		case GlobalEnum.RewardType.INVENTORY :
			ItemData rItem = GameManager.instance.ItemData.get(ID.Value);
			s2d.sprite2D = IconManager.instance.Get(rItem.Codename,"item");
			lbl.text = rItem.Name + " x" + Count; 
			sprite.spriteName = string.Empty;
			break;
		case GlobalEnum.RewardType.ENHANCER :
			sprite.spriteName = GlobalEnum.RewardTypeExtensions.SpriteName(Type);
			lbl.text = GlobalEnum.RewardTypeExtensions.PostFix(Type) + " x" + Count;
			s2d.sprite2D = null;
			break;
		default:
			Debug.LogError("Cannot find Arena Reward type: " + Type.ToString());
			break;											
		}
	}
}

/// <summary>
/// A login-bonus entry. When it carries a popup, the local time of day in seconds is stored in
/// PlayerPrefs for NextNotificationTime.
/// </summary>
public class DailyBonus{
	public int Day;
	public string Type;
	public bool Popup;
	public DailyBonus(JSONNode data){
		Day = data["day"].AsInt;
		Type = data["type"].AsString;
		Popup = data["popup"].AsBool;
		if(Popup) PlayerPrefs.SetInt("LastLoginBonusPopup",(int)(DateTime.Now.TimeOfDay.TotalSeconds));
	}
	/// <summary>
	/// Computes seconds from now until a reset at 11:00 local time (39600 s), using the time of day
	/// stored at the last popup, where a missing value reads as 0. Example: after a popup at 15:00
	/// (54000 s), read at that same moment, the result is 86400 - (54000 - 39600) = 72000 s. After
	/// a popup at 09:00 (32400 s), it is 86400 + (39600 - 32400) = 93600 s.
	/// </summary>
	public int NextNotificationTime { get {
		int LBTS = PlayerPrefs.GetInt("LastLoginBonusPopup");
		TimeSpan ResetDaily = new TimeSpan(11,0,0);
		if(LBTS > ResetDaily.TotalSeconds){
			return (int)(new TimeSpan(1,0,0,0).TotalSeconds - (DateTime.Now.TimeOfDay.TotalSeconds - ResetDaily.TotalSeconds));
		}else{
			return (int)(new TimeSpan(1,0,0,0).TotalSeconds + (ResetDaily.TotalSeconds - DateTime.Now.TimeOfDay.TotalSeconds));
		}
	}}
}
public class Offer {
	public double Expired;
	public OfferType Type;
	public string Label;
	public int Group;
	public string Step;
	public JSONClass DB;
	public enum OfferType:int{None,Discount,Bonus,Event}
	/// <summary>
	/// A null data gives an offer with Expired 0 and type Discount. DB is read from dataDB in both
	/// branches, so dataDB must not be null. Group is never assigned here.
	/// </summary>
	public Offer (JSONNode data,JSONNode dataDB){
		if(data == null){
			Expired = 0;
			Type = TypeParse("discount");
			Label = string.Empty;
			Step = string.Empty;
		}else{
			Expired = data["expired"].AsDouble;
			Type = TypeParse(data["type"].AsString);
			Label = data["label"].AsString;
			Step = data["step"].AsString;
		}
		DB = dataDB.AsObject;
	}
	/// <summary>
	/// Expired and Utils.Timestamp() are compared directly, so both must use the same time unit.
	/// TimeLeft becomes negative once the offer has ended.
	/// </summary>
	public bool isEnable { get { return Utils.Timestamp() < Expired;}}
	public double TimeLeft { get { return Expired - Utils.Timestamp();}}
	/// <summary>
	/// Refreshes only the server-driven fields. DB keeps the value it was given in the constructor.
	/// </summary>
	public void Update(JSONNode data){
		Expired = data["expired"].AsDouble;
		Type = TypeParse(data["type"].AsString);
		Label = data["label"].AsString;
		Step = data["step"].AsString;
	}
	/// <summary>
	/// Any string not listed maps to None.
	/// </summary>
	private OfferType TypeParse(string type){
		switch(type){
		case "discount" : return OfferType.Discount;
		case "bonus" : return OfferType.Bonus;
		case "event" : return OfferType.Event;
		default : return OfferType.None;			
		}
	}
}
public class Gifts {
	
	public Dictionary<int,Gift> ByID = new Dictionary<int, Gift>();
	public class Gift{
		public int ID;
		public Reward Reward;
		public string From;
		public DateTime Created;
		public DateTime? Expired;
		/// <summary>
		/// created_at must parse, or the constructor throws. A missing or unparseable expired_at is
		/// caught and stored as null.
		/// </summary>
		public Gift(JSONNode data){
			ID = data["id"].AsInt;
			Reward = new Reward(data["gift"]);
			From = (string)data["from"];
			Created = DateTime.Parse(data["created_at"]);
			try {
				Expired = DateTime.Parse(data["expired_at"]);
			} catch {
				Expired = null;
			}
		}
	}
	/// <summary>
	/// A repeated gift id makes Add throw here, whereas UpdateGift skips repeats and keeps the
	/// first entry.
	/// </summary>
	public Gifts(JSONNode data){
		ByID.Clear();
		if(data != null){
			JSONArray Array = data.AsArray;
			if(Array != null){
				for(int i=0;i<Array.Count;i++){
					ByID.Add(Array[i]["id"].AsInt, new Gift(Array[i]));
				}
			}
		}
	}
	public void UpdateGift(JSONNode data){
		ByID.Clear();
		if(data != null){
			JSONArray Array = data.AsArray;
			if(Array != null){
				for(int i=0;i<Array.Count;i++){
					if(!ByID.ContainsKey(Array[i]["id"].AsInt)){
						ByID.Add(Array[i]["id"].AsInt, new Gift(Array[i]));
					}
				}
			}
		}
	}
}

/// <summary>
/// Keeps the raw JSON arrays as they arrived instead of copying them into int lists.
/// </summary>
public class Events {

	public SimpleJSON.JSONArray Unlock;
	public SimpleJSON.JSONArray Complete;
	
	public Events(SimpleJSON.JSONNode data) {
		Unlock = data["unlock"].AsArray;
		Complete = data["complete"].AsArray;
	}
}	
