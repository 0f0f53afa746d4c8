// Stand-in for the mesh-simplification asset. Not done yet: it simplifies nothing.
using System.Collections;
using UnityEngine;

public class MeshSimplify : MonoBehaviour { }

public class RuntimeMeshSimplifier : MonoBehaviour {
	public bool Finished { get; private set; }
	public string ProgressTitle { get; private set; }
	public float ProgressPercent { get; private set; }

	public void ResetProgress() {
		Finished = false;
		ProgressTitle = "";
		ProgressPercent = 0;
	}

	public IEnumerator ComputeMeshWithVertices(float amount) {
		Finished = true;
		yield break;
	}
}
