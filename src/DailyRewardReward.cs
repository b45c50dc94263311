/// <summary>
/// Read-only pair of a reward type ID and a count. Only ID 0 (coins) gives reward text and a coin
/// amount; any other ID gives an empty string and zero.
/// </summary>
public class DailyRewardReward {

	private int id;
	private int count;

	public DailyRewardReward(int _id, int _count) {
		id = _id;
		count = _count;
	}

	public int ID {
		get { return id; }
	}

	public int Count {
		get { return count; }
	}

	public string ToRewardString() {
		if(id == 0) {
			// coin
			return count + " " + Localization.Get("coin");
		}
		
		return string.Empty;
	}

	public int GetCoinsToReward() {
		if(id == 0) {
			// coin
			return count;
		}

		return 0;
	}
}
