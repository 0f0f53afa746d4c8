/*
 * Scales and places a backdrop on a line from the Holoplay transform toward a point near its far
 * clip distance. When the Holoplay size changes, the stored distance fraction is recomputed and
 * pushed to a slider; every frame the position is then taken from that fraction.
 */
using LookingGlass;
using UnityEngine;
using UnityEngine.UI;

public class AdjustBackdropSize : MonoBehaviour
{
  /// <summary>
  /// Set in Awake, so the latest awakened component is returned.
  /// </summary>
  private static AdjustBackdropSize instance;
  public static AdjustBackdropSize Instance{
    get{
      return instance;
    }
  }
  private void Awake()
  {
    instance = this;
  }
  private float holoplayStartSize = 2;
  private float lastSizeFraction = 1;
  private Vector3 startScale;

  [Range(0,1)]
  public float distanceFromFocalPlane;
  [SerializeField] Slider backdropDistanceSlider;

  private void Start(){
    holoplayStartSize = Holoplay.Instance.size;
    startScale = transform.localScale;
    lastLocalPos = gameObject.transform.localPosition;
    // Deactivates itself after caching; OnEnable refreshes lastLocalPos on later activation.
    gameObject.SetActive(false);
  }

  Vector3 lastLocalPos;
  private void OnEnable()
  {
    lastLocalPos = gameObject.transform.localPosition;
  }

  /// <summary>
  /// Matching lastSizeFraction to the current size keeps the next Update from treating it as a size
  /// change.
  /// </summary>
  public void SetLastPosToLoadVal(){
    lastSizeFraction = Holoplay.Instance.size / holoplayStartSize;
  }

  private void Update()
  {
    float curSizeFraction = Holoplay.Instance.size/holoplayStartSize;
    transform.localScale = startScale * curSizeFraction;
    var focalPlaneEndPos = Holoplay.Instance.transform.position + Holoplay.Instance.transform.forward * Holoplay.Instance.farClipFactor * Holoplay.Instance.size * .975f;
    // Example: backdrop 3 units from Holoplay and an end distance of 6 gives a fraction of 0.5.
    if (lastSizeFraction != curSizeFraction) {
      lastSizeFraction = curSizeFraction;
      transform.localPosition = lastLocalPos;
      float distanceToFocalPlane= Vector3.Distance(transform.position, Holoplay.Instance.transform.position);
      float focalPlaneToEndDist= Vector3.Distance(Holoplay.Instance.transform.position, focalPlaneEndPos);
      distanceFromFocalPlane = Mathf.Clamp01(distanceToFocalPlane/focalPlaneToEndDist);
      backdropDistanceSlider.value = distanceFromFocalPlane;
    }else
    {
      lastLocalPos = transform.localPosition;
    }

    // Overrides any position set above, so the slider-driven fraction decides placement.
    transform.position = Vector3.Lerp(Holoplay.Instance.transform.position, focalPlaneEndPos, distanceFromFocalPlane);
  }
}
