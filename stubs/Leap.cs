// Stand-in for the hand tracker's plug-in: the service provider on the hand rig, its controller's
// device events and the attachment hand. The hands are moved and pinched by the host (the
// example's input lines), not by a device; the host also loses or fails the device.
using System;
using UnityEngine;

namespace Leap {
	public class DeviceEventArgs : EventArgs { }
	public class DeviceFailureEventArgs : EventArgs { }

	public class Controller {
		public event EventHandler<DeviceEventArgs> DeviceLost;
		public event EventHandler<DeviceFailureEventArgs> DeviceFailure;

		/// <summary>
		/// The stand-in's own call for the host: the device is unplugged, or it fails.
		/// </summary>
		public void LoseDevice(bool failed) {
			if(failed)
				DeviceFailure?.Invoke(this, new DeviceFailureEventArgs());
			else
				DeviceLost?.Invoke(this, new DeviceEventArgs());
		}
	}
}

namespace Leap.Unity {
	public class LeapServiceProvider : MonoBehaviour {
		private readonly Controller controller = new Controller();

		public Controller GetLeapController() {
			return controller;
		}
	}
}

namespace Leap.Unity.Attachments {
	public class AttachmentHand : MonoBehaviour { }
}
