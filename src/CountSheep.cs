using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD's count of the team's sheep. GameController passes the change of the team's sheep.
/// </summary>
public class CountSheep : MonoBehaviour {

	public Text textCount;
	private int count;

	public void AddSheep(int sheep)
	{
		count += sheep;
		textCount.text = count.ToString();
	}

	public void RemoveSheep(int sheep)
	{
		count -= sheep;
		textCount.text = count.ToString();
	}
}
