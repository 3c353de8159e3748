/*
 * Finds mesh colliders in the scene that are not convex and logs each one with its parent's name.
 * A scan runs when called directly, or every two seconds when that option is set. The list of
 * colliders already reported persists between scans, so each collider is logged only once.
 */
using UnityEngine;
using System.Collections.Generic;

public class PerformanceTool : MonoBehaviour
{
	private List<MeshCollider> nonConvexMeshes = new List<MeshCollider>();
	[SerializeField] private bool checkEveryTwoSeconds;
	private float timer;

	private void Update()
	{
		if (checkEveryTwoSeconds)
		{
			timer += Time.deltaTime;
			if (timer >= 2)
			{
				FindNonConvexMeshes();
				timer = 0;
			}
		}
	}

    public void FindNonConvexMeshes()
	{
		MeshCollider[] mcArray = FindObjectsOfType<MeshCollider>();

		for (int i = 0; i < mcArray.Length; i++)
		{
			if (!mcArray[i].convex && !nonConvexMeshes.Contains(mcArray[i]))
			{
				Debug.Log("Non convex mesh:" + mcArray[i].gameObject.name + " (parent: " + (mcArray[i].transform.parent != null ? mcArray[i].transform.parent.name : "none") + ")");
				nonConvexMeshes.Add(mcArray[i]);
			}
		}
	}
}
