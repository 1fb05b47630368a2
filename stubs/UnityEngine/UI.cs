// Stand-in for the Unity engine's UI components (UnityEngine.UI, and their base in UnityEngine.EventSystems): plain
// data holders, no drawing or layout.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }
}

namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour { internal UIBehaviour() { } }
}

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		internal Graphic() { }

		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
	}

	public class Text : Graphic {
		internal Text() { }

		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public Font font { get; set; }
		public TextAnchor alignment { get; set; }
	}

	public class Image : Graphic {
		internal Image() { }

		public Sprite sprite { get; set; }

		// Sizes the rect to the sprite's pixel size.
		public void SetNativeSize() {
			RectTransform rt = transform as RectTransform;
			if (sprite != null && rt != null) rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class Selectable : UIBehaviour {
		internal Selectable() { }

		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable {
		public class ButtonClickedEvent : UnityEvent { internal ButtonClickedEvent() { } }

		internal Button() { }

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}

	public class InputField : Selectable {
		internal InputField() { }

		public string text { get; set; } = "";
	}

	public class ScrollRect : UIBehaviour {
		internal ScrollRect() { }

		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public bool inertia { get; set; } = true;
		public float scrollSensitivity { get; set; } = 1f;
		/// <summary>
		/// Only stored here, so no content moves, unlike Unity's ScrollRect, which scrolls to the
		/// given place.
		/// </summary>
		public float horizontalNormalizedPosition { get; set; }
		/// <summary>
		/// Always 0 and read-only in this stub, while Unity's reports the content's place and can
		/// be set.
		/// </summary>
		public float verticalNormalizedPosition { get; }
	}

	public class ContentSizeFitter : UIBehaviour {
		public enum FitMode { PreferredSize = 2 }

		internal ContentSizeFitter() { }

		public FitMode verticalFit { get; set; }
	}

	public class Mask : UIBehaviour { internal Mask() { } }
}
