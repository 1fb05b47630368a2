// Stand-in for the Unity engine's art and data assets (Sprite, Texture, Texture2D, AudioClip, Material, Font,
// TextAsset, RuntimeAnimatorController): blank holders, since the project ships no art; internal constructors
// serve the placeholders that Resources hands out.
using System;

namespace UnityEngine {
	public class Texture : Object {
		internal Texture() { }

		public int width { get; }
		public int height { get; }
	}

	public class Texture2D : Texture {
		internal Texture2D() { }
	}

	public class Sprite : Object {
		// A sprite always has a texture: a blank one for a placeholder.
		internal Sprite() { texture = new Texture2D(); }

		public Texture2D texture { get; private set; }
		internal Rect rect;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public class AudioClip : Object {
		internal AudioClip() { }
	}

	public class Material : Object {
		internal Material() { }

		public Texture mainTexture { get; set; }
	}

	public class Font : Object {
		internal Font() { }

		public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font { name = fontname }; }
	}

	public class TextAsset : Object {
		internal TextAsset() { }

		public string text { get; } = "";
	}

	public class RuntimeAnimatorController : Object {
		internal RuntimeAnimatorController() { }
	}

	// A downloaded bundle: its contents can't be read here, so each asset asked for is a blank one of the asked
	// type (the bundles hold art: a load as plain Object gives a blank texture).
	public class AssetBundle : Object {
		internal AssetBundle() { }

		public AssetBundleRequest LoadAssetAsync(string name, Type type) {
			Object asset = (Object)Activator.CreateInstance(type == typeof(Object) ? typeof(Texture2D) : type, true);
			asset.name = name;
			return new AssetBundleRequest(asset);
		}

		// The bundle holds nothing here, so there is nothing to free.
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleRequest : AsyncOperation {
		internal AssetBundleRequest(Object asset) {
			this.asset = asset;
			allAssets = new Object[] { asset };
			m_done = true;
		}

		public Object asset { get; }
		public Object[] allAssets { get; }	// with its sub-assets (a blank asset has none); for the asset-bundle loader stand-in (Plugins)
	}
}
