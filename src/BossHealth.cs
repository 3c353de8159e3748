/*
 * Works out boss health on first read: the XpManager value for graphName at the rounded progress
 * level, times the scenario's enemy health factor. A zero result is worked out again on each read.
 */
using UnityEngine;

public class BossHealth : MonoBehaviour
{
	[SerializeField] XpManager graph;
	[SerializeField] string graphName = "BossHealth";

	[Header("Debug")]
	[ReadOnly]
	[SerializeField] float _bossHealth;
	public float health
	{
		get
		{
			if (_bossHealth == 0)
			{
				_bossHealth = graph.GetXPValue(graphName, Mathf.RoundToInt(GameController.I.progressC.currentProgressLevel));
				_bossHealth = _bossHealth * ScenarioController.I.currentScenario.enemyHealth;
			}
			return _bossHealth;
		}
	}

}
