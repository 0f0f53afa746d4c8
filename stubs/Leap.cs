// Stand-in for the hand tracker's plug-in: its device events and the attachment hand. The hands
// are moved and pinched by the host (the example's input lines), not by a device.
using System;
using UnityEngine;

namespace Leap {
	public class DeviceEventArgs : EventArgs { }
	public class DeviceFailureEventArgs : EventArgs { }
}

namespace Leap.Unity.Attachments {
	public class AttachmentHand : MonoBehaviour { }
}
