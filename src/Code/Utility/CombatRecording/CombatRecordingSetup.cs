/*
 * Plain settings object for a combat recording: background, both sides' aether and monsters, turn
 * order and two message flags. It is converted to and from JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;

public class CombatRecordingSetup {
	public int BackgroundIndex { get; set; }
	public Aether PlayerAether { get; set; }
	public Aether EnemyAether { get; set; }
	/// <summary>
	/// Stays true when the JSON has no such key, because the initializer runs before
	/// deserialization fills in the properties.
	/// </summary>
	public bool PlayerGoesFirst { get; set; } = true;
	public CombatRecordingMonsterData[] PlayerMonsters { get; set; }
	public CombatRecordingMonsterData[] EnemyMonsters { get; set; }
	public bool ShowChernobogTeaser { get; set; }
	public bool ShowVictoryMessage { get; set; }

	public static CombatRecordingSetup FromJson(string json) {
		return JsonConvert.DeserializeObject<CombatRecordingSetup>(json);
	}

	public string ToJson() {
		return JsonConvert.SerializeObject(this);
	}
}
