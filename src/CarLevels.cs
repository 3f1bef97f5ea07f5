/*
 * Holds per-car stat and upgrade-cost tables parsed from one row of string fields. Each table has
 * 18 entries, laid out as 3 star levels of 6 upgrade steps.
 */
using UnityEngine;

public class CarLevels {
	public string carName;
	public int[] carSpeeds;
	public float[] carAccels;
	public float[] carBoosts;
	public int[] carSpeedsCost;
	public int[] carAccelsCost;
	public int[] carBoostsCost;
	public int blueprintFirstDropLevel;
	
	public CarLevels(){
		Init();
	}
	
	/// <summary>
	/// Expected order is the name, then 18 values each for speeds, accels, boosts, speed costs,
	/// accel costs and boost costs, then the blueprint level: 110 fields in all. A shorter array
	/// throws IndexOutOfRangeException.
	/// </summary>
	public CarLevels(string[] data){
		Init();
		int count = 0;
		carName = data[count++];
		for(int i=0; i<18; i++){
			carSpeeds[i] = int.Parse(data[count++]);
		}
		for(int i=0; i<18; i++){
			// Invariant culture makes "1.5" parse the same whatever the device locale.
			carAccels[i] = float.Parse(data[count++], System.Globalization.CultureInfo.InvariantCulture);
		}
		for(int i=0; i<18; i++){
			carBoosts[i] = float.Parse(data[count++], System.Globalization.CultureInfo.InvariantCulture);
		}
		for(int i=0; i<18; i++){
			carSpeedsCost[i] = int.Parse(data[count++]);
		}
		for(int i=0; i<18; i++){
			carAccelsCost[i] = int.Parse(data[count++]);
		}
		for(int i=0; i<18; i++){
			carBoostsCost[i] = int.Parse(data[count++]);
		}
		blueprintFirstDropLevel = int.Parse(data[count++]);
	}
	
	void Init(){
		carSpeeds = new int[18];
		carAccels = new float[18];
		carBoosts = new float[18];
		carSpeedsCost = new int[18];
		carAccelsCost = new int[18];
		carBoostsCost = new int[18];
	}

	/// <summary>
	/// starLevel is 1-based and upgradeLevel is 0-based: Speed(2, 3) reads index (2-1)*6+3 = 9.
	/// </summary>
	public int Speed(int starLevel, int upgradeLevel) {
		starLevel--;
		return carSpeeds[starLevel * 6 + upgradeLevel];
	}

	public float Accel(int starLevel, int upgradeLevel){
		starLevel--;
		return carAccels[starLevel * 6 + upgradeLevel];
	}	

	public float Boost(int starLevel, int upgradeLevel){
		starLevel--;
		return carBoosts[starLevel * 6 + upgradeLevel];
	}	

	public int SpeedCost(int starLevel, int upgradeLevel){
		starLevel--;
		return carSpeedsCost[starLevel * 6 + upgradeLevel];
	}

	public int AccelCost(int starLevel, int upgradeLevel){
		starLevel--;
		return carAccelsCost[starLevel * 6 + upgradeLevel];
	}	

	public int BoostCost(int starLevel, int upgradeLevel){
		starLevel--;
		return carBoostsCost[starLevel * 6 + upgradeLevel];
	}	
}
