// Stand-in for the glTF loader plug-in. Not done yet: it loads nothing.
using System.Collections;
using System.IO;
using UnityEngine;

namespace UnityGLTF {
	public class GLTFComponent : MonoBehaviour {
		public string GLTFUri;

		public IEnumerator Load(Stream glbStream) {
			if(glbStream != null)
				glbStream.Close();
			throw new System.NotImplementedException("The glTF loader stand-in is not done yet.");
		}
	}
}
