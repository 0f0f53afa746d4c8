using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable class where all current model data is stored
/// </summary>
[System.Serializable]
public class ModelStoredData
{
    //Fun enum to help keep track of shader types in a storable way
    public enum ShaderTypes
    {
        Metallic, Specular, VertexColor
    }

    public string fileName;

    /// <summary>
    /// Names and values are parallel lists; entry i of a name list pairs with entry i of its value
    /// list.
    /// </summary>
    public List<string> storedSliderNames, storedInputFieldNames;
    public List<float> storedSliderValues;
    public List<string> storedInputFieldValues;
    public bool usingBackdrop, renderingBackface;
    public SerializableVector3 cameraPosition;
    public SerializableQuaternion cameraRotation;
    /// <summary>
    /// A stored 0 is turned into 10 by SetPositionsFromFile when the data is restored.
    /// </summary>
    public float cameraSize;
    public SerializableVector3 modelHolderPosition;
    public SerializableQuaternion modelHolderRotation;
    public SerializableVector3 modelHolderScale;
    public ShaderTypes shaderType;

    /// <summary>
    /// Every list starts empty, never null, so callers can add to them at once.
    /// </summary>
    public ModelStoredData(string name)
    {
        fileName = name;
        storedSliderNames = new List<string>();
        storedSliderValues = new List<float>();
        storedInputFieldNames = new List<string>();
        storedInputFieldValues = new List<string>();
        Debug.Log(storedSliderNames);
    }

    /// <summary>
    /// Position and rotation are in world space but scale is local; the camera size is read from
    /// the Holoplay singleton and not from cameraTrans.
    /// </summary>
    public void SetCameraAndModel(Transform cameraTrans, Transform modelHolderTrans)
    {
        cameraPosition = cameraTrans.position;
        cameraRotation = cameraTrans.rotation;
        // Read from the singleton, so it reflects the active display camera even when cameraTrans
        // belongs to another object.
        cameraSize = LookingGlass.Holoplay.Instance.size;

        modelHolderPosition = modelHolderTrans.position;
        modelHolderRotation = modelHolderTrans.rotation;
        // Scale is stored but not restored by SetPositionsFromFile.
        modelHolderScale = modelHolderTrans.localScale;
    }

    //Custom struct to make vectors serlializable in JSON
    /// <summary>
    /// fully serializable version of the Vector3 class
    /// </summary>
    [System.Serializable]
    public struct SerializableVector3
    {
        /// <summary>
        /// x component of the vector
        /// </summary>
        public float x;

        /// <summary>
        /// y component of the vector
        /// </summary>
        public float y;

        /// <summary>
        /// z component of the vector
        /// </summary>
        public float z;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rX"></param>
        /// <param name="rY"></param>
        /// <param name="rZ"></param>
        public SerializableVector3(float rX, float rY, float rZ)
        {
            x = rX;
            y = rY;
            z = rZ;
        }

        /// <summary>
        /// Returns a nicely formatted string for the vector
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("[{0}, {1}, {2}]", x, y, z);
        }

        /// <summary>
        /// Automatic conversion from SerializableVector3 to Vector3
        /// </summary>
        /// <param name="rValue"></param>
        /// <returns></returns>
        public static implicit operator Vector3(SerializableVector3 rValue)
        {
            // Components are copied one by one, so x, y and z come back in the same order as
            // saved.
            return new Vector3(rValue.x, rValue.y, rValue.z);
        }

        /// <summary>
        /// Automatic conversion from Vector3 to SerializableVector3
        /// </summary>
        /// <param name="rValue"></param>
        /// <returns></returns>
        public static implicit operator SerializableVector3(Vector3 rValue)
        {
            return new SerializableVector3(rValue.x, rValue.y, rValue.z);
        }
    }

    /// <summary>
    /// fully serializable version of the Quaternion class
    /// </summary>
    [System.Serializable]
    public struct SerializableQuaternion
    {
        /// <summary>
        /// x component of the Quaternion. Don't modify this directly unless you know quaternions inside and out.
        /// </summary>
        public float x;

        /// <summary>
        /// y component of the Quaternion. Don't modify this directly unless you know quaternions inside and out.
        /// </summary>
        public float y;

        /// <summary>
        /// z component of the Quaternion. Don't modify this directly unless you know quaternions inside and out.
        /// </summary>
        public float z;

        /// <summary>
        /// w component of the Quaternion. Don't modify this directly unless you know quaternions inside and out.
        /// </summary>
        public float w;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rX"></param>
        /// <param name="rY"></param>
        /// <param name="rZ"></param>
        /// <param name="rW"></param>
        public SerializableQuaternion(float rX, float rY, float rZ, float rW)
        {
            x = rX;
            y = rY;
            z = rZ;
            w = rW;
        }

        /// <summary>
        /// Returns a nicely formatted string for the Quaternion
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("[{0}, {1}, {2}, {3}]", x, y, z, w);
        }

        /// <summary>
        /// Automatic conversion from SerializableQuaternion to Quaternion
        /// </summary>
        /// <param name="rValue"></param>
        /// <returns></returns>
        public static implicit operator Quaternion(SerializableQuaternion rValue)
        {
            // Passes the stored values to Quaternion as they are; a stored zero quaternion comes
            // back as zero.
            return new Quaternion(rValue.x, rValue.y, rValue.z, rValue.w);
        }

        /// <summary>
        /// Automatic conversion from Quaternion to SerializableQuaternion
        /// </summary>
        /// <param name="rValue"></param>
        /// <returns></returns>
        public static implicit operator SerializableQuaternion(Quaternion rValue)
        {
            return new SerializableQuaternion(rValue.x, rValue.y, rValue.z, rValue.w);
        }
    }
}
