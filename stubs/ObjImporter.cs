// Stand-in for the OBJ import asset. Not done yet: it imports nothing.
using System;
using System.Collections;
using UnityEngine;

public static class ObjImporter {
	public static Hashtable[] ImportMaterialSpecs(string mtl) {
		return new Hashtable[0];
	}

	public static IEnumerator ImportInBackground(string obj, string mtl, Hashtable textures, Quaternion rotate, Vector3 scale, Vector3 translate,
		Action<GameObject> result, bool gameObjectPerGrp, bool subMeshPerGrp, bool usesRightHanded) {
		result(null);
		yield break;
	}
}
