// A stand-in for the game engine (UnityEngine): no engine, renderer or window runs here. It holds
// only the members that src/Init.cs and src/GO.cs call, and an engine side (the scene list, the
// input of the frame, the quit flag) that example/ drives. What it answers is computed from the
// scene and the input. The screen is 480 by 760 pixels, origin at the bottom left.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f); } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Object { }

    public class GameObject : Object
    {
        /// <summary>The scene: every object made, in the order made (engine side).</summary>
        public static List<GameObject> scene = new List<GameObject>();
        List<Component> components = new List<Component>();
        public string name;
        public bool isStatic;
        public Transform transform = new Transform();

        public GameObject(string name) { this.name = name; scene.Add(this); }
        public static GameObject Find(string name) { return scene.Find(go => go.name == name); }
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            return c;
        }
        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in components) if (c is T t) return t;
            return null;
        }
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        /// <summary>Calls the method of that name on this object, as the engine calls Start and Update.</summary>
        public void SendMessage(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component { }

    public enum CameraClearFlags { Skybox, SolidColor, Depth, Nothing }

    public class Camera : Component
    {
        public const int screenWidth = 480, screenHeight = 760;
        public bool orthographic;
        public float orthographicSize = 5f;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;

        /// <summary>The first camera in the scene.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.scene) if (go.GetComponent<Camera>() != null) return go.GetComponent<Camera>();
                return null;
            }
        }

        /// <summary>World units per pixel: the view is 2 * orthographicSize high.</summary>
        public float unitsPerPixel { get { return 2f * orthographicSize / screenHeight; } }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 c = transform.position;
            return new Ray(new Vector3(c.x + (pos.x - screenWidth / 2f) * unitsPerPixel, c.y + (pos.y - screenHeight / 2f) * unitsPerPixel, c.z), new Vector3(0f, 0f, 1f));
        }

        /// <summary>The pixel where a world point shows (engine side).</summary>
        public Vector2 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector2(screenWidth / 2f + (p.x - c.x) / unitsPerPixel, screenHeight / 2f + (p.y - c.y) / unitsPerPixel);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
        public Vector3 GetPoint(float distance)
        {
            return new Vector3(origin.x + direction.x * distance, origin.y + direction.y * distance, origin.z + direction.z * distance);
        }
    }

    public class Collider : Component { }

    /// <summary>Its size is the sprite's on the same object, in world units before scaling.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size
        {
            get
            {
                SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
                if (sr == null || sr.sprite == null) return Vector3.one;
                return new Vector3(sr.sprite.rect.width / sr.sprite.pixelsPerUnit, sr.sprite.rect.height / sr.sprite.pixelsPerUnit, 0f);
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>The nearest box collider that a ray along +z passes through.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float nearest = float.MaxValue;
            foreach (GameObject go in GameObject.scene)
            {
                BoxCollider box = go.GetComponent<BoxCollider>();
                if (box == null) continue;
                Vector3 p = go.transform.position, s = go.transform.localScale, size = box.size;
                float distance = p.z - ray.origin.z;
                if (distance >= 0 && distance < nearest
                    && Math.Abs(ray.origin.x - p.x) <= size.x * Math.Abs(s.x) / 2f
                    && Math.Abs(ray.origin.y - p.y) <= size.y * Math.Abs(s.y) / 2f)
                {
                    nearest = distance;
                    hit.collider = box;
                }
            }
            return hit.collider != null;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public enum KeyCode { None, Backspace, Escape, Q, H, UpArrow, DownArrow, RightArrow, LeftArrow }

    /// <summary>The input of the current frame, set by the engine side before each Update.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseDown, mouseUp;
        public static Touch[] touches = new Touch[0];
        public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
    }

    public static class Time
    {
        public static float deltaTime = 0.02f;
    }

    public static class Application
    {
        /// <summary>Set by Quit; the engine side ends its run (engine side).</summary>
        public static bool quit;
        public static void Quit() { quit = true; Console.WriteLine("quit"); }
        /// <summary>There is no browser: the address is printed.</summary>
        public static void OpenURL(string url) { Console.WriteLine("open " + url); }
    }

    // What GO draws with

    public class Texture2D : Object
    {
        public int width, height;
        public Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public void SetPixels(Color[] colors) { pixels = colors; }
        public void Apply() { }
    }

    public static class ImageConversion
    {
        /// <summary>Takes a PNG's size from its IHDR chunk; its pixels are not decoded, nothing is drawn.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public float pixelsPerUnit;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class Material : Object { }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public struct CharacterInfo
    {
        public int advance;
    }

    /// <summary>
    /// A font by a plain rule: at size 32 a space advances 8 pixels, any other character that can
    /// be shown 16; control characters can't be shown.
    /// </summary>
    public class Font : Object
    {
        public Material material = new Material();
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(); }
        public void RequestCharactersInTexture(string characters, int size) { }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = new CharacterInfo { advance = (ch == ' ' ? 8 : 16) * size / 32 };
            return !char.IsControl(ch);
        }
    }

    public class TextMesh : Component
    {
        public string text;
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
        public Color color;
    }
}
