using UnityEngine;

// instantiates tree prefabs within the given world bounds
public class TreeController : MonoBehaviour {

	[SerializeField] private GameObject[] treePrefabs;

	[SerializeField] private int spaceToMaximumScale = 30;
	[SerializeField] private int spaceBetweenTrees = 32;

	private void OnEnable() {
		EnvironmentController.OnInitEnvironment += InitTrees;
	}

	private void OnDisable() {
		EnvironmentController.OnInitEnvironment -= InitTrees;
	}

	private void InitTrees(Vector2 dimension, int seed) {
		// Same seed on every machine gives the same prefab picks and offsets, so every machine
		// gets the same layout.
		Random.seed = seed; // to always place them the same on all pcs

		// calculating how many x and y per dimension
		int xObjects = Mathf.CeilToInt((dimension.x - spaceToMaximumScale) / spaceBetweenTrees);
		// With dimension 100, 30 and 32: ceil(70 / 32) = 3 trees per axis; a dimension at or below
		// 30 gives none.
		int yObjects = Mathf.CeilToInt((dimension.y - spaceToMaximumScale) / spaceBetweenTrees);

		// instantiate x * y objects and place them given the screen constraints
		for (int x = 0; x < xObjects; x++) {
			for (int y = 0; y < yObjects; y++) {

				// Must draw in the same order everywhere, or the seeded sequence drifts; an empty
				// prefab array throws here.
				int randIndex = Random.Range(0, this.treePrefabs.Length);
				GameObject tree = (GameObject)Instantiate(this.treePrefabs[randIndex]);

				tree.transform.parent = this.transform;
                // Grid starts 30 in from the left edge, each tree jittered up to 10 either way.
                float posX = (-(dimension.x / 2) + spaceToMaximumScale) + (x * spaceBetweenTrees + Random.Range(-10f, 10f));
                float posZ = (-(dimension.y / 2) + spaceToMaximumScale) + (y * spaceBetweenTrees  + Random.Range(-10f, 10f));
                tree.transform.position = new Vector3(posX, this.treePrefabs[randIndex].transform.position.y, posZ);
				tree.transform.localEulerAngles = this.treePrefabs[randIndex].transform.localEulerAngles;

			}
		}
	}

}
