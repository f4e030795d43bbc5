/*
 * Runs one battle turn: choosing targets, turning each unit's chosen state into a JSON action
 * list, then passing player, enemy and wave data to a Lua battle function and reading back the new
 * state and an event log. BattleRun drives the sequence. BattlePrepare and BattleResult run as
 * background tasks through StartCoroutineAsync and jump to the Unity thread only for logging and
 * timeScale. BattleLuaCall runs between them on the main coroutine. playerData and enemyData are
 * replaced after every call, while inputPlayerData and inputEnemyData keep the pre-call copy that
 * the HP callbacks read during log playback. The remaining methods refresh NGUI HP/MP bars, enemy
 * slot mapping, overkill display and per-turn targeting and scale.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CielaSpike;
using SimpleJSON;

public partial class BattleManager : MonoBehaviour
{

	/// <summary>
	/// Lights the selection marker, the first child of "Background", on the chosen enemy's HP bar.
	/// A boss uses the boss container; other enemies use EnemyHP indexed by their SlotIndex. Every
	/// other enemy unit is deselected.
	/// </summary>
	public void TargetSet(int position) { // เลือกศัตรูที่จะโจมตี
		UnselectedAllEnemy ();
		CurrentTargetPosition = position;
		for (var i = 0; i < EnemyUnits.Count; i++) {
			if (i == CurrentTargetPosition) {
				// SlotIndex is either "boss" or a numeric string, assigned by
				// UpdatePlayerResources on init or when a wave is passed.
				if((string)enemyData ["army"] [i] ["SlotIndex"] == "boss"){
					Utils.Show(BossHPContainer.transform.FindChild ("Background").GetChild(0).gameObject);
				}else{
					Utils.Show(EnemyHP[enemyData ["army"] [i] ["SlotIndex"].AsInt].transform.FindChild ("Background").GetChild(0).gameObject);
				}
			}else{
				EnemyUnits[i].Select (false);
			}
		}
	}

	public void TargetUnset() { // เลือกศัตรูยกเลิกเป้าหมาย?
		UnselectedAllEnemy ();
		CurrentTargetPosition = -1;
	}

	/// <summary>
	/// Hides the marker on the boss bar and on six EnemyHP slots, so EnemyHP must hold at least six
	/// entries.
	/// </summary>
	private void UnselectedAllEnemy () { // เลือกศัตรูให้ไม่ถูกเลือก
		Utils.Hide (BossHPContainer.transform.FindChild ("Background").GetChild(0).gameObject);
		for (var i = 0; i < 6; i++) {
			Utils.Hide (EnemyHP [i].transform.FindChild("Background").GetChild(0).gameObject);
		}
	}


	/// <summary>
	/// Order matters: ally actions go into playerData and aAction first, enemy actions into
	/// enemyData next, then dragging is blocked and the Lua "commence" call starts.
	/// </summary>
	public void OnCommence () { // เริ่มบัญชาการ

		itemContainer.UsedCountClear ();
		CurrentTurnState = TurnState.WAIT;

		int i;
		var ActionArray = new JSONArray ();
		for (i = 0; i < DragableUnits.Count; i++) {
			// Defence flag is cleared for every ally each turn and set again only for units in
			// GUARD.
			AllyUnits [i].spriteHelper.isDef = false;
			var Action = new JSONClass ();
			switch (DragableUnits[i].battleState) {
			case GlobalEnum.BattleState.GUARD:
				Action.Add ("action", "defend");
				// In arena or friend battles guarding has a per-unit quota; once it reaches zero
				// the active guard icon is swapped for the inactive one.
				if(isVersusPlayer){
					GuardQuota[i]--;
					if(GuardQuota[i] <= 0){
						Utils.Hide(DragableUnits[i].GuardInActive1);
						Utils.Show(DragableUnits[i].GuardInActive0);
					}				
				}
				AllyUnits [i].spriteHelper.isDef = true;
				break;
			case GlobalEnum.BattleState.SKILL:
				Action.Add ("action", "skill");
				Action.Add ("order", DragableUnits[i].SkillOrderLabel.text);
				// A unit's own target wins over the shared target; when both are -1, no "target"
				// key is sent.
				if(AllyUnits [i].CurrentTargetPosition != -1){
					Action.Add ("target", AllyUnits [i].CurrentTargetPosition.ToString ());
				}else if (CurrentTargetPosition != -1) {
					Action.Add ("target", CurrentTargetPosition.ToString ());
				}
				break;
			case GlobalEnum.BattleState.CHARGE:
				
				// A charging unit sends a skill only when its skill order label is shown and has
				// been assigned (not "?"); otherwise it attacks.
				if(DragableUnits[i].SkillOrder.activeInHierarchy && DragableUnits[i].SkillOrderLabel.text != "?"){
					Action.Add ("action", "skill");
					Action.Add ("order", DragableUnits[i].SkillOrderLabel.text);
				}else{
					Action.Add ("action", "attack");
				}
				if(AllyUnits [i].CurrentTargetPosition != -1){
					Action.Add ("target", AllyUnits [i].CurrentTargetPosition.ToString ());
				}else if (CurrentTargetPosition != -1) {
					Action.Add ("target", CurrentTargetPosition.ToString ());
				}
				break;
				
			case GlobalEnum.BattleState.ATTACK:
			default:
				
				Action.Add ("action", "attack");
				if(AllyUnits [i].CurrentTargetPosition != -1){
					Action.Add ("target", AllyUnits [i].CurrentTargetPosition.ToString ());
				}else if (CurrentTargetPosition != -1) {
					Action.Add ("target", CurrentTargetPosition.ToString ());
				}
				break;
			}
			ActionArray.Add (Action);
		}
		playerData.Add ("action", ActionArray);
		aAction.Add("action",ActionArray);

		var EnemyActionArray = new JSONArray ();

		int numOfSkill = 0;
		for (i = 0; i < enemyData["army"].AsArray.Count; i++) {
			// An enemy uses a skill only in versus-player modes, when its slot has data, its MP is
			// full and it has active skills. Orders count up across the army, so if enemies 0 and
			// 2 qualify they get orders "1" and "2" and enemy 1 attacks.
			if(enemyData["army"] [i].AsObject != null && enemyData["army"] [i].AsObject.Count > 0 && enemyData ["army"] [i] ["mp"] ["current"].AsInt >= enemyData ["army"] [i] ["mp"] ["max"].AsInt && isVersusPlayer && enemyData["army"][i]["active_skill"].AsArray != null && enemyData["army"][i]["active_skill"].AsArray.Count > 0) {
				EnemyActionArray.Add(new JSONClass() { 
					{ "action","skill" }, 
					{ "order", (++numOfSkill).ToString() } 
				});
			}else{
				// Empty slots still get an attack entry, which keeps the action array index
				// aligned with the army index.
				EnemyActionArray.Add (new JSONClass () { { "action", "attack" } });
			}
		}
		
		enemyData.Add("action",EnemyActionArray);
		
		for(i = 0 ; i < DragableUnits.Count ; i++){
			DragableUnits [i].Block.SetActive (true);
		}
		StartCoroutine(BattleRun("commence", CurrentTurn, true));
	}
	
	/// <summary>
	/// Each part is copied by serializing and reparsing, so inputPlayerData, inputEnemyData and the
	/// Lua input are separate objects from the live playerData and enemyData that BattleResult
	/// later replaces.
	/// </summary>
	private JSONClass BattlePrepareJson(int turn) { //เตรียมข้อมูลเพื่อเริ่มการต่อสู้
		var _wave = new JSONClass();

		inputPlayerData = JSON.Parse (this.playerData.ToString()).AsObject;
		inputEnemyData = JSON.Parse (this.enemyData.ToString()).AsObject;

		_wave["p1"] = JSON.Parse (this.playerData.ToString()).AsObject;
		_wave["p2"] = JSON.Parse (this.enemyData.ToString()).AsObject;
		_wave["wave"] = JSON.Parse (this.wave.ToString()).AsObject;
		_wave["event"] = this.battleMode;

		// A negative turn leaves the "turn" key out entirely.
		if (turn >= 0) {
			try {
				_wave["turn"] = turn.ToString();
			} catch {
				_wave["turn"].AsInt = turn;
			}
		} 

		// The debug flag is sent as the number 1 or 0, not as a boolean.
		_wave["isDebug"] = new JSONData (IOProxy.IsDebug ? 1 : 0);

		return _wave;
	}
	
	private IEnumerator BattleRun (string functionName, int turn, bool shouldRunLogPrepare) {
		
		IBattleIOProxy ioProxy = IOProxy;
		
		// Seed is the rounded product of elapsed time and a random number in [0,1]. For example,
		// Time.time 12.4 times 0.5 is 6.2, which becomes "6".
		ioProxy.CurrentSeed = Math.Round(Time.time*UnityEngine.Random.Range(0,1f)).ToString();
		// Seed and call type are written into the pending action, which is appended to aBattle and
		// replaced with a fresh object holding an empty item list.
		aAction.Add("seed",IOProxy.CurrentSeed);
		aAction.Add("type",functionName);
		aBattle.Add(aAction);

		aAction = new JSONClass(){{"item",new JSONArray()}};

		Task task;
		
		// Waiting for preparation first is required because BattleLuaCall reads the LuaObject
		// string that BattlePrepare builds.
		this.StartCoroutineAsync(BattlePrepare(functionName,turn), out task);
		yield return StartCoroutine (task.Wait());
		
		// The Lua call runs even when preparation failed; the task error is reported afterwards.
		BattleLuaCall(functionName);

		if(task.State == TaskState.Error){
			BattleSendError(task.Exception,"BattlePrepare_"+functionName);
		}else{
			this.StartCoroutineAsync(BattleResult(shouldRunLogPrepare), out task);
			yield return StartCoroutine (task.Wait());

			if(task.State == TaskState.Error){
				BattleSendError(task.Exception,"BattleResult_"+functionName);
			}else{
				// Log playback starts only after both preparation and result parsing finished
				// without error.
				logRun(0);
			}
		}
	}
	
	/// <summary>
	/// Builds the Lua argument string from the prepared JSON. Debug.Log is called only after
	/// jumping to the Unity thread.
	/// </summary>
	private IEnumerator BattlePrepare (string functionName, int turn) {
		
		/* 
		 * 1. Fixed input as Dictionary: playerData, enemyData, wave, turn...
		 */
		JSONClass data = BattlePrepareJson (turn);
		
		// EncodeObject: Dictionary to Lua string
		LuaObject = JsonToLuaObject(data);
		if(IOProxy.IsDebug && LogBattleLuaInput){
			yield return Ninja.JumpToUnity;
			Debug.Log ("Lua Input P1: "+data ["p1"].ToString());
			Debug.Log ("Lua Input P2: "+data ["p2"].ToString());
			Debug.Log ("Lua Object: seedSet("+IOProxy.CurrentSeed+") | "+ functionName +": " + LuaObject);
			yield return Ninja.JumpBack;
		}
		
		yield return null;
	}

	/// <summary>
	/// Seeds the Lua random generator, then stores the function's return value in the Lua global
	/// "res". A trace of each call is appended to LuaLog, labelled with wave and 1-based turn; wave
	/// 2 with CurrentTurn 3 gives "[W:2/ T:4] ", and initWave omits the turn.
	/// </summary>
	private void BattleLuaCall (string functionName) {
		
		try{
			LuaLog += "[W:"+CurrentWave+(functionName == "initWave" ? string.Empty : "/ T:" + (CurrentTurn+1))+"] " +
				"seedSet("+IOProxy.CurrentSeed+"); "+functionName+"("+LuaObject+")          ||||||||||          ";

			IOProxy.Lua.luaState.doString ("seedSet("+IOProxy.CurrentSeed+")","seedSet_"+functionName);
			IOProxy.Lua.luaState.doString ("res = " + functionName + "(" + LuaObject + ")",functionName);
		} catch (Exception e) {
			BattleSendError(e,functionName);
		}

		// Read outside the try, so it takes whatever "res" holds even after a failed call.
		LuaResultJsonString = (string)IOProxy.Lua.luaState["res"];
	}

	/// <summary>
	/// Reports the exact seed and call string, the dungeon key and id, the battle mode and the
	/// accumulated LuaLog, along with a localized restart message.
	/// </summary>
	private void BattleSendError (Exception e, string functionName) {
		Utils.SendErrorToServer (
			"seedSet("+IOProxy.CurrentSeed+"); "+functionName+"("+LuaObject+")",
			Localization.Get("error_default_restart"),e,
			new JSONClass () {
				{DungeonEnterKey,DungeonEnterID},
				{"BattleMode",battleMode}
			}.ToString(),null,LuaLog);
	}
	
	/// <summary>
	/// Replaces playerData, enemyData and CurrentTurn with the Lua output.
	/// </summary>
	private IEnumerator BattleResult (bool shouldRunLogPrepare) {
		/*
		 * 5. See Results (playerData, enemyData)
		 * 
		 */

		LuaResult = JSON.Parse (LuaResultJsonString).AsObject;
		playerData = LuaResult ["p1"].AsObject;
		enemyData = LuaResult ["p2"].AsObject;
		CurrentTurn = LuaResult ["turn"].AsInt;
		
		if(IOProxy.IsDebug && LogBattleLuaInput){
			yield return Ninja.JumpToUnity;

			Debug.Log ("Lua Output P1: " + LuaResult ["p1"].ToString());
			Debug.Log ("Lua Output P2: " + LuaResult ["p2"].ToString());
			Debug.Log ("Lua Output Log: " + LuaResult ["log"].ToString());
			
			yield return Ninja.JumpBack;

		}	

		// When a boss exists, its attack entries in the log are regrouped. buffer maps the log
		// index of each boss attack to its first target position. If a later boss attack, more
		// than one entry away, hits the same target and is not yet marked rearrange, it is marked,
		// removed and inserted at the earlier index, and the scan restarts. The loop ends when a
		// full pass moves nothing. Example: boss attacks at indices 2 and 5 both on position 1;
		// entry 5 moves to index 2 and the old entry shifts to 3, making them adjacent.
		if(LuaResult ["p2"] ["boss_index"].AsInt >= 0){
			bool hit = false;do{
				if(LuaResult["log"].AsArray == null){
					break;
				}
				hit = false;
				var buffer = new Dictionary<int,int>();
				for(int i = 0 ; i < LuaResult["log"].AsArray.Count ; i++){
					JSONNode logg = LuaResult["log"][i];
					if(logg["player"].AsString == "p2" && logg["type"].AsString == "attack" && logg["position"].AsInt == LuaResult ["p2"] ["boss_index"].AsInt){
						foreach(int bufferKey in buffer.Keys){
							if((i-bufferKey) > 1 && buffer[bufferKey] == logg["aAction"][0]["position"].AsInt && !logg["rearrange"].AsBool){
								logg["rearrange"].AsBool = true;
								LuaResult["log"].AsArray.Remove(i);
								LuaResult["log"].AsArray.Insert(bufferKey,logg);
								hit = true;
								break;
							}
						}
						if(hit){
							break;
						}else{
							buffer.Add(i,logg["aAction"][0]["position"].AsInt);
						}
					}
				}
			}while(hit);
		}

		log = LuaResult ["log"].AsArray;
		
		// timeScale may only be set on the Unity thread; playback preparation then continues in
		// the background, and only when there are log entries.
		if(shouldRunLogPrepare && log != null && log.Count > 0){
			yield return Ninja.JumpToUnity;
			Time.timeScale = (float)BattleSpeed;
			yield return Ninja.JumpBack;
			logRunPrepare();
		}
		
		yield return null;
	}

	/// <summary>
	/// Sets each army slot's element icon, then defers the unit images until the asset bundle has
	/// loaded.
	/// </summary>
	public void UpdatePlayerElement(){ // ตั้งค่าธาตุของเพลเยอร์

		string playerElement = "none";
		for (int i = 0; i < playerData["army"].AsArray.Count; i++) {
			if(playerData["army"][i] != null && playerData["army"][i]["element"] != null){
				playerElement = playerData["army"][i]["element"].AsString;
				DragableUnits[i].Element.GetComponent<UISprite>().spriteName = "element_"+playerElement;
			}
		}
		StartCoroutine (WaitForUpdate ());
	}

	private IEnumerator WaitForUpdate ()  // เพิ่ม Coroutine สำหรับอัพเดทแบบรอ
	{
		// Polls once per frame until isBundleLoaded is set.
		while (!isBundleLoaded)
			yield return null;
		UpdatePlayerImage ();
		UpdateEnemyImage ();
	}

	/// <summary>
	/// Shows the thumbnail texture for each army slot that has a codename, then clears waitReserve.
	/// </summary>
	public void UpdatePlayerImage()
	{
		for (int i = 0; i < playerData["army"].AsArray.Count; i++) {
			if(playerData["army"][i] != null && playerData["army"][i]["codename"] != null){
				DragableUnits[i].SetSprite(AllyUnits[i].spriteHelper.Textures["thumbnail"]);
			}
		}
		waitReserve = false;
	}

	/// <summary>
	/// Copies each enemy's icon and nickname into the boss container or the EnemyHP slot given by
	/// its SlotIndex, then clears waitReserve.
	/// </summary>
	public void UpdateEnemyImage()
	{	
		for(int i = 0 ; i < enemyData["army"].AsArray.Count ; i++){
			if(enemyData["army"][i] != null && enemyData["army"][i]["SlotIndex"] != null){
				UI2DSprite sprite;
				if((string)enemyData["army"][i]["SlotIndex"] == "boss"){
					sprite = BossHPContainer.transform.FindChild("UnitImage").GetComponent<UI2DSprite>();
					sprite.sprite2D = EnemyUnits[i].spriteHelper.Textures["icon"];
					BossHPContainer.transform.FindChild("Name").GetComponent<UILabel>().text = Utils.UpperCaseFirst(enemyData["army"][i]["nickname"].AsString);
				}else{	
					sprite = EnemyHP[enemyData["army"][i]["SlotIndex"].AsInt].transform.FindChild("UnitImage").GetComponent<UI2DSprite>();
					sprite.sprite2D = EnemyUnits[i].spriteHelper.Textures["icon"];
					EnemyHP[enemyData["army"][i]["SlotIndex"].AsInt].transform.FindChild("Name").GetComponent<UILabel>().text = Utils.UpperCaseFirst(enemyData["army"][i]["nickname"].AsString);
				}
			}
		}
		waitReserve = false;
	}

	public void UpdatePlayerResources () // อัพเดทข้อมูลผู้เล่น
	{
		UpdatePlayerResources(false,false);
	}

	public void UpdatePlayerResources (bool isInit,bool isPassWave) // อัพเดทข้อมูลผู้เล่น
	{
		UpdatePlayerResources (isInit, isPassWave, true);
	}

	/// <summary>
	/// Refreshes ally HP/MP bars and, when updateEnemy is set, enemy HP bars and slot mapping. Init
	/// or a passed wave reassigns enemy SlotIndex values; other calls keep the stored ones.
	/// </summary>
	public void UpdatePlayerResources (bool isInit,bool isPassWave, bool updateEnemy) // อัพเดทข้อมูลผู้เล่น
	{

		// On init every ally frame is hidden, and only slots with full hp/mp data are shown again.
		if (isInit) {
			for (var i = 0; i < DragableUnits.Count; i++) {
				DragableUnits [i].transform.parent.parent.gameObject.SetActive (false);
			}
		}
		for (var i = 0; i < playerData["army"].AsArray.Count; i++) {

			if(playerData["army"][i] != null && playerData["army"][i]["hp"] != null && playerData["army"][i]["hp"]["current"] != null && playerData["army"][i]["hp"]["max"] != null && playerData["army"][i]["mp"] != null && playerData["army"][i]["mp"]["current"] != null && playerData["army"][i]["mp"]["max"] != null){
				DragableUnits [i].transform.parent.parent.gameObject.SetActive (true);
			
				DragableUnits [i].HPProgressBar.value = playerData ["army"] [i] ["hp"] ["current"].AsFloat / playerData ["army"] [i] ["hp"] ["max"].AsFloat;
				// Units with a max MP of zero or less get an empty, invisible skill bar, which
				// also avoids dividing by zero.
				if(playerData ["army"] [i] ["mp"] ["max"].AsInt <= 0){
					DragableUnits [i].SkillProgressBar.value = 0;
					DragableUnits [i].SkillProgressBar.alpha = 0;
				}else{
					DragableUnits [i].SkillProgressBar.alpha = 1;
					DragableUnits [i].SkillProgressBar.value = playerData ["army"] [i] ["mp"] ["current"].AsFloat / playerData ["army"] [i] ["mp"] ["max"].AsFloat;
				}
				// Units without a charge status have their drag state reset.
				if(playerData["army"][i]["aStatus"]["charge"] == null){
					DragableUnits [i].ResetState(isInit);
				}
			}
		}
		if (updateEnemy) {
			int position = 0;
		    for(var i = 0 ; i < enemyData["army"].AsArray.Count ; i++) {
				if(enemyData["army"][i] != null && enemyData["army"][i]["hp"] != null && enemyData["army"][i]["hp"]["current"] != null && enemyData["army"][i]["hp"]["max"] != null && enemyData["army"][i]["mp"] != null && enemyData["army"][i]["mp"]["current"] != null && enemyData["army"][i]["mp"]["max"] != null){
				
					// The enemy at BossIndex is tagged "boss". Others get consecutive slot
					// numbers, so army [a, boss, c] with BossIndex 1 gives a "0" and c "1".
					if(i == BossIndex){
						if(isInit || isPassWave){
							if(string.IsNullOrEmpty((string)enemyData["army"][i]["SlotIndex"])){
								enemyData["army"][i].Add("SlotIndex","boss");
							}else{
								enemyData["army"][i]["SlotIndex"] = "boss";
							}
						}
						Transform bossInstans = BossHPContainer.transform;
						bossInstans.FindChild("Name").GetComponent<UILabel>().text = Utils.UpperCaseFirst(enemyData["army"][i]["name"].AsString);
						bossInstans.FindChild("Element").GetComponent<UISprite>().spriteName = "element_"+enemyData["army"][i]["element"].AsString;
						bossInstans.FindChild("HPBar").GetComponent<UIProgressBar>().value = enemyData ["army"] [i] ["hp"] ["current"].AsFloat / enemyData ["army"] [i] ["hp"] ["max"].AsFloat;
					}else{
						if(isInit || isPassWave){
							if(string.IsNullOrEmpty((string)enemyData["army"][i]["SlotIndex"])){
								enemyData["army"][i].Add("SlotIndex",position.ToString());
							}else{
								enemyData["army"][i]["SlotIndex"] = position.ToString();
							}
						}else{
							// Outside init, the stored slot is reused, so a bar stays in its slot
							// when earlier enemies are gone.
							position = enemyData["army"][i]["SlotIndex"].AsInt;
						}
						Utils.Show(EnemyHP[position]);
						Transform hpInstan = EnemyHP[position].transform;

						hpInstan.FindChild("Name").GetComponent<UILabel>().text = Utils.UpperCaseFirst(enemyData["army"][i]["nickname"].AsString);
						hpInstan.FindChild("Element").GetComponent<UISprite>().spriteName = "element_"+enemyData["army"][i]["element"].AsString;
						hpInstan.FindChild("HPBar").GetComponent<UIProgressBar>().value = enemyData ["army"] [i] ["hp"] ["current"].AsFloat / enemyData ["army"] [i] ["hp"] ["max"].AsFloat;
						position++;
					}
				}
		    }
			
			// ปรับเปลี่ยน Anchor ใหม่เมื่อเอาบอสออก
			UIWidget enemyHPContainer = EnemyHPContainer.GetComponent<UIWidget>();
			// With a boss, the enemy bar column is anchored below the boss container; without one
			// it takes the boss container's place. Either way it is 80 units tall.
			if(BossIndex > -1){
				enemyHPContainer.topAnchor.Set(BossHPContainer.transform, 0f, 0f);
				enemyHPContainer.bottomAnchor.Set(BossHPContainer.transform, 0f, -80f);
			}else{
				enemyHPContainer.topAnchor.Set(BossHPContainer.transform, 1f, 0f);
				enemyHPContainer.bottomAnchor.Set(BossHPContainer.transform, 1f, -80f);
			}
			enemyHPContainer.ResetAndUpdateAnchors();

			currentSkillOrder = 1;
			
			// ซ่อน HP Bar หากไม่มีสมุนเหลืออยู่ที่ wave 1
			if(CurrentTurn == 0){
				// Only on turn 0 are slots from the first unused position up to six hidden.
				for(int i = position ; i < 6 ; i++){
					Utils.Hide(EnemyHP[i]);
				}
			}
		}

		// The attack and menu buttons are shown only on init.
		if (isInit) {
			AttackButton.Show();
			ShowMenuButton ();
		}
	}


	/// <summary>
	/// Moves a bar by value divided by the pre-call max. For example, max HP 200 and value -50
	/// lowers the HP bar by 0.25. Any ResourceType other than "hp" moves the skill bar.
	/// </summary>
	public void UpdateUnitBattlingResources(int UnitIndex, string ResourceType, float value) // อัพเดทข้อมูลในการต่อสู้ทั้งหมด
	{
		if(inputPlayerData["army"][UnitIndex].AsObject != null && inputPlayerData["army"][UnitIndex].AsObject.Count > 0 && inputPlayerData["army"][UnitIndex][ResourceType] != null && inputPlayerData["army"][UnitIndex][ResourceType]["current"] != null && inputPlayerData["army"][UnitIndex][ResourceType]["max"] != null){
			if(ResourceType == "hp"){
				DragableUnits [UnitIndex].HPProgressBar.value += value/inputPlayerData ["army"] [UnitIndex] [ResourceType] ["max"].AsFloat;
			}else{
				DragableUnits [UnitIndex].SkillProgressBar.value += value/inputPlayerData["army"][UnitIndex][ResourceType]["max"].AsFloat;
			}
		}
	}

	/// <summary>
	/// Classifies from accumulated damage. With max HP 100, damage of 160 gives "overkill" and
	/// damage of 200 gives "megakill".
	/// </summary>
	private string DieType(int position){
		int max = inputEnemyData ["army"] [position]["hp"]["max"].AsInt;
		if (totalDamaged [position] >= max * 2f) {
			return "megakill";
		}else if(totalDamaged[position] >= max * 1.5f){
			return "overkill";
		}
		return "normal";
	}

	public void UpdateEnemyHP(int UnitIndex, float Value) // อัพเดทข้อมูล HP ของศัตรูที่ถูกเรียกใช้ในลักษณะ callback ใน lua อัพเดทให้เท่าค่าที่เข้าใหม่
	{
		UpdateEnemyHP(UnitIndex, Value, false);
	}

	/// <summary>
	/// Changes an enemy's accumulated damage by a Lua-reported HP change and redraws its bar in one
	/// of three bands, playing overkill stamps on crossing a threshold.
	/// </summary>
	public void UpdateEnemyHP(int UnitIndex, float Value, bool isSkill) // อัพเดทข้อมูล HP ของศัตรูที่ถูกเรียกใช้ในลักษณะ callback ใน lua อัพเดทให้เท่าค่าที่เข้าใหม่
	{
		if(inputEnemyData["army"][UnitIndex].AsObject != null && inputEnemyData["army"][UnitIndex].AsObject.Count > 0 && inputEnemyData["army"][UnitIndex]["SlotIndex"] != null && inputEnemyData["army"][UnitIndex]["hp"] != null && inputEnemyData["army"][UnitIndex]["hp"]["current"] != null && inputEnemyData["army"][UnitIndex]["hp"]["max"] != null){
			float MaxHP = inputEnemyData ["army"] [UnitIndex] ["hp"] ["max"].AsFloat;
			var previousDamaged = totalDamaged[UnitIndex];
			// Value is an HP change, so negative values add damage and positive values heal.
			// Damage is clamped at zero: 50 accumulated with Value -30 becomes 80.
			totalDamaged[UnitIndex] = Mathf.Max(totalDamaged[UnitIndex] - (Mathf.RoundToInt(Value)),0);
			
			Transform _hpBar;
			string type = string.Empty;
			if((string)inputEnemyData["army"][UnitIndex]["SlotIndex"] == "boss"){
				type = "boss";
				_hpBar = BossHPContainer.transform.FindChild ("HPBar");
			}else{
				type = "enemy";
				_hpBar = EnemyHP[inputEnemyData["army"][UnitIndex]["SlotIndex"].AsInt].transform.FindChild ("HPBar");
			}
			
			UIProgressBar hpProgress = _hpBar.GetComponent<UIProgressBar>();
			UISprite fill 	= _hpBar.FindChild("Fill").GetComponent<UISprite>();
			
			// Counts as the final boss only when the unit is a boss and the current wave equals
			// the number of waves.
			bool isBossDead = type == "boss" && CurrentWave == aWaveData.Count;
			
			// Example with MaxHP 100: damage 40 gives the normal bar at 0.6; damage 120 gives
			// overkill_1 at 0.4; damage 180 gives overkill_2 at 0.6, capped at 1.
			if(totalDamaged[UnitIndex] < MaxHP){
				fill.spriteName = "battle_"+type+"_hpbar";
				hpProgress.value = (MaxHP - totalDamaged[UnitIndex])/MaxHP;
			}else if(totalDamaged[UnitIndex] < MaxHP * 1.5f){
				fill.spriteName = "battle_"+type+"_hpbar_overkill_1";
				hpProgress.value = (totalDamaged[UnitIndex] - MaxHP)/(MaxHP / 2f);
			}else{
				fill.spriteName = "battle_"+type+"_hpbar_overkill_2";
				hpProgress.value = Mathf.Min(1,(totalDamaged[UnitIndex] - (MaxHP * 1.5f))/(MaxHP / 2f));
				
				float delay = 0;
				// Each stamp plays only on the call that crosses its threshold. When one hit
				// crosses both 1.5x and 2x, the megakill stamp waits one second for the overkill
				// stamp.
				if(previousDamaged < MaxHP * 1.5f){
					if(isBossDead){
						isBossOverkill = true;
					}
					delay = 1;
					StartCoroutine(OverkillAnimate(_hpBar.FindChild("OverkillSprite").gameObject,"1"));
				}
				if(previousDamaged < MaxHP * 2f && totalDamaged[UnitIndex] >= MaxHP * 2f){
					if(isBossDead){
						isBossMegakill = true;
					}
					Utils.DoNextSecs(
						delay,
						()=>{
							StartCoroutine(OverkillAnimate(_hpBar.FindChild("OverkillSprite").gameObject,"2"));
						}
					);
				}
			}
			
			// Death is counted only on the call that first pushes damage to MaxHP or beyond.
			bool isDead = previousDamaged < MaxHP && totalDamaged[UnitIndex] >= MaxHP;
			
			if(isDead && isBossDead && isSkill){
				aCondition.Add("kill_boss_with_skill");
			}
		}
	}

	/// <summary>
	/// Adds damage to the running total and keeps the largest damage-times-hits value. The labels
	/// refresh only when both containers are active.
	/// </summary>
	public void DamageToBossCollect(int damage, int hit){
		TotalDamageToBoss += damage;
		if(MaxDamageToBoss < (damage * hit)){
			MaxDamageToBoss = (damage * hit);
		}
		if(SingleAtkDamageContainer.activeSelf && TotalDamageContainer.activeSelf){
			SingleAtkDamageContainer.GetComponent<UILabel>().text = "Single ATK: "+Utils.NumberFormat(MaxDamageToBoss);
			TotalDamageContainer.GetComponent<UILabel>().text = "Total DMG: "+Utils.NumberFormat(TotalDamageToBoss);
		}
	}
	
	/// <summary>
	/// Stamp starts at triple size, shrinks to normal over 0.25 s, holds, then fades over 0.25 s
	/// after 0.35 s.
	/// </summary>
	private IEnumerator OverkillAnimate(GameObject obj,string type){
		obj.transform.localScale = Vector3.one * 3;
		UISprite sprite = obj.GetComponent<UISprite>();
		sprite.alpha = 1;
		sprite.spriteName = "battle_overkill_"+type;
		TweenScale.Begin(obj,0.25f,Vector3.one).method = UITweener.Method.EaseOut;
		yield return new WaitForSeconds(0.35f);
		TweenAlpha.Begin(obj,0.25f,0).method = UITweener.Method.EaseOut;
	}

	private void ResetEnemyHP(int UnitIndex){ // reset enemy hp values
		ResetEnemyHP(UnitIndex,1f);
	}
	
	/// <summary>
	/// Sets the bar to a remaining fraction and rebuilds the damage counter to match. Value 0 with
	/// max HP 150 gives 150, a full bar of damage. The counter is left unchanged when the slot is
	/// empty in enemyData.
	/// </summary>
	private void ResetEnemyHP(int UnitIndex,float value){ // reset enemy hp values
		Transform _hpBar;
		string type = string.Empty;
		if((string)inputEnemyData["army"][UnitIndex]["SlotIndex"] == "boss"){
			type = "boss";
			_hpBar = BossHPContainer.transform.FindChild ("HPBar");
		}else{
			type = "enemy";
			_hpBar = EnemyHP[inputEnemyData["army"][UnitIndex]["SlotIndex"].AsInt].transform.FindChild ("HPBar");
		}
		_hpBar.FindChild("Fill").GetComponent<UISprite>().spriteName = "battle_"+type+"_hpbar";
		_hpBar.GetComponent<UIProgressBar>().value = value;
		if(enemyData["army"][UnitIndex].AsObject != null && enemyData["army"][UnitIndex].AsObject.Count > 0){
			totalDamaged[UnitIndex] = Mathf.RoundToInt((1-value) * enemyData["army"][UnitIndex]["hp"]["max"].AsFloat);
		}
	}
	
	/// <summary>
	/// Clears all six damage counters and restores every bar to full with its normal sprite.
	/// </summary>
	private void ResetAllEnemyHP(){ // reset enemy hp values
		totalDamaged = new int[6];
		foreach(GameObject hp in EnemyHP){
			Transform _hpBar = hp.transform.FindChild ("HPBar");
			_hpBar.FindChild("Fill").GetComponent<UISprite>().spriteName = "battle_enemy_hpbar";
			_hpBar.GetComponent<UIProgressBar>().value = 1;
		}
		Transform _BHPBar = BossHPContainer.transform.FindChild ("HPBar");
		_BHPBar.FindChild("Fill").GetComponent<UISprite>().spriteName = "battle_boss_hpbar";
		_BHPBar.GetComponent<UIProgressBar>().value = 1;
	}
	
	/// <summary>
	/// Empties the bars of enemies present in the pre-call snapshot but gone from the current data.
	/// </summary>
	private void HideAllEnemyHP(){ // reset enemy hp values
		for (var i = 0; i < 6; i++) {
			if(enemyData["army"][i].AsObject == null || enemyData["army"][i].AsObject.Count <= 0){
				if(inputEnemyData["army"][i].AsObject != null && inputEnemyData["army"][i].AsObject.Count > 0){
					ResetEnemyHP(i,0);
				}
			}
		}
	}

	public void Reset(){
		Reset(false);
	}

	/// <summary>
	/// Clears the shared target when forced or when its enemy slot is empty. Ally target markers
	/// stay only when they point at an occupied slot. Charges at turn 0 are marked ready, and units
	/// are rescaled.
	/// </summary>
	public void Reset(bool isForce){ //รีเซ็ตข้อมูลทั้งหมดหลังตอตี 1 เทิน
		bool isCurrentTargetInRange = false;
		var aliveEnemyPosition = new List<int>();
		
		for (var i = 0; i < EnemyUnits.Count; i++) {
			if(enemyData != null && enemyData["army"][i] != null && enemyData["army"][i].AsObject.Count > 0){
				aliveEnemyPosition.Add(i);
				if(i == CurrentTargetPosition){
					isCurrentTargetInRange = true;
				}
			}
		}

		if(isForce || !isCurrentTargetInRange){
			CurrentTargetPosition = -1;
		}

		// Scale up enemy & ally respectively.
		var c = (1f*ScreenContainer.width/this.gameObject.GetComponent<UIPanel>().width);
		for (var i = 0; i < EnemyUnits.Count; i++) {
			EnemyUnits[i].Select (CurrentTargetPosition == i);
			Utils.setScale(EnemyUnits[i].transform,-c,c,c);
		}

		for (var i = 0; i < AllyUnits.Count; i++) {
			if(isForce){
				AllyUnits[i].TargetUnset();
			}else{
				bool shouldHide = false;
				for (var j = 0; j < aliveEnemyPosition.Count; j++) {
					if(aliveEnemyPosition[j] == AllyUnits[i].CurrentTargetPosition){
						shouldHide = true;
					}
				}
				if(shouldHide){
					AllyUnits[i].TargetShow();
				}else{
					AllyUnits[i].TargetUnset();
				}
			}
			if(playerData != null && playerData ["army"][i]["aStatus"]["charge"][0]["turn"]["current"] != null && playerData ["army"][i]["aStatus"]["charge"][0]["turn"]["current"].AsInt == 0){
				DragableUnits[i].SetChargeReadyToUseSkill();
			}
			Utils.setScale(AllyUnits[i].transform,c,c,c);
		}
	}

	/// <summary>
	/// Arena and friend battles count as versus-player; every other mode does not.
	/// </summary>
	private bool isVersusPlayer {
		get{
			switch (battleMode) {
			case "arena": 
			case "friend": 
				return true;
			default: 
				return false;
			}
		}
	}
	
	/// <summary>
	/// For every UnitStat index, attaches unit data from the army and reserve of the player, the
	/// enemy and each wave. The flag is true only for the player.
	/// </summary>
	public void AttachWaveUnitData(){
		for(int i = 0 ; i < UnitStat.Length ; i++){
			AttachUnitData(i,playerData,"army",true);
			AttachUnitData(i,playerData,"reserve",true);
			AttachUnitData(i,enemyData,"army",false);
			AttachUnitData(i,enemyData,"reserve",false);
			if(aWaveData != null){
				for(int j = 0 ; j < aWaveData.Count ; j++){
					AttachUnitData(i,aWaveData[j].AsObject,"army",false);
					AttachUnitData(i,aWaveData[j].AsObject,"reserve",false);
				}
			}
		}
	}
	
	public void CallLuaInitWave(){
		CallLuaInit(false,true);
	}
}
