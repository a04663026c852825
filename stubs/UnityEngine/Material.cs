// Stand-in for UnityEngine.Shader, Material and the renderers: they hold their settings; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found_ = new Dictionary<string, Shader>();

		// Every shader name is taken as present; one Shader per name.
		public static Shader Find(string name)
		{
			Shader s;
			if (!found_.TryGetValue(name, out s) || !s) {
				s = new Shader();
				s.name = name;
				found_[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		readonly Dictionary<string, Vector2> offsets_ = new Dictionary<string, Vector2>();

		public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name;
			offsets_ = new Dictionary<string, Vector2>(source.offsets_);
		}

		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets_[propertyName] = offset; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		bool instanced_;

		// As in Unity, the first use of material gives this renderer its own copy.
		public Material material
		{
			get
			{
				if (!instanced_ && sharedMaterial) { sharedMaterial = new Material(sharedMaterial); instanced_ = true; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; instanced_ = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	// A sprite asset; only its name is read.
	public class Sprite : Object { }
}
