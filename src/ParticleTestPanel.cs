/*
 * Previews particle prefabs from a fixed name list. Start loads the first, Prev and Next step
 * through it, and Search builds clickable result items whose click loads that name. Each load
 * updates the label and calls Play, which destroys any shown instance, stops the previous run,
 * spawns the prefab and removes it after its duration. Names in multiSizeParticles load from a
 * low- or high-texture folder chosen by device memory.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ParticleTestPanel : MonoBehaviour {

  public Transform ParticleContainer;
  public UIInput SearchInput;
  public UIGrid SearchResultGrid;
  public UILabel CurrentParticleLabel;
  public UIButton PlayButton;
  public UIButton PrevButton;
  public UIButton NextButton;

  private int currentIndex = 0;
  /// <summary>
  /// Kept so Play can stop the previous run; left running, its delayed Destroy would hit the newly
  /// loaded particle, since both read currentParticle.
  /// </summary>
  private Coroutine playCoroutine = null;
  private GameObject currentParticle;

  private List<string> particles = new List<string>() {
    "2D_AirExplode_02", "2D_Buff_01", "2D_Buff_02", "2D_Buff_04", "2D_charge_dark", "2D_charge_fire", "2D_charge_holy", "2D_charge_light", "2D_charge_nature", "2D_charge_none", "2D_charge_thunder", "2D_charge_water", "2D_FireHit_01", "2D_Firework_01", "2D_Firework_01_triple", "2D_GroundExplode_04", "2D_GroundExplode_04_nosound", "2D_GroundExplode_04_rand", "2D_Hit_01", "2D_Hit_01_big", "2D_Hit_02", "2D_Hit_02_big", "2D_Hit_02_nosound", "2D_Hit_02_rand", "2D_Hit_03", "2D_Hit_03_big", "2D_Hit_04", "2D_Hit_04_big", "2D_Hit_05", "2D_Hit_05_big", "2D_Hit_06", "2D_Hit_06_big", "2D_Hit_07", "2D_Hit_07_big", "2D_Hit_08", "2D_Hit_08_big", "2D_LightHit_01", "2D_LightMagic_01", "2D_PickItem_02", "2D_PickItem_05", "2D_Recovery_02", "2D_Recovery_03", "2D_WaterHit_01_Big", "2D_WaterMagic_01", "2D_WaterMagic_01_wave", "2D_WaterMagic_03", "2D_WindHit_01", "absolute zero", "AirProjectileSmall", "AirProjectileSmallImpact", "arcaneExplosionBase", "arcaneMissileBase", "arcaneMissileBaseGreen", "aura2", "aura2red", "bang", "biteBase", "BloodEffect", "chant1music", "ChaosMissile", "clawBase", "crack_lv2", "crack_lv3", "damage", "darkFlare", "demoEffect-prototype", "demoEffect", "EarthProjectileSmall", "EarthProjectileSmallImpact", "explosion1", "explosion4", "explosion5", "fireBreathBase_p1", "fireBreathBase_p2", "fireBreathBaseDark_p1", "fireBreathBaseDark_p2", "fireBreathBasePoison_p1", "fireBreathBasePoison_p2", "FireProjectileSmall", "FireProjectileSmallImpact", "flare3", "flare4", "flare5", "flare_lv1", "flash2", "flash2_all", "flashA", "flashImpact", "FrostProjectileSmall", "FrostProjectileSmallImpact", "glow3", "glow3_dark", "glow3_fire", "glow3_light", "glow3_nature", "glow3_thunder", "groundImpact", "groundLightsBaseYellow_p1", "groundLightsBaseYellow_p2", "heailngRitual", "heal_lv1", "healCircle", "holyExplosionBase", "holyExplosionBaseBig", "iceBallBase", "iceExplosionBase", "iceExplosionBaseBig", "LargeBloodEffect", "LightHit_01", "lightningExplosionBase", "lightningExplosionBaseBig", "ME04_Circle01", "ME04_Circle02green_1shot", "ME04_Expo04", "pentagramRitual", "poisonExplosionBase", "poisonFumeBaseBackup", "powerUpA", "powerUpE", "powerUpF", "ray", "rayFall", "ShadowProjectileSmall", "ShadowProjectileSmallImpact", "ShadowRedProjectileSmall", "ShadowRedProjectileSmallImpact", "shock2", "shotThander_p1", "shotThander_p2", "shotThanderBackup", "Slash03_p1", "Slash03_p2", "Slash09_blue_all", "Slash09_blue_big_p1", "Slash09_blue_big_p2", "Slash09_blue_small", "Slash09_dark_all", "Slash09_dark_big", "Slash09_dark_small", "Slash09_default_all", "Slash09_default_big", "Slash09_default_small", "Slash09_gray_all_p1", "Slash09_gray_all_p2", "Slash09_gray_big", "Slash09_gray_small", "Slash09_gray_small_p1", "Slash09_gray_small_p2", "Slash09_green_all", "Slash09_green_big", "Slash09_green_small", "Slash09_pink_all", "Slash09_pink_big", "Slash09_pink_small", "Slash09_red_all", "Slash09_red_big", "Slash09_red_small", "Slash09_yellow_all", "Slash09_yellow_big", "Slash09_yellow_small", "Spark", "Spark2", "thander_lv1", "thander_lv3", "water_lv2", "water_lv4", "whirlpools", "windCircle1", "windCircle1blue", "WindHit_01", "windImpact"
  };
  private List<string> multiSizeParticles = new List<string>() {
    "aura2", "aura2red", "explosion5", "flare4", "flare5", "flashImpact", "powerUpA", "Slash03"
  };


  void Start() {
    LoadParticle(0);
  }

  /// <summary>
  /// Rebuilds the results on every call; an empty query leaves the grid empty. Matching is a
  /// case-insensitive substring test, so "hit" lists both "2D_Hit_01" and "LightHit_01".
  /// </summary>
  public void Search() {
    GameObject obj = Resources.Load<GameObject>("BattleTest/SearchResultItem");
    Utils.ClearGrid(SearchResultGrid);
    if (!string.IsNullOrEmpty(SearchInput.value)) {
      foreach (string particle in particles) {
        if (particle.ToLower().Contains(SearchInput.value.ToLower())) {
          GameObject copy = Instantiate(obj) as GameObject;
          // The item's name carries the particle name, which LoadFromObj reads back.
          copy.name = particle;
          SearchResultGrid.AddChild(copy.transform);
          copy.transform.localScale = Vector3.one;
          copy.transform.GetChild(0).GetComponent<UILabel>().text = particle;
          UIOnClick onClick = copy.GetComponent<UIOnClick>();
          // The click calls LoadFromObj by name with the item itself as argument, which is how
          // that private method is reached.
          onClick.onClick.Set(this, "LoadFromObj");
          onClick.Parameters = new UnityEngine.Object[]{copy};
        }
      }
    }
  }

  private void LoadFromObj(GameObject obj) {
    LoadParticle(obj.name);
  }

  private void LoadParticle(string particle) {
    // Unknown names are logged and leave the current particle playing.
    if (particles.Contains(particle)) {
      LoadParticle(particles.IndexOf(particle));
    } else {
      Debug.LogError("Cannor find particle: " + particle);
    }
  }

  /// <summary>
  /// The index isn't range-checked here; Prev and Next wrap it before calling.
  /// </summary>
  private void LoadParticle(int index) {
    currentIndex = index;
    CurrentParticleLabel.text = particles[currentIndex];
    Play();
  }

  public void Play() {
    if (currentParticle) {
      Destroy(currentParticle);
    }
    if (playCoroutine != null) StopCoroutine(playCoroutine);
    playCoroutine = StartCoroutine(playAndWaitUntilFinish());
  }

  /// <summary>
  /// One run spawns under ParticleContainer at its origin and unit scale, waits out the system's
  /// duration, or 5 s for a looping one, then one more frame, and destroys the instance if it still
  /// exists.
  /// </summary>
  private IEnumerator playAndWaitUntilFinish() {
    currentParticle = Instantiate(Resources.Load<GameObject>(getParticlePath(particles[currentIndex]))) as GameObject;
    currentParticle.transform.parent = ParticleContainer;
    currentParticle.transform.localPosition = Vector3.zero;
    currentParticle.transform.localScale = Vector3.one;
    ParticleSystem particleSystem = currentParticle.GetComponent<ParticleSystem>();
    if (particleSystem.loop) {
      yield return new WaitForSeconds(5);
    } else {
      yield return new WaitForSeconds(particleSystem.duration);
    }
    yield return null;
    if (currentParticle) {
      Destroy(currentParticle);
    }
  }

  public void Prev() {
    // Stepping back from 0 wraps to the last name; Next wraps past the end to 0.
    if (--currentIndex < 0) {
      currentIndex = particles.Count-1;
    }
    LoadParticle(currentIndex);
  }

  public void Next() {
    if (++currentIndex >= particles.Count) {
      currentIndex = 0;
    }
    LoadParticle(currentIndex);
  }

  private string getParticlePath(string particleName) {
    if (multiSizeParticles.Contains(particleName)) {
      // Memory is in megabytes and doubled on iOS before the 1536 test: 1024 on iOS counts as 2048
      // and loads high textures, while the same 1024 elsewhere loads low ones.
      int memory = SystemInfo.systemMemorySize * (ConfigGame.deviceType == "ios"?2:1);
      if (memory <= 1536) {
        return "Battle/Particles/LowTexture/" + particleName;
      } else {
        return "Battle/Particles/HighTexture/" + particleName;
      }
    }
    // Names not in multiSizeParticles load from the shared folder.
    return "Battle/Particles/" + particleName;
  }

}
